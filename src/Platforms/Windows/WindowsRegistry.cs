/*
 * Wraps advapi32 registry calls and a shell32 known-folder lookup. GetRennetoRegistry opens or
 * creates a key, and the caller must release it through CloseKey. GetStringValue reads a string
 * value with a size query followed by a data query, and SetStringValue writes a null-terminated
 * UTF-16 string. GetMachineGuid opens, reads and closes its own key.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Logger = Utils.Logger;

namespace Platforms.Windows
{
    public static class WindowsRegistry
    {
        /// <summary>
        /// Predefined root handles passed as the parent key to RegOpenKeyEx and RegCreateKeyEx.
        /// </summary>
        private static readonly UIntPtr HkeyCurrentUser = (UIntPtr)0x80000001u;
        private static readonly UIntPtr HkeyLocalMachine = (UIntPtr)0x80000002u;

        private const int KEY_READ = 131097;
        private const int KEY_WRITE = 131078;
        private const int KEY_ALL_ACCESS = 983103;

        private const uint REG_SZ = 1;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int samDesired, out UIntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegCreateKeyEx(
            UIntPtr hKey, string subKey, int reserved, string? className,
            uint options, int samDesired, IntPtr securityAttributes,
            out UIntPtr phkResult, out uint disposition);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegSetValueEx(UIntPtr hKey, string lpValueName, int Reserved, uint dwType, byte[] lpData, uint cbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string? lpValueName, IntPtr lpReserved, out uint lpType, byte[]? lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string? lpValueName, IntPtr lpReserved, out uint lpType, IntPtr lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr ptr);

        private static readonly Guid DownloadsFolderGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        public static string? GetMachineGuid()
        {
            // Opened read-only; a failed open or a zero handle is logged and yields null.
            var res = RegOpenKeyEx(HkeyLocalMachine, @"SOFTWARE\Microsoft\Cryptography", 0, KEY_READ, out var key);

            if (res != 0 || key == UIntPtr.Zero)
            {
                Logger.Log("GetMachineGuid error: " + res + "/" + key);
                return null;
            }

            try
            {
                return GetStringValue(key, "MachineGuid");
            }
            finally
            {
                RegCloseKey(key);
            }
        }

        /// <summary>
        /// Returns an open handle the caller must close with CloseKey, or zero on failure; read
        /// access is requested unless writeAccess is set.
        /// </summary>
        public static UIntPtr GetRennetoRegistry(bool writeAccess = false)
        {
            int flags = writeAccess ? KEY_ALL_ACCESS : KEY_READ;

            var path = @"Software\RENNETO\OrganizationDefaults";

            var result = RegOpenKeyEx(HkeyCurrentUser, path, 0, flags, out var key);

            // When the open fails for any reason, creation is tried with the same access;
            // RegCreateKeyEx also opens a key that already exists.
            if (result != 0)
            {
                result = RegCreateKeyEx(HkeyCurrentUser, path, 0, null, 0, flags,
                    IntPtr.Zero, out key, out _);
                if (result != 0)
                {
                    Debug.LogError($"Erreur création RegKey ({result})");
                    return UIntPtr.Zero;
                }
            }

            return key;
        }

        public static string? GetStringValue(UIntPtr hKey, string valueName, string? defaultValue = null)
        {
            // Get needed size
            uint size = 0;
            // The first query passes no buffer and only reports the byte size and the value type.
            uint type;
            int res = RegQueryValueEx(hKey, valueName, IntPtr.Zero, out type, IntPtr.Zero, ref size);
            // Only REG_SZ is accepted; a missing value or any other type returns defaultValue.
            if (res != 0 || type != REG_SZ)
            {
                Logger.LogWarning($"RegQueryValueEx (size) failed for '{valueName}', code={res}, type={type}");
                return defaultValue;
            }

            // The buffer has exactly the size the first query reported.
            byte[] data = new byte[size];
            res = RegQueryValueEx(hKey, valueName, IntPtr.Zero, out type, data, ref size);
            if (res != 0 || type != REG_SZ)
            {
                Logger.LogWarning($"RegQueryValueEx (read) failed for '{valueName}', code={res}, type={type}");
                return defaultValue;
            }

            // Registry strings are UTF-16LE
            string result = Encoding.Unicode.GetString(data);

            // Cut at the first null character
            int idx = result.IndexOf('\0');
            // Example: "ab" stored with its terminator is 6 bytes, decodes to "ab\0" and is cut to
            // "ab"; data without a null is kept whole.
            if (idx >= 0)
                result = result.Substring(0, idx);

            return result;
        }

        public static bool SetStringValue(UIntPtr hKey, string valueName, string value)
        {
            // The terminator is appended before encoding, so "ab" becomes 6 bytes and cbData
            // counts the terminator.
            byte[] data = Encoding.Unicode.GetBytes(value + '\0');
            uint size = (uint)data.Length;

            int res = RegSetValueEx(hKey, valueName, 0, REG_SZ, data, size);
            if (res != 0)
            {
                Debug.LogError($"RegSetValueEx failed (error {res})");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The zero check lets callers close unconditionally in finally blocks.
        /// </summary>
        public static void CloseKey(UIntPtr keyHandle)
        {
            if (keyHandle != UIntPtr.Zero)
                RegCloseKey(keyHandle);
        }
        
        private const int S_OK = 0;

        public static string GetDownloadFolderPath()
        {
            // Appel d'API Windows
            int hr = SHGetKnownFolderPath(DownloadsFolderGuid, 0, IntPtr.Zero, out var pathPtr);
            // A failing HRESULT becomes a Win32Exception; DownloadFileStorageFolderPath catches it
            // and falls back to a path built from Documents.
            if (hr != S_OK)
            {
                throw new System.ComponentModel.Win32Exception(hr, "Impossible de récupérer le dossier Downloads.");
            }

            // Conversion du pointeur Unicode en string .NET
            string path = Marshal.PtrToStringUni(pathPtr);

            // Libération de la mémoire
            CoTaskMemFree(pathPtr);

            // The native buffer was freed after the copy, so only the managed string is returned.
            return path;
        }
    }
}
