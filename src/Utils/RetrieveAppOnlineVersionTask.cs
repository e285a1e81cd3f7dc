/*
 * Asks the server for the latest published app version on a background task. It then hands the
 * parsed info to endAction, or shows an error modal. Run sends a GET request and checks the JSON
 * step by step: an "ok" flag, then an error text when ok is false, then a section for this OS, the
 * app's entry in it, a non-empty "version" and an integer "build". Each failed check returns a
 * pair with null info and a French message. Execute uses the task error or that message, and
 * dismisses the progress modal only if it showed one.
 */
using System;
using System.Threading;
using Modal;
using Newtonsoft.Json.Linq;

namespace Utils
{
    public static class RetrieveAppOnlineVersionTask
    {
        private static void RetrieveFailure(string errorMessage)
        {
            Logger.Log("App version retrieve failure [error = " + errorMessage + "]");
            ModalsManager.StaticDisplayAskModal("Erreur",
                "Impossible de vérifier si une nouvelle mise à jour de ClassiJeu est disponible.\n" + errorMessage,
                null, true, false, false);
        }
        
        public static void Execute(bool canDisplayNoNewVersionDialog, Action<OnlineVersionInfo> endAction)
        {
            // This flag only controls whether a progress modal is shown while the check runs.
            if (canDisplayNoNewVersionDialog)
            {
                ModalsManager.ProgressModal.InitAndDisplay("Nouvelle version", "Veuillez patienter pendant que ClassiJeu vérifie si une nouvelle version est disponible...");
            }
            
            Tools.TaskTool.RunTask(Run, $"{nameof(RetrieveAppOnlineVersionTask)}", (taskErrorMessage, result) =>
            {
                // A task-level error takes precedence over the message returned by Run.
                string errorMessage = taskErrorMessage ?? result?.second;
                if (canDisplayNoNewVersionDialog)
                {
                    ModalsManager.ProgressModal.Dismiss();
                }
                
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    RetrieveFailure(errorMessage);
                }
                else
                {
                    // No version comparison happens here. endAction gets the server's info and
                    // decides itself.
                    endAction?.Invoke(result?.first);
                }
            }, default(CancellationToken));
        }

        private static Pair<OnlineVersionInfo, string> Run()
        {
            string serverUrl = Tools.ConnectionTool.RennetoServerBaseUrl + "api/duplitop/versions.php?" + Tools.ConnectionTool.GetGlobalApiParams;
            JObject jObject = null;
            // The response body comes back through the ref argument. A non-null return is the
            // request's error message.
            string errorMessage = Tools.ConnectionTool.SendGetRequest(serverUrl, ref jObject);
            if (errorMessage != null)
            {
                return new Pair<OnlineVersionInfo, string>(null, errorMessage);
            }

            if (jObject == null)
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse vide.");
            }

            if (!jObject.TryGetValue("ok", out var okToken))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }

            // The token is read as text and parsed, so "true" or "false" in any letter case is
            // accepted.
            if (!bool.TryParse((string)okToken, out var ok))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }

            if (!ok)
            {
                // A refusal without an "erreur" field, or with an empty one, gets the generic
                // invalid-response message.
                if (!jObject.TryGetValue("erreur", out var errorToken))
                {
                    return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
                }

                var error = (string)errorToken;
                return new Pair<OnlineVersionInfo, string>(null,
                    string.IsNullOrEmpty(error) ? "Le serveur a retourné une réponse invalide." : error);
            }

            // The response holds one section per OS type, and this platform's identifier picks the
            // section.
            var osType = Platforms.PlatformDependant.Get().OsType;
            if (!jObject.TryGetValue(osType, out var osTypeToken))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }

            JObject osObject = (JObject)osTypeToken;
            // The app's entry is looked up under its lower-cased name.
            var appName = "ClassiJeu".ToLower();

            if (!osObject.TryGetValue(appName, out var versionDetailsToken))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }

            JObject versionDetailsObject = (JObject)versionDetailsToken;
            if (!versionDetailsObject.TryGetValue("version", out var versionToken))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }

            string version = (string)versionToken;
            if (string.IsNullOrEmpty(version))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }
            
            
            if (!versionDetailsObject.TryGetValue("build", out var buildToken))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }
            
            // The build is read as text and parsed, so both a JSON integer and a numeric string
            // are accepted.
            if (!int.TryParse((string)buildToken, out var build))
            {
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
            }
            
            
            string date = null;
            string url = null;
            long fileSize = 0;
            // These fields are optional and read in order. If a conversion throws, that field and
            // the ones after it keep their defaults. For example, a non-numeric "poids" leaves
            // fileSize at 0 while date and url were already read.
            try
            {
                date = versionDetailsObject.TryGetValue("date", out var dateToken) ? (string)dateToken : null;
                url = versionDetailsObject.TryGetValue("url", out var urlToken) ? (string)urlToken : null;
                fileSize = versionDetailsObject.TryGetValue("poids", out var sizeToken) ? (long)sizeToken : 0;
            }
            catch (Exception)
            {
                // Ignored
            }

            // A null second member signals success to Execute.
            return new Pair<OnlineVersionInfo, string>(new OnlineVersionInfo(version, build, date, url, fileSize), null);
        }
    }
}
