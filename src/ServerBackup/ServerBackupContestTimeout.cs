/*
 * Reports to the backup service that a contest timed out for a match. On the main thread, any
 * returned error is logged and passed to the game room's backup problem handler, labelled "contest
 * timeout". Success triggers nothing further.
 */
using System.Threading.Tasks;
using ClientServer;
using TalreLia.connection.clientserver;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupContestTimeout
    {
        public static async Task Run(IServer server, ClassicGameRoom gameRoom, int matchId)
        {
            string errorMessage = await ServerBackupTool.ContestTimeout(matchId, server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, gameRoom, errorMessage); });
        }

        private static void OnPostExecute(IServer server, ClassicGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupContestTimeout)} error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, "contest timeout", errorMessage);
            }
        }
    }
}
