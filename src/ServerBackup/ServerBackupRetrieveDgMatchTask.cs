/*
 * Loads one DG match from the backup service, or awaits a retrieval task the caller passes in, and
 * hands the outcome to the server. On failure the server is told twice: first that retrieval
 * failed before room creation, then through MatchRetrievingFailed with the message and the match
 * id. A successful result is cast to the DG match info type before it is passed on.
 */
using System.Threading.Tasks;
using ClientServer;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupRetrieveDgMatchTask
    {
        public static void Execute(ClassicServer server, string playerId, int matchId, Task<Pair<string, IRetrievedBaseClassicMatchInfo>> retrievalTask = null)
        {
            Tools.TaskTool.RunTaskAsync<Pair<string, IRetrievedBaseClassicMatchInfo>>(() =>
            {
                // A task passed by the caller is used as is, so Retrieve is not called a second
                // time for the same match.
                return retrievalTask ?? Retrieve(server, matchId);
            },
            "ServerBackupRetrieveDgMatchTask",
            (taskErrorMessage, result) =>
            {
                string errorMessage = taskErrorMessage ?? result?.first;
                if (errorMessage != null)
                {
                    server.DgMatchRetrievalFailedBeforeRoomCreation(playerId, matchId);
                    server.MatchRetrievingFailed(errorMessage, playerId, matchId);
                }
                else if (result?.second != null)
                {
                    server.MatchDgRetrieved((RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson>)result.second, playerId);
                }
                else
                {
                    server.DgMatchRetrievalFailedBeforeRoomCreation(playerId, matchId);
                    server.MatchRetrievingFailed("Aucune réponse n'a été retournée.", playerId, matchId);
                }
            });
        }

        /// <summary>
        /// Public and returning a task, so it can be started ahead of time and later passed to
        /// Execute as retrievalTask. While the service is in maintenance, it returns an error
        /// without calling it.
        /// </summary>
        public static async Task<Pair<string, IRetrievedBaseClassicMatchInfo>> Retrieve(ClassicServer server, int matchId)
        {
            if (server.IsRennetoServerInMaintenance)
            {
                return new Pair<string, IRetrievedBaseClassicMatchInfo>("Le serveur est en maintenance.", null);
            }
            return await ServerBackupTool.GetMatch<MatchDgSettingsBackupJson, Game.ClassicDgSettings>(matchId, true);
        }
    }
}
