/*
 * Tells the backup service a player reconnected to a match. On the main thread, any error is
 * logged and passed to the room's backup-problem handler. There is no DG branch, and a success
 * needs no further action.
 */
using TalreLia.connection.clientserver;
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupPlayerReconnected
    {
        public static async System.Threading.Tasks.Task Run(IServer server, IClassicBaseGameRoom gameRoom, int matchId, int playerIndex)
        {
            string errorMessage = await ServerBackupTool.PlayerReconnected(matchId, playerIndex, server.EnableRennetoServerBackup);
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => OnPostExecute(server, gameRoom, errorMessage));
        }

        private static void OnPostExecute(IServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Utils.Logger.Log($"ServerBackupPlayerReconnected error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, "player reconnected", errorMessage);
            }
        }
    }
}
