/*
 * Sends a player's request to cancel a match, identified by player index, to the backup service.
 * On the main thread, any returned error is logged and reported to that player through the
 * server's backup problem handler, under the label "annulation".
 */
using System.Threading.Tasks;
using ClientServer;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupAskCancelDg
    {
        public static async Task Run(ClassicServer server, int matchId, string playerId, int playerIndex)
        {
            // Only the index goes to the service; playerId is kept solely to address the error.
            string errorMessage = await ServerBackupTool.AskCancelDg(matchId, playerIndex,
                                                                     server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, playerId, errorMessage); });
        }

        private static void OnPostExecute(ClassicServer server, string playerId, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupAskCancelDg)} error : {errorMessage}");
                server.HandleDgBackupProblem("annulation", errorMessage, playerId);
            }
        }
    }
}
