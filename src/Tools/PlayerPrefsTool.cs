/*
 * Wraps Unity PlayerPrefs so each read and write runs on the main thread through ThreadTool,
 * because PlayerPrefs is a main-thread API. Each single setter saves right after writing, while
 * WriteBatch lets many writes share one Save. Bools are stored as int 1/0 and longs as decimal
 * strings, since PlayerPrefs has no native type for either.
 */
using UnityEngine;

namespace Tools {
	public static class PlayerPrefsTool {

        public static T ReadBatch<T>(System.Func<T> reader) => ThreadTool.GetOnMainThread(reader); // Main thread: 1 call total

        /// <summary>
        /// The writer runs already on the main thread, so it can call PlayerPrefs directly, and all
        /// its writes are saved once at the end in the same synchronous call.
        /// </summary>
        public static void WriteBatch(System.Action writer) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                writer();
                PlayerPrefs.Save(); // Main thread: 1 call for the whole batch
            });
        }
        
        public static void SetString(string key, string value) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                PlayerPrefs.SetString(key, value);
                PlayerPrefs.Save();
            });
        }

        public static void SetBool(string key, bool value) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                PlayerPrefs.SetInt(key, value ? 1 : 0);
                PlayerPrefs.Save();
            });
        }

        public static void SetInt(string key, int value) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                PlayerPrefs.SetInt(key, value);
                PlayerPrefs.Save();
            });
        }

        public static void SetLong(string key, long value) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                PlayerPrefs.SetString(key, value.ToString());
                PlayerPrefs.Save();
            });
        }

        public static void SetFloat(string key, float value) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                PlayerPrefs.SetFloat(key, value);
                PlayerPrefs.Save();
            });
        }

        public static string GetString(string key, string defaultValue = null) {
            return ThreadTool.GetOnMainThread(() => {
                // HasKey is checked first so that a missing key yields defaultValue, even when
                // defaultValue is null.
                return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key, defaultValue) : defaultValue;
            });
        }

        public static bool GetBool(string key, bool defaultValue = false) {
            return ThreadTool.GetOnMainThread(() => {
                // Only a stored 1 reads as true; a key set through SetInt to 2, for example, reads
                // as false.
                return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
            });
        }

        public static int GetInt(string key, int defaultValue = 0) {
            return ThreadTool.GetOnMainThread(() => {
                return PlayerPrefs.GetInt(key, defaultValue);
            });
        }

        public static long GetLong(string key, long defaultValue) {
            // Missing keys and text that doesn't parse as a long both fall back to defaultValue;
            // for example, a stored "12x" returns defaultValue.
            string value = ThreadTool.GetOnMainThread(() => GetString(key, null));
            if (value == null) {
                return defaultValue;
            }
            if (!long.TryParse(value, out long result)) {
                return defaultValue;
            }
            return result;
        }

        public static float GetFloat(string key, float defaultValue = 0f) {
            return ThreadTool.GetOnMainThread(() => {
                return PlayerPrefs.GetFloat(key, defaultValue);
            });
        }

        /// <summary>
        /// All keys are deleted before a single Save; when no keys are passed, only the Save runs.
        /// </summary>
        public static void DeleteKeys(params string[] keys) {
            ThreadTool.RunOnMainThreadSynchronously(() => {
                foreach(string key in keys) {
                    PlayerPrefs.DeleteKey(key);
                }
                PlayerPrefs.Save();
            });
        }
    }
}
