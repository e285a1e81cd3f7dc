/*
 * Records a declined invitation in the backup service. On the main thread it then either reports
 * the error to the invited player or tells the server the invitation was declined. As a result,
 * DgInvitationDeclined runs only after the backup call has succeeded.
 */
using ClientServer;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupDeclineDgGame
    {
        public static async void Run(ClassicServer server, int matchId, string inviterPlayerId, string invitedPlayerId)
        {
            // Only the match id is sent to the service; both player ids are kept for the callback.
            string errorMessage = await ServerBackupTool.DeclineDgGame(matchId, server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate
                                                     {
                                                         OnPostExecute(server, matchId, inviterPlayerId,
                                                                       invitedPlayerId, errorMessage);
                                                     });
        }

        private static void OnPostExecute(ClassicServer server, int matchId,
                                          string inviterPlayerId, string invitedPlayerId, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupDeclineDgGame)} error : {errorMessage}");
                server.HandleDgBackupProblem("decline game", errorMessage, invitedPlayerId);
            }
            else
            {
                server.DgInvitationDeclined(matchId, inviterPlayerId, invitedPlayerId);
            }
        }
    }
}
