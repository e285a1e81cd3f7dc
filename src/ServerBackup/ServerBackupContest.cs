/*
 * Records a contest by a player in the backup service. It sends the contesting player's id
 * together with that player's hand letters and the letter pool as strings. Any error is then
 * passed to the game room's backup problem handler on the main thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Board;
using ClientServer;
using TalreLia.connection.clientserver;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupContest
    {
        public static async Task Run(IServer server, ClassicGameRoom gameRoom, int matchId, int contestingPlayerId,
                                       HandLetters handLetters, IEnumerable<char> lettersPull)
        {
            // Null hand letters or a null pool are sent as empty strings. In the pool each space
            // becomes '?', so "AB C" is sent as "AB?C".
            string handLettersStr = handLetters != null ? handLetters.HandLettersStringQuestionMark : "";
            string lettersPullStr = lettersPull != null ? string.Join("", lettersPull).Replace(" ", "?") : "";

            string errorMessage = await ServerBackupTool.Contest(matchId, contestingPlayerId, handLettersStr,
                                                                 lettersPullStr, server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, gameRoom, errorMessage); });
        }

        private static void OnPostExecute(IServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupContest)} error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, "contest", errorMessage);
            }
        }
    }
}
