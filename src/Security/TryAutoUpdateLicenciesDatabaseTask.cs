/*
 * Checks whether the local licence database file matches the server's copy and downloads a newer
 * one when the server offers it. Execute runs Run on a background task and turns its result into
 * callbacks: an error message goes to failureCallback, an offered version goes to DownloadQuietly,
 * and a null result records the check time in player prefs before reporting success. Run hashes
 * the local file, posts the hash with app and OS details, and validates the JSON reply step by
 * step, mapping each malformed case to a French error. Within Execute's own branches,
 * finallyCallback runs before success or failure; on the download path it is handed to the
 * download task.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Tools;
using Platforms;
using Utils;

namespace Security
{
    public static class TryAutoUpdateLicenciesDatabaseTask
    {
        public static void Execute(Action successCallback = null, Action<string> failureCallback = null,
            Action finallyCallback = null)
        {
            TaskTool.RunTaskAsync(() => { return Run(); }, nameof(TryAutoUpdateLicenciesDatabaseTask),
                (taskErrorMessage, response) =>
                {
                    // An error reported by TaskTool for the task itself takes priority, and the
                    // response is ignored.
                    if (taskErrorMessage != null)
                    {
                        finallyCallback?.Invoke();
                        failureCallback?.Invoke(taskErrorMessage);
                        return;
                    }

                    if (response != null)
                    {
                        // Run never returns a pair with both elements null, so a pair without an
                        // error always carries a version to download.
                        if (response.second != null)
                        {
                            finallyCallback?.Invoke();
                            failureCallback?.Invoke(response.second);
                        }
                        else
                        {
                            // There is a download to do.
                            DownloadQuietly(response.first, successCallback, failureCallback, finallyCallback);
                        }
                    }
                    else
                    {
                        // If there is nothing, then we call the success callback.
                        PlayerPrefsTool.SetString("last_licencies_db_check_date_key",
                            DateTools.DateToString(DateTime.Now, "yyyy-MM-dd HH:mm:ss"));
                        // As in the failure branches, finallyCallback runs before the outcome
                        // callback.
                        finallyCallback?.Invoke();
                        successCallback?.Invoke();
                    }
                });
        }

        /// <summary>
        /// Try to auto update (at startup) the licencies database file.
        /// The first pair element contains information about the version of the downloaded file if any.
        /// The second pair element contains an error if any.
        /// Both pair elements are null if the client is up-to-date.
        /// Warning: cannot call unity instances getter from another thread than the main unity thread.
        /// </summary>
        public static async Task<Pair<OnlineVersionInfo, string>> Run(bool isDebug = false)
        {
            // With isDebug set, the development copy of the licence file is checked instead of the
            // editable file the app normally uses.
            string databaseFilePath = isDebug ?
                DownloadFileWithProgressTask.DevFolderLicenciesFilePath : FileTool.LicensedPlayersEditableFilePath;

            // A missing file is created first so that a hash can be computed; if hashing still
            // returns null, the check ends with an error.
            if (!FileTool.DoesFileExist(databaseFilePath))
                FileTool.Get().InitLicenciesDatabaseFile();

            string url = ConnectionTool.RennetoServerBaseUrl + "api/duplitop/duplimaj.php";
            string md5 = FileTool.ComputeMd5(databaseFilePath);
            
            if (md5 == null)
                return new Pair<OnlineVersionInfo, string>(null, "Le MD5 n'a pas pu être calculé.");
            
            var data = new System.Collections.Generic.Dictionary<string, string>
            {
                { "action", "verifier" },
                { "client", "ClassiJeu".ToLower() },
                { "version", PlatformDependant.Get().AppFullVersion },
                { "pt", PlatformDependant.Get().OsType },
                { "md5_licencies", md5 }
            };

            // ConfigureAwait(false) lets the rest of Run continue without returning to the
            // captured context, so Unity objects must not be read after this point.
            JObject response = await ConnectionTool.SendPostRequest(url, data).ConfigureAwait(continueOnCapturedContext: false);
            
            if (response == null)
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse vide.");

            if (!response.ContainsKey("ok"))
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");

            // The "ok" value is cast to a string and must parse as a boolean, case-insensitively,
            // so both "true" and "True" are accepted; anything else counts as an invalid reply.
            if (!Boolean.TryParse((string) response["ok"], out bool ok))
                return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");

            if (!ok)
            {
                // A refusal must carry an "erreur" field; a null or empty message falls back to
                // the generic invalid-reply text.
                if (!response.ContainsKey("erreur"))
                    return new Pair<OnlineVersionInfo, string>(null, "Le serveur a retourné une réponse invalide.");
                    
                string error = (string) response["erreur"]; 

                return new Pair<OnlineVersionInfo, string>(null, 
                    String.IsNullOrEmpty(error) ? "Le serveur a retourné une réponse invalide." : error);
            }

            // Without "maj_dispo", or without a "base_licencies" entry inside it, Run reaches the
            // final null return, which means the file is up to date.
            if (response.ContainsKey("maj_dispo"))
            {
                JObject content = null;
                
                try
                {
                    // If this cast throws, the exception is swallowed and content stays null, so
                    // the method falls through to the null return. A null or empty object is
                    // reported as an error instead.
                    content = (JObject) response["maj_dispo"];
                    
                    if (content == null || content.Count == 0)
                        return new Pair<OnlineVersionInfo, string>(null, "La liste de parties retournée par le serveur n'est pas valide.");
                }
                catch (Exception) { }

                if (content != null)
                {
                    try
                    {
                        // Every entry of maj_dispo must convert to a JObject. A field of
                        // base_licencies that cannot be converted throws, and the exception text
                        // is included in the error returned below.
                        var dict = content.ToObject<System.Collections.Generic.Dictionary<string, JObject>>();
                        
                        if (dict.TryGetValue("base_licencies", out var onlineVersion))
                        {
                            string date = (string) onlineVersion["date"];
                            long weight = (long) onlineVersion["poids"];
                            string downloadLink = (string) onlineVersion["url"];
                            
                            // The first two constructor arguments are fixed at string.Empty and 0;
                            // only the date, link and weight come from the reply.
                            return new Pair<OnlineVersionInfo, string>(new OnlineVersionInfo(string.Empty, 0, date, downloadLink, weight), null);
                        }
                    }
                    catch (Exception exc)
                    {
                        return new Pair<OnlineVersionInfo, string>(null, "La liste de parties retournée par le serveur n'est pas valide.\n\nErreur : " + exc);
                    }
                }
            }

            // A null result signals that the file is up to date; Execute then stores the check
            // date and reports success.
            return null;
        }

        /// <summary>
        /// Try to auto-download the match file in background, then trigger the callbacks if all is OK.
        /// </summary>
        private static void DownloadQuietly(OnlineVersionInfo version, Action successCallback = null,
            Action<string> failureCallback = null, Action finallyCallback = null)
        {
            // If there is an update on the licencies database file.
            DownloadFileWithProgressTask updater = new DownloadFileWithProgressTask(version,
                DownloadFileWithProgressTask.DownloadFileType.LICENCIES_FILE, false,
                () =>
                {
                    // The check date is recorded only once the download succeeds, matching the
                    // up-to-date branch in Execute.
                    PlayerPrefsTool.SetString("last_licencies_db_check_date_key",
                        DateTools.DateToString(DateTime.Now, "yyyy-MM-dd HH:mm:ss"));
                    
                    // Without a success callback, the failure callback is invoked with a null
                    // message instead.
                    if (successCallback != null)
                        successCallback();
                    else
                        failureCallback?.Invoke(null);
                }, (errorMessage) => 
                { 
                    failureCallback?.Invoke(errorMessage); 
                }, finallyCallback, true);

            updater.Execute();
        }
    }
}
