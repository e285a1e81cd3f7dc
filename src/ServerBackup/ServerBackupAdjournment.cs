/*
 * Reports a match adjournment to the backup service and returns true exactly when no error message
 * came back. On error it logs the match and room ids. Unless the call is for maintenance, it also
 * queues the room's backup problem handling on the main thread.
 */
using System.Threading.Tasks;
using ClientServer;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupAdjournment
    {
        public static async Task<bool> Run(ClassicServer server, ClassicGameRoom gameRoom, int matchId,
                                           bool forMaintenance = false)
        {
            string errorMessage =
                await ServerBackupTool.MatchAdjourned(matchId, server.EnableRennetoServerBackup);
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupAdjournment)} error for match {matchId}, room {gameRoom.RoomId}: {errorMessage}");
                // With forMaintenance set, a failure is only logged and surfaced through the false
                // return value.
                if (!forMaintenance)
                    ThreadTool.RunOnMainThreadAsynchronously(delegate
                    {
                        gameRoom.HandleBackupProblem(server, "adjournment", errorMessage);
                    });
            }

            return errorMessage == null;
        }
    }
}
