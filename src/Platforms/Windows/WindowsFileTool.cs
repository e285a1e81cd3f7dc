/*
 * Reads and writes a JWT as a string value under the per-user registry key returned by
 * WindowsRegistry.GetRennetoRegistry. Reads open the key for reading and writes open it with full
 * access, and both close it afterwards. Failures are logged, and a failed read returns null.
 */
using System;
using Utils;

namespace Platforms.Windows
{
    public class WindowsFileTool : Tools.FileTool
    {
        private const string JwtRegistryKeyName = "duplitop8.jwt";

        public override string? GetStoredJwt()
        {
            UIntPtr key = UIntPtr.Zero;
            try
            {
                // The key is created when missing, so a zero handle means both opening and
                // creating failed.
                key = WindowsRegistry.GetRennetoRegistry();
                if (key != UIntPtr.Zero)
                    return WindowsRegistry.GetStringValue(key, JwtRegistryKeyName);

                Logger.Log("GetStoredJwt error: localKey is UIntPtr.Zero");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
            finally
            {
                // CloseKey ignores a zero handle, so this runs safely on every path.
                WindowsRegistry.CloseKey(key);
            }

            return null;
        }

        public override void UpdateJwt(string jwt)
        {
            try
            {
                UIntPtr key = WindowsRegistry.GetRennetoRegistry(true);
                if (key != UIntPtr.Zero)
                {
                    var done = WindowsRegistry.SetStringValue(key, JwtRegistryKeyName, jwt);
                    if (!done)
                        Logger.Log("UpdateJwt error: Failed to write JWT into registry.");

                    WindowsRegistry.CloseKey(key);
                }
                else
                {
                    Logger.Log("UpdateJwt error: localKey is UIntPtr.Zero");
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
        }
    }
}
