/*
 * Sends a player's acceptance of an invitation for a match to the backup service. The result is
 * then handled on the main thread. If the service returns an error message, the error is logged
 * and reported to the invited player. Otherwise the server is told the match was accepted, along
 * with the players' Elo from the response.
 */
using ClientServer;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupAcceptDgGameTask
    {
        public static async void Run(ClassicServer server, int matchId, string inviterPlayerId, string invitedPlayerId)
        {
            BaseMatchResponse result = await ServerBackupTool.AcceptDgGame(matchId, inviterPlayerId, invitedPlayerId,
                                                                           server.EnableRennetoServerBackup);
            ThreadTool.RunOnMainThreadAsynchronously(delegate { OnPostExecute(server, matchId, inviterPlayerId,
                                                                              invitedPlayerId, result); });
        }

        private static void OnPostExecute(ClassicServer server, int matchId, string inviterPlayerId,
                                          string invitedPlayerId, BaseMatchResponse result)
        {
            // A non-null ErrorMessage is the only failure signal checked, and when it is set
            // DgGameAccepted is never called.
            if (result.ErrorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupAcceptDgGameTask)} error : {result.ErrorMessage}");
                server.DgGameAcceptProblem(invitedPlayerId, "accepter_match", result.ErrorMessage);
                return;
            }

            server.DgGameAccepted(matchId, inviterPlayerId, invitedPlayerId, result.PlayersElo);
        }
    }
}
