// Stand-in for UnityEngine static services: Screen, Display, Input, PlayerPrefs, SystemInfo, Cursor, ColorUtility, AnimationCurve, MissingReferenceException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>A fixed 1920x1080 desktop screen.</summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        /// <summary>
        /// Setting orientation only stores the value here, while Unity rotates the screen;
        /// sleepTimeout below is likewise only stored.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
    }

    /// <summary>Keys as the host sets them for the current frame (no mouse button is ever down); EndFrame, called by the host after each frame, clears the per-frame states.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> ReleaseAtEndOfFrame = new HashSet<KeyCode>();
        private static readonly StringBuilder Typed = new StringBuilder();

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        /// <summary>
        /// Touch is absent too: touchCount is always 0, where Unity reports the device's real
        /// touches.
        /// </summary>
        public static bool GetMouseButton(int button) => false;
        public static int touchCount => 0;

        /// <summary>The characters typed this frame (letters, digits, space, backspace as '\b', return as '\n').</summary>
        public static string inputString => Typed.ToString();

        /// <summary>Host: the key goes down this frame and stays held until SetKeyUp.</summary>
        public static void SetKeyDown(KeyCode key)
        {
            if (Held.Add(key)) Down.Add(key);
            char? c = CharOf(key);
            if (c.HasValue) Typed.Append(c.Value);
        }

        /// <summary>Host: the key is released this frame.</summary>
        public static void SetKeyUp(KeyCode key) => Held.Remove(key);

        /// <summary>Host: a key pressed for one frame; it is released when that frame ends.</summary>
        public static void PressKey(KeyCode key)
        {
            SetKeyDown(key);
            ReleaseAtEndOfFrame.Add(key);
        }

        /// <summary>Host: called after each frame.</summary>
        public static void EndFrame()
        {
            Down.Clear();
            Typed.Clear();
            foreach (KeyCode key in ReleaseAtEndOfFrame) SetKeyUp(key);
            ReleaseAtEndOfFrame.Clear();
        }

        private static char? CharOf(KeyCode key)
        {
            bool shift = Held.Contains(KeyCode.LeftShift) || Held.Contains(KeyCode.RightShift);
            if (key >= KeyCode.A && key <= KeyCode.Z)
            {
                char c = (char)('a' + (key - KeyCode.A));
                return shift ? char.ToUpperInvariant(c) : c;
            }
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
            // Other keys, such as punctuation apart from the comma, add no character, whereas
            // Unity's inputString holds every typed character.
            switch (key)
            {
                case KeyCode.Space: return ' ';
                case KeyCode.Comma: return ',';
                case KeyCode.Backspace: return '\b';
                case KeyCode.Return:
                case KeyCode.KeypadEnter: return '\n';
                default: return null;
            }
        }
    }

    /// <summary>Kept in playerprefs.json under Application.persistentDataPath, read on first use; Save writes it (also when the player quits).</summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static readonly object Lock = new object();
        private static Store store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Store Data
        {
            get
            {
                if (store != null) return store;
                string path = FilePath;
                if (File.Exists(path))
                {
                    try
                    {
                        store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("playerprefs.json could not be read, starting empty: " + e.Message);
                    }
                }
                store ??= new Store();
                Application.quitting += Save;
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (Lock) return Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (Lock) return Data.Floats.TryGetValue(key, out float v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (Lock) return Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (Lock)
            {
                Remove(key);
                Data.Ints[key] = value;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (Lock)
            {
                Remove(key);
                Data.Floats[key] = value;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (Lock)
            {
                Remove(key);
                Data.Strings[key] = value ?? "";
            }
        }

        public static bool HasKey(string key)
        {
            lock (Lock) return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (Lock) Remove(key);
        }

        public static void Save()
        {
            lock (Lock)
            {
                string path = FilePath;
                string temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, path, true);
            }
        }

        private static void Remove(string key)
        {
            Data.Ints.Remove(key);
            Data.Floats.Remove(key);
            Data.Strings.Remove(key);
        }
    }

    public static class SystemInfo
    {
        private static string uniqueIdentifier;

        /// <summary>
        /// Returns the operating system description, not the hardware model that Unity reports.
        /// </summary>
        public static string deviceModel => RuntimeInformation.OSDescription;

        /// <summary>Stable per machine: a hash of /etc/machine-id, or of the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueIdentifier == null)
                {
                    string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                    if (seed.Length == 0) seed = Environment.MachineName + "/" + Environment.UserName;
                    uniqueIdentifier = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
                }
                return uniqueIdentifier;
            }
        }
    }

    public static class Cursor
    {
        /// <summary>Nothing is drawn here, so there is no cursor to change.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class ColorUtility
    {
        /// <summary>Reads "#RGB", "#RGBA", "#RRGGBB" and "#RRGGBBAA" (alpha last, opaque when absent).</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            // Only '#' hex forms are read; Unity also accepts colour names such as "red", which
            // give false in this stub.
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = new StringBuilder();
                foreach (char c in hex) expanded.Append(c).Append(c);
                hex = expanded.ToString();
            }
            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            if (hex.Length == 6) value = (value << 8) | 0xFF;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }

    /// <summary>No code here gives a curve keys, and a curve without keys evaluates to 0.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public float Evaluate(float time) => 0f;
    }

    /// <summary>src names it only in a using alias (its random numbers come from System.Random).</summary>
    public static class Random { }

    /// <summary>Thrown when code reaches through a destroyed object.</summary>
    public class MissingReferenceException : Exception
    {
    }
}
