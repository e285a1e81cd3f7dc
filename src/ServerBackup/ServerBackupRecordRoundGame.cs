/*
 * Records one played round under the "enreg_coup" action. Each argument is first turned into the
 * text form the backup call takes: a formatted date, joined letters and comma-separated lists. Any
 * error is then handled on the main thread. For delayed games, the error is also thrown so the
 * awaiting task faults.
 */
using System;
using System.Collections.Generic;
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupRecordRoundGame
    {
        private const string ACTION = "enreg_coup";

        public static async System.Threading.Tasks.Task Run(ClassicServer server, IClassicBaseGameRoom gameRoom, int matchId, DateTime? startDate,
            int playerIndex, int roundNum, OnlineWord word, IEnumerable<string> invalidWords, IEnumerable<int> lettersIndicesOnBoardYet, IEnumerable<char> switchedHandLetters, bool roundSkipped, int timeMs,
            Board.HandLetters reliquateHandLetters, bool hasTimeExpired)
        {
            // A missing start date is sent as null, not as an empty string.
            string startDateStr = startDate.HasValue ? Tools.DateTools.DateToString(startDate.Value, "yyyy-MM-dd HH:mm:ss") : null;
            // A skipped round is sent as ">" whatever letters were passed. Otherwise the letters
            // are joined with blanks as '?', and a null list becomes an empty string.
            string switchedHandLettersStr = (roundSkipped ? ">" : (switchedHandLetters != null ? string.Join("", switchedHandLetters).Replace(" ", "?") : ""));
            string reliquateHandLettersStr = reliquateHandLetters.HandLettersStringQuestionMark;
            string invalidWordsStr = (invalidWords == null ? "" : string.Join(",", invalidWords));
            // Indices are comma-separated, so [3, 7, 12] becomes "3,7,12"; a null list becomes an
            // empty string.
            string lettersIndicesOnBoardYetStr = (lettersIndicesOnBoardYet == null ? "" : string.Join(",", lettersIndicesOnBoardYet));
            string errorMessage = await ServerBackupTool.RecordRound(ACTION, matchId, startDateStr, playerIndex, roundNum, word, invalidWordsStr, lettersIndicesOnBoardYetStr, switchedHandLettersStr, timeMs, reliquateHandLettersStr, hasTimeExpired, server.EnableRennetoServerBackup);
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => OnPostExecute(server, gameRoom, errorMessage));
            // Thrown after handling is scheduled, as in the next-round backup, so a delayed game's
            // caller sees the failure in its awaited task.
            if (errorMessage != null && gameRoom.IsDelayedGame)
            {
                throw new System.InvalidOperationException(errorMessage);
            }
        }

        private static void OnPostExecute(ClassicServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Utils.Logger.Log($"ServerBackupRecordRoundGame error : {errorMessage}");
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
