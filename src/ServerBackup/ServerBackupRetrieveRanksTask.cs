/*
 * Fetches all players' ranks from the backup service. Errors, and a null result, go to the static
 * RetrieveRanksFailed. A result goes to the server's RanksRetrieved with its PlayersRank and true.
 */
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupRetrieveRanksTask
    {
        public static void Execute(ClassicServer server)
        {
            // Run is passed as a method group, since it takes no arguments.
            Tools.TaskTool.RunTaskAsync<RetrieveRankResponse>(Run, 
            "ServerBackupRetrieveRanksTask",
            (taskErrorMessage, result) =>
            {
                string errorMessage = taskErrorMessage ?? result?.ErrorMessage;
                if (errorMessage != null)
                {
                    ClassicServer.RetrieveRanksFailed(errorMessage);
                }
                else if (result != null)
                {
                    server.RanksRetrieved(result.PlayersRank, true);
                }
                else
                {
                    ClassicServer.RetrieveRanksFailed("Aucune réponse n'a été retournée.");
                }
            });
        }

        private static async System.Threading.Tasks.Task<RetrieveRankResponse> Run()
        {
            return await ServerBackupTool.RetrievePlayersRank();
        }
    }
}
