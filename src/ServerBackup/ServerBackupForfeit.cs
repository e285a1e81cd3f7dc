/*
 * Records a player's forfeit in the backup service and checks the answer on the main thread. Only
 * an error is acted on: it is logged and sent to the DG handler for delayed games or to the room's
 * own handler otherwise.
 */
using System.Collections.Generic;
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupForfeit
    {
        public static async System.Threading.Tasks.Task Run(ClassicServer server, IClassicBaseGameRoom gameRoom, int matchId, int playerIndex, List<char> gameLettersPull)
        {
            // Letters are joined with blanks written as '?', so ['A',' ','B'] becomes "A?B"; a
            // null list is sent as an empty string.
            string gameLettersPullStr = (gameLettersPull != null ? string.Join("", gameLettersPull).Replace(" ", "?") : "");
            string errorMessage = await ServerBackupTool.Forfeit(matchId, playerIndex, gameLettersPullStr, server.EnableRennetoServerBackup);
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => OnPostExecute(server, gameRoom, errorMessage));
        }

        private static void OnPostExecute(ClassicServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            // A null room skips all handling, including the log line, even when there is an error.
            if (errorMessage != null && gameRoom != null)
            {
                Utils.Logger.Log($"ServerBackupForfeit error : {errorMessage}");
                if (gameRoom.IsDelayedGame)
                {
                    server.HandleDgBackupProblem("forfeit", errorMessage, gameRoom);
                }
                else
                {
                    gameRoom.HandleBackupProblem(server, "forfeit", errorMessage);
                }
            }
        }
    }
}
