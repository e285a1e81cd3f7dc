/*
 * Loads one non-DG match from the backup service and hands the outcome to the server, passing the
 * moveToCloneRoom flag along on success. Failures carry the message and the player id but no match
 * id. A successful result is cast to the classic match info type.
 */
using System.Threading.Tasks;
using ClientServer;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupRetrieveMatchTask
    {
        public static void Execute(ClassicServer server, string playerId, int matchId, bool moveToCloneRoom)
        {
            Tools.TaskTool.RunTaskAsync<Pair<string, IRetrievedBaseClassicMatchInfo>>(() =>
            {
                return Run(server, matchId);
            },
            "ServerBackupRetrieveMatchTask",
            (taskErrorMessage, result) =>
            {
                string errorMessage = taskErrorMessage ?? result?.first;
                if (errorMessage != null)
                {
                    server.MatchRetrievingFailed(errorMessage, playerId);
                }
                else if (result?.second != null)
                {
                    server.MatchRetrieved((RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson>)result.second, playerId, moveToCloneRoom);
                }
                else
                {
                    server.MatchRetrievingFailed("Aucune réponse n'a été retournée.", playerId);
                }
            });
        }

        private static async Task<Pair<string, IRetrievedBaseClassicMatchInfo>> Run(ClassicServer server, int matchId)
        {
            // The maintenance text returns as the Pair's error, so it reaches the player through
            // MatchRetrievingFailed.
            if (server.IsRennetoServerInMaintenance)
            {
                return new Pair<string, IRetrievedBaseClassicMatchInfo>("Le serveur est en maintenance.", null);
            }
            return await ServerBackupTool.GetMatch<MatchSettingsBackupJson, Game.ClassicSettings>(matchId, false);
        }
    }
}
