/*
 * Provides Android file access. It copies the database from streaming assets into an editable file
 * and keeps the JWT in player preferences under a fixed key.
 */
using System.IO;
using Tools;
using UnityEngine.Networking;

namespace Platforms.Android
{
    public class AndroidFileTool : FileTool
    {
        public static string BaseAppFilesDir => PersistentDataPath;

        protected override void InitDatabaseFromAssets()
        {
            // On Android, streaming assets sit inside the package, so they are read through a web
            // request instead of through File APIs.
            var www = UnityWebRequest.Get(StreamingAssetsDatabaseFilePath);
            www.SendWebRequest();
            // Wait for download to complete
            while (!www.isDone)
            {
                // The loop polls synchronously and leaves early on a connection or protocol error;
                // in that case the write below is skipped.
                var result = www.result;
                if (result == UnityWebRequest.Result.ConnectionError || result == UnityWebRequest.Result.ProtocolError)
                {
                    break;
                }
            }

            if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
            {
                File.WriteAllBytes(LicensedPlayersEditableFilePath, www.downloadHandler.data);
            }
        }

        public override string GetStoredJwt()
        {
            return PlayerPrefsTool.GetString("tmp_jwt");
        }

        public override void UpdateJwt(string jwt)
        {
            PlayerPrefsTool.SetString("tmp_jwt", jwt);
        }
    }
}
