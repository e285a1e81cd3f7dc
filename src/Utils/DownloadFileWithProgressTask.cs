/*
 * Downloads either a new application installer or the licensed-players database, optionally behind
 * a cancellable progress modal. Execute shows the modal, creates the target folder and starts Run
 * on a background task. Run streams the file to disk and returns a pair of (error message,
 * cancelled). The task's completion handler closes the modal and hands that pair to OnPostExecute.
 * OnPostExecute then invokes the callbacks and, unless Quiet is set, shows the result modal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Download;
using Managers.UiManager;
using Modal;
using Platforms;
using Tools;

namespace Utils
{
	public class DownloadFileWithProgressTask
	{
		public enum DownloadFileType
		{
			CLASSIJEU,
			LICENCIES_FILE
		}

		public DownloadFileWithProgressTask(OnlineVersionInfo versionInfo, DownloadFileType fileType, bool isDebug, Action successCallback = null, Action<string> failureCallback = null, Action finallyCallback = null, bool quiet = false)
		{
			FileType = fileType;
			VersionInfo = versionInfo;
			CancellationTokenSource = new CancellationTokenSource();
			IsDebug = isDebug;
			SuccessCallback = successCallback;
			FailureCallback = failureCallback;
			FinallyCallback = finallyCallback;
			Quiet = quiet;
		}

		private bool IsDebug { get; }

		private DownloadFileType FileType { get; }

		private CancellationTokenSource CancellationTokenSource { get; }

		private OnlineVersionInfo VersionInfo { get; }

		private Action SuccessCallback { get; }

		private Action<string> FailureCallback { get; }

		private Action FinallyCallback { get; }

		private bool Quiet { get; }

		private string ServerLicenciesCandidatePath
		{
			get;
		}

		/// <summary>
		/// Installers go to the platform download folder under a name built by VersionInfo. Licence
		/// files go to the developer path when IsDebug is set, and to the editable licensed-players
		/// file otherwise.
		/// </summary>
		private string DownloadedFilePath =>
			FileType == DownloadFileType.CLASSIJEU
			? Path.Combine(PlatformDependant.Get().DownloadFileStorageFolderPath, VersionInfo.GetOutputFileName(FileType, "ClassiJeu"))
			: IsDebug ? DevFolderLicenciesFilePath : FileTool.LicensedPlayersEditableFilePath;

		/// <summary>
		/// When a candidate path is set, the download is written there rather than to
		/// DownloadedFilePath.
		/// </summary>
		private string DownloadOutputFilePath => ServerLicenciesCandidatePath ?? DownloadedFilePath;

		public static string DevFolderLicenciesFilePath => PlatformTool.IsWindows ? "D:\\devuser\\Documents\\Dev\\MAUI\\ClassiJeu\\Assets\\StreamingAssets\\Files\\licencies.db" : "/Users/devuser/Documents/Dev/Unity/ClassiJeu/Assets\\StreamingAssets\\Files\\licencies.db";

		/// <summary>
		/// FinallyCallback runs first on every outcome, before the success or failure callback.
		/// </summary>
		private void OnPostExecute(string errorMessage, bool hasBeenCancelled)
		{
			FinallyCallback?.Invoke();
			if (Quiet)
			{
				if (hasBeenCancelled || errorMessage != null)
				{
					// When the task was cancelled, the failure callback receives the fixed
					// cancellation text even if an error message also exists, but that error is
					// still logged.
					FailureCallback?.Invoke(hasBeenCancelled ? "La tâche a été annulée." : errorMessage);
					if (errorMessage != null)
					{
						Logger.Log(errorMessage);
					}
				}
				else
				{
					// The cache is reset only when the licence file was written directly to its
					// final path.
					if (FileType == DownloadFileType.LICENCIES_FILE && ServerLicenciesCandidatePath == null)
					{
						Tools.DatabaseTool.ResetLicensedPlayersCache();
					}
					SuccessCallback?.Invoke();
				}
				return;
			}
			if (hasBeenCancelled)
			{
				FailureCallback?.Invoke("La tâche a été annulée.");
				ModalsManager.StaticDisplayAskModal("Le téléchargement a été annulé.");
			}
			else
			{
				if (errorMessage != null)
				{
					FailureCallback?.Invoke(errorMessage);
					var message = "Un problème est survenu lors du téléchargement du fichier.\n\nErreur : " + errorMessage;
					// Only the installer error offers a second button, which opens the new-version
					// page; a licence error shows a single OK button.
					if (FileType == DownloadFileType.CLASSIJEU)
					{
						message += "\n\nSi le problème persiste, vous pouvez télécharger manuellement la nouvelle version de ClassiJeu.";
					}
					var negativeButton = FileType == DownloadFileType.CLASSIJEU ? "Retour" : "OK";
					var positiveButton = FileType == DownloadFileType.CLASSIJEU ? "Télécharger" : null;
					ModalsManager.StaticDisplayAskModal("Erreur", message, negativeButton, positiveButton, null, FileType == DownloadFileType.CLASSIJEU ? PlatformDependant.OpenNewVersionPage : (Action)null);
				}
				else
				{
					if (FileType == DownloadFileType.LICENCIES_FILE && ServerLicenciesCandidatePath == null)
					{
						Tools.DatabaseTool.ResetLicensedPlayersCache();
					}
					var message = FileType == DownloadFileType.CLASSIJEU ? "Cliquez sur \"Installer\" et suivez les étapes pour mettre à jour ClassiJeu.\n\nSi l'installation échoue, vous pouvez la lancer manuellement avec le fichier téléchargé : " + DownloadedFilePath : "La base de données des licencié(e)s a bien été mise à jour.";
					// Unlike the quiet path, SuccessCallback runs only once the user confirms this
					// modal.
					CommonUiManager.ModalsManager.DisplayAskModal("Mise à jour", message, FileType == DownloadFileType.CLASSIJEU ? "Installer" : "OK", delegate
					{
						if (FileType == DownloadFileType.CLASSIJEU)
						{
							// The downloaded installer is launched through the shell and the app
							// is closed before SuccessCallback runs.
							Process.Start(new ProcessStartInfo(DownloadedFilePath) { UseShellExecute = true });
							PlatformDependant.CloseApp();
						}
						SuccessCallback?.Invoke();
					});
				}
			}
		}

		public void Execute()
		{
			if (!Quiet)
			{
				ModalsManager.ProgressModal.InitAndDisplay(GetTitle(FileType), GetProgressModalMessage(FileType), "Annuler", delegate
				{
					ModalsManager.ProgressModal.Dismiss();
				}, CancellationTokenSource);
			}
			// The path is read once, so the created directory and the download target are the same
			// path.
			var downloadedFilePath = DownloadOutputFilePath;
			FileTool.CreateDirectory(Path.GetDirectoryName(downloadedFilePath));
			try
			{
				TaskTool.RunTaskAsync(() => Run(downloadedFilePath), "DownloadFileWithProgressTask", delegate (string taskErrorMessage, Pair<string, bool> result)
				{
					// With no result, cancellation is inferred by comparing the task error text to
					// "Tâche annulée"; otherwise the result's flag decides.
					var hasBeenCancelled = result != null ? result.second : taskErrorMessage == "Tâche annulée";
					// An error from the task runner takes precedence over the error carried in the
					// result.
					var errorMessage = taskErrorMessage ?? result?.first;
					if (!Quiet)
					{
						ModalsManager.ProgressModal.Dismiss();
					}
					OnPostExecute(errorMessage, hasBeenCancelled);
				});
			}
			catch (Exception e)
			{
				Logger.LogException(e);
				if (!Quiet)
				{
					ModalsManager.ProgressModal.Dismiss();
				}
				OnPostExecute("Le fichier temporaire n'a pas pu être créé.", false);
			}
		}

        private async Task<Pair<string, bool>> Run(string outputFilePath)
        {
            var downloadResult = await DownloadService.DownloadFileAsync(VersionInfo.DownloadUrl, outputFilePath, VersionInfo.FileSize, ModalsManager.ProgressModal, CancellationTokenSource.Token);
            // A download error, a cancellation or the absence of a candidate path all return the
            // download result unchanged.
            if (downloadResult.first != null || downloadResult.second || ServerLicenciesCandidatePath == null)
            {
                return downloadResult;
            }
            // A null validation result means the candidate was applied; any other value is an
            // error message, the candidate file is deleted, and the message is returned as a
            // non-cancelled failure.
            var validationResult = DatabaseTool.TryApplyServerLicensedPlayersDatabaseCandidate(ServerLicenciesCandidatePath);
            if (validationResult == null)
            {
                return downloadResult;
            }
            FileTool.TryDeleteFile(ServerLicenciesCandidatePath);
            return new Pair<string, bool>(validationResult, false);
        }

		private static string GetTitle(DownloadFileType fileType)
		{
			return "Téléchargement" + ((fileType == DownloadFileType.CLASSIJEU) ? " de la nouvelle version" : "");
		}

		private static string GetProgressModalMessage(DownloadFileType fileType)
		{
			return "Veuillez patienter pendant le téléchargement " + ((fileType == DownloadFileType.CLASSIJEU) ? "de la nouvelle version de ClassiJeu..." : "de la base de données des licencié(e)s...");
		}
	}
}
