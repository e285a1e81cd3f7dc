/*
 * Reports the cancellation of the previous round to the backup service. It sends the round number,
 * every player's hand letters and the remaining letter pool as strings. Any error is then given to
 * the game room's backup problem handler on the main thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Board;
using ClientServer;
using Newtonsoft.Json;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupCancelPreviousRound
    {
        /// <summary>
        /// Serves both as the action name sent to the service and as the label given to the room's
        /// problem handler.
        /// </summary>
        private const string ACTION = "annuler_coup_precedent";

        public static async Task Run(ClassicServer server, IClassicBaseGameRoom gameRoom, int matchId, int roundNum,
                                     List<HandLetters> playerHandLetters, IEnumerable<char> lettersPull)
        {
            // The hands become a JSON array of strings, one per player in list order, each taken
            // from HandLettersStringQuestionMark.
            var handLettersJon = JsonConvert.SerializeObject(playerHandLetters
                                                                .Select(handLetters =>
                                                                            handLetters.HandLettersStringQuestionMark)
                                                                .ToList());
            var lettersPullStr = LocalMatchTable.GetLettersPullStr(lettersPull);
            string errorMessage = await ServerBackupTool.CancelPreviousRound(
                ACTION, matchId, roundNum, handLettersJon, lettersPullStr, server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, gameRoom, errorMessage); });
        }

        private static void OnPostExecute(ClassicServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupCancelPreviousRound)} error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, ACTION, errorMessage);
            }
        }
    }
}
