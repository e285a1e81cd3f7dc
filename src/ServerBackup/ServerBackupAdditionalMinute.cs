/*
 * Tells the backup service that an additional minute was triggered for a match. The result is
 * handled on the main thread: a returned error is logged and passed to the game room's backup
 * problem handler. Success triggers nothing further.
 */
using System.Threading.Tasks;
using ClientServer;
using TalreLia.connection.clientserver;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupAdditionalMinute
    {
        public static async Task Run(IServer server, ClassicGameRoom gameRoom, int matchId)
        {
            string errorMessage = await ServerBackupTool.AdditionalMinuteTriggered(matchId,
                                                                                   server.EnableRennetoServerBackup);

            // Room handling is queued onto the main thread rather than run on the thread that
            // resumes after the await.
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, gameRoom, errorMessage); });
        }

        private static void OnPostExecute(IServer server, ClassicGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupAdditionalMinute)} error : {errorMessage}");
                gameRoom.HandleBackupProblem(server, "additional minute", errorMessage);
            }
        }
    }
}
