/*
 * Tells the backup service that a match is continuing. On the main thread, a returned error is
 * logged and handed to the room's backup problem handler under "continue match". The room is typed
 * as the base interface, so any classic room type can be passed.
 */
using System.Threading.Tasks;
using ClientServer;
using TalreLia.connection.clientserver;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupContinueMatch
    {
        public static async Task Run(IServer server, IClassicBaseGameRoom gameRoom, int matchId)
        {
            string errorMessage = await ServerBackupTool.MatchContinued(matchId, server.EnableRennetoServerBackup);

            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, gameRoom, errorMessage); });
        }

        private static void OnPostExecute(IServer server, IClassicBaseGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupContinueMatch)} error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, "continue match", errorMessage);
            }
        }
    }
}
