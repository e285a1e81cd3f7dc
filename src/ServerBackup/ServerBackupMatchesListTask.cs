/*
 * Shows a progress modal and loads the player's matches from the backup service, optionally
 * filtered by states and a tournament id. It then dismisses the modal and either opens the
 * reconnect-to-match modal with the list or shows an error modal. It requests the non-DG settings
 * types and passes false as the last argument to GetMatchsList, where the DG list passes true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tools;
using Utils;
using ClientServer;
using Modal;
using Managers.UiManager;

namespace ServerBackup
{
    public static class ServerBackupMatchesListTask
    {
        public static void Execute(string playerId, int[] states = null, int tournamentId = 0)
        {
            ModalsManager.ProgressModal.InitAndDisplay("Chargement des matchs", "Veuillez patienter pendant le chargement de vos matchs...", null, null, null);
            TaskTool.RunTaskAsync<Pair<string, List<IRetrievedBaseClassicMatchInfo>>>(() =>
            {
                return Run(playerId, states, tournamentId);
            }, 
            "ServerBackupMatchesListTask",
            EndAction);

            void EndAction(string taskErrorMessage, Pair<string, List<IRetrievedBaseClassicMatchInfo>> result)
            {
                string errorMessage = taskErrorMessage ?? result?.first;
                // Dismissed first on every path, so the progress modal is closed before the result
                // or error modal appears.
                ModalsManager.ProgressModal.Dismiss();
                if (errorMessage != null)
                {
                    // The error text is appended on a new line after a fixed prefix.
                    ModalsManager.StaticDisplayAskModal($"Une erreur est survenue lors de la récupération des matchs.\n{errorMessage}", true, false, false);
                }
                else if (result?.second != null)
                {
                    CommonUiManager.ModalsManager.DisplayReconnectToMatchModal(result.second);
                }
                else
                {
                    ModalsManager.StaticDisplayAskModal($"Une erreur est survenue lors de la récupération des matchs.\nAucune réponse n'a été retournée.", true, false, false);
                }
            }
        }
        /// <summary>
        /// A tournament id of 0, the default in Execute, is passed to GetMatchsList unchanged.
        /// </summary>
        private static async Task<Pair<string, List<IRetrievedBaseClassicMatchInfo>>> Run(string playerId, int[] states, int tournamentId)
        {
            return await ServerBackupTool.GetMatchsList<MatchSettingsBackupJson, Game.ClassicSettings>(playerId, states, tournamentId, false);
        }
    }
}
