/*
 * Asks the backup service for a matchmaking game for a player and reports the outcome to the
 * server. Run returns an error result without calling the service while it is in maintenance;
 * otherwise it delegates to ServerBackupTool with the DG settings types. The completion callback
 * turns an error or a null result into a failure notice. It turns a found match into a join and a
 * retrieved settings list into a list notice.
 */
using System.Threading.Tasks;
using ClientServer;
using Game;
using Tools;

namespace ServerBackup
{
    public static class ServerBackupFindMatchmakingGameTask
    {
        public static void Execute(ClassicServer server, string playerId, MatchmakingGameType gameType, GameSettings gameSettings, bool isJokerGame, int odsNum, ClassicDgSettings dgSettings)
        {
            TaskTool.RunTaskAsync<FindMatchmakingGameResult>(() =>
            {
                return Run(server, playerId, gameType, gameSettings, isJokerGame, odsNum, dgSettings);
            },
            "ServerBackupFindMatchmakingGameTask",
            (taskErrorMessage, result) =>
            {
                // A task failure takes precedence over an error carried inside the result.
                string errorMessage = taskErrorMessage ?? result?.ErrorMessage;
                if (errorMessage != null)
                {
                    server.MatchmakingGameFindingFailed(playerId, errorMessage);
                }
                else if (result == null)
                {
                    server.MatchmakingGameFindingFailed(playerId, "Aucune réponse n'a été retournée.");
                }
                else if (result.HasMatchBeenFound)
                {
                    server.MatchmakingGameFound(playerId, result.MatchToJoin);
                }
                else if (result.HasMatchsListBeenRetrieved)
                {
                    server.MatchmakingGameSettingsListRetrieved(playerId, gameType, dgSettings, result.AvailableGameSettings);
                }
            });
        }

        private static async Task<FindMatchmakingGameResult> Run(ClassicServer server, string playerId, MatchmakingGameType gameType, GameSettings gameSettings, bool isJokerGame, int odsNum, ClassicDgSettings settings)
        {
            // The maintenance text travels as the result's error, so it reaches the player through
            // MatchmakingGameFindingFailed like any other error.
            if (server.IsRennetoServerInMaintenance)
            {
                return new FindMatchmakingGameResult("Le serveur est en maintenance.\n\nVeuillez réessayer un peu plus tard.");
            }
            return await ServerBackupTool.FindMatchmakingGame<MatchDgSettingsBackupJson, ClassicDgSettings>(
                playerId, gameType, gameSettings, isJokerGame, odsNum, settings);
        }
    }
}
