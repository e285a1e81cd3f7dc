/*
 * Sends a player's refusal of a cancellation request, identified by player index, to the backup
 * service. On the main thread, any returned error is logged and reported to that player under
 * "refuser_annulation". Success causes no further action.
 */
using System.Threading.Tasks;
using ClientServer;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupDeclineCancelDg
    {
        public static async Task Run(ClassicServer server, int matchId, string playerId, int playerIndex)
        {
            // The service receives only the match id and index; playerId is kept only to address a
            // possible error.
            string errorMessage = await ServerBackupTool.DeclineCancelDg(matchId, playerIndex,
                                                                         server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, playerId, errorMessage); });
        }

        private static void OnPostExecute(ClassicServer server, string playerId, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupDeclineCancelDg)} error : {errorMessage}");
                server.HandleDgBackupProblem("refuser_annulation", errorMessage, playerId);
            }
        }
    }
}
