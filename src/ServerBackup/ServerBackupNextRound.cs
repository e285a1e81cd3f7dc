/*
 * Records a new round in the backup service under the "pioche" action. The picked hand letters and
 * the remaining pull are turned into strings and sent with the new round's player index and the
 * player index. Any error is handled on the main thread. For delayed games, the error is also
 * thrown after that handling is scheduled, so the task being awaited faults.
 */
using System.Collections.Generic;
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupNextRound
    {
        /// <summary>
        /// The same string is sent as the backup action and passed as the label to both problem
        /// handlers.
        /// </summary>
        private const string ACTION = "pioche";

        public static async System.Threading.Tasks.Task Run(ClassicServer server, IClassicBaseGameRoom gameRoom, int matchId, int newRoundPlayerIndex, int playerIndex, Board.HandLetters pickedLetters, IEnumerable<char> lettersPull)
        {
            string handLetterStr = pickedLetters.HandLettersStringQuestionMark;
            string remainingLetterStr = LocalMatchTable.GetLettersPullStr(lettersPull);
            string errorMessage = await ServerBackupTool.NextRound(ACTION, matchId, newRoundPlayerIndex, playerIndex, handLetterStr, remainingLetterStr, server.EnableRennetoServerBackup);
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => OnPostExecute(server, gameRoom, errorMessage));
            // Handling is scheduled before the throw, so the problem is still reported on the main
            // thread when the task faults.
            if (errorMessage != null && gameRoom.IsDelayedGame)
            {
                throw new System.InvalidOperationException(errorMessage);
            }
        }

        private static void OnPostExecute(ClassicServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Utils.Logger.Log($"ServerBackupNextRound error : {errorMessage}");
                if (gameRoom.IsDelayedGame)
                {
                    server.HandleDgBackupProblem(ACTION, errorMessage, gameRoom);
                }
                else
                {
                    gameRoom.HandleBackupProblem(server, ACTION, errorMessage);
                }
            }
        }
    }
}
