/*
 * Keeps the iOS JWT in player preferences under a fixed key, read and overwritten as a single
 * string.
 */
using Tools;

namespace Platforms.Ios
{
    public class IosFileTool : FileTool
    {
        public static string BaseAppFilesDir => PersistentDataPath;

        public override string GetStoredJwt()
        {
            return PlayerPrefsTool.GetString("stored_mobile_activation_key");
        }

        public override void UpdateJwt(string jwt)
        {
            PlayerPrefsTool.SetString("stored_mobile_activation_key", jwt);
        }
    }
}
