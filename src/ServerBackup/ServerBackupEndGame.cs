/*
 * Sends the end-of-match record to the backup service and handles the response on the main thread.
 * An error is logged and sent to the server's DG problem handler for delayed games, or to the
 * room's own handler otherwise. Without an error, the room is told the backup succeeded and
 * receives the response and the ranked flag.
 */
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupEndGame
    {
        public static async System.Threading.Tasks.Task Run(ClassicServer server, IClassicBaseGameRoom gameRoom, int matchId, bool isRanked, string playerId1, string playerId2, bool canceled = false)
        {
            EndMatchResponse endMatchResponse = await ServerBackupTool.EndGame(matchId, canceled, isRanked, playerId1, playerId2, server.EnableRennetoServerBackup);
            // The room and server handlers run on the main thread, not on whichever thread resumed
            // after the await.
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => OnPostExecute(server, gameRoom, isRanked, endMatchResponse));
        }

        private static void OnPostExecute(ClassicServer server, IClassicBaseGameRoom gameRoom, bool isRanked, EndMatchResponse endMatchResponse)
        {
            if (endMatchResponse.ErrorMessage != null)
            {
                Utils.Logger.Log($"ServerBackupEndGame error : {endMatchResponse.ErrorMessage}");
                if (gameRoom.IsDelayedGame)
                {
                    server.HandleDgBackupProblem("end game", endMatchResponse.ErrorMessage, gameRoom);
                }
                else
                {
                    gameRoom.HandleBackupProblem(server, "end game", endMatchResponse.ErrorMessage);
                }
            }
            else
            {
                gameRoom.BackupEndGameSuccess(server, endMatchResponse, isRanked);
            }
        }
    }
}
