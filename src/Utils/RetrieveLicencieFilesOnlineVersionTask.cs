using System;
using Modal;
using Security;

namespace Utils
{
    /// <summary>
    /// Checks for a new version of the licensed-players list behind a progress modal, then lets the
    /// user act on the answer. The async task returns a pair of version info and error message. An
    /// error shows a failure modal. A null response means the list is current, and the OK button
    /// runs the success callback. Otherwise the user is offered an update that downloads the file
    /// with progress and passes the same callback on.
    /// </summary>
    public class RetrieveLicencieFilesOnlineVersionTask
    {
        private bool IsDebug { get; }
        private Action SuccessCallback { get; }
        
        public RetrieveLicencieFilesOnlineVersionTask(bool isDebug, Action successCallback)
        {
            IsDebug = isDebug;
            SuccessCallback = successCallback;
        }
        
        public void Execute()
        {
            ModalsManager.ProgressModal.InitAndDisplay("Mise à jour", "Veuillez patienter pendant que ClassiJeu vérifie si une nouvelle version de la base est disponible...");

            Tools.TaskTool.RunTaskAsync(() => TryAutoUpdateLicenciesDatabaseTask.Run(IsDebug), $"{nameof(RetrieveLicencieFilesOnlineVersionTask)}", (taskErrorMessage, response) =>
            {
                ModalsManager.ProgressModal.Dismiss();

                // The message is null when the task succeeded and either no response came back or
                // its second member is null.
                string errorMessage = taskErrorMessage ?? response?.second;
                if (errorMessage != null)
                {
                    ModalsManager.StaticDisplayAskModal("Impossible de vérifier si une nouvelle mise à jour de la liste des licencié(e)s est disponible.\n" + errorMessage,
                        true, false, false);
                }
                else
                {
                    // A null response with no error means the local list is already the latest.
                    if (response == null)
                    {
                        ModalsManager.StaticDisplayAskModal("Liste à jour", 
                            "Vous avez la dernière version de la liste des licencié(e)s.",
                            "OK", SuccessCallback, true, false, false);
                    }
                    else
                    {
                        ModalsManager.StaticDisplayAskModal("Nouvelle version", "Voulez-vous mettre à jour la " +
                                                                                "base de données des licencié(e)s ?",
                            "Mettre à jour", ()=> DoLicenciesFileUpdate(response.first, IsDebug, SuccessCallback), true, true, false);
                    }
                }
            }, default(System.Threading.CancellationToken));
        }

        private static void DoLicenciesFileUpdate(OnlineVersionInfo versionInfo, bool isDebug, Action successCallback)
        {
            // Without a download URL, no download starts and an error modal is shown instead.
            if (versionInfo.DownloadUrl != null)
            {
                new DownloadFileWithProgressTask(versionInfo, DownloadFileWithProgressTask.DownloadFileType.LICENCIES_FILE, isDebug, 
                   successCallback).Execute();
            }
            else
            {
                ModalsManager.StaticDisplayAskModal("L'URL pour télécharger le fichier est invalide.", true, false, false);
            }
        }
    }
}
