/*
 * Tells the backup service a player disconnected from a match, with the time spent in the current
 * round when it is known. On the main thread, any error is logged and passed to the room's
 * backup-problem handler. There is no DG branch: every error goes to the room.
 */
using TalreLia.connection.clientserver;

namespace ServerBackup
{
    public static class ServerBackupPlayerDisconnected
    {
        public static async System.Threading.Tasks.Task Run(IServer server, ClientServer.IClassicBaseGameRoom gameRoom, int matchId, int playerIndex, int? roundSpentTimeMs)
        {
            string errorMessage = await ServerBackupTool.PlayerDisconnected(matchId, playerIndex, roundSpentTimeMs, server.EnableRennetoServerBackup);
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => OnPostExecute(server, gameRoom, errorMessage));
        }

        private static void OnPostExecute(IServer server, ClientServer.IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Utils.Logger.Log($"ServerBackupPlayerDisconnected error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, "player disconnected", errorMessage);
            }
        }
    }
}
