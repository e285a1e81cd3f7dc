/*
 * Fetches a player's list of DG matches from the backup service and reports the outcome to the
 * server, either as the answer to a socket request or as a background refresh. Both entry points
 * run the shared Run through TaskTool and then merge the task error and the Pair's error into one
 * message. An error goes to a failure callback and a non-null list goes to a success callback. A
 * missing list goes to the failure callback with a fixed no-response message. Background refreshes
 * are versioned per connection, so only the newest request for a connection that is still current
 * delivers its result.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Tools;
using Utils;
using ClientServer;

namespace ServerBackup
{
    public static class ServerBackupDgListTask
    {
        /// <summary>
        /// Delay applied only when a background refresh follows a notification fast path; any other
        /// background refresh starts with a zero delay.
        /// </summary>
        private const int NotificationFastPathListDelayMs = 1500;

        public static void Execute(Socket srcSocket, ClassicServer server, ClassicOnlinePlayer player, string playerId, string liveMatchInProgressRoomId, int[] states = null)
        {
            Logger.Log($"DG list retrieving started...");
            TaskTool.RunTaskAsync<Pair<string, List<IRetrievedBaseClassicMatchInfo>>>(() =>
            {
                return Run(server, playerId, states);
            }, 
            "ServerBackupDgListTask", 
            (taskErrorMessage, result) =>
            {
                // A task-level error takes precedence over the error held in the result's first
                // slot; a result with its first slot null is treated as a success.
                string errorMessage = taskErrorMessage ?? result?.first;
                if (errorMessage != null)
                {
                    server.DgListRetrievingFailed(srcSocket, player, playerId, errorMessage, liveMatchInProgressRoomId);
                }
                else if (result?.second != null)
                {
                    server.DgListRetrieved(srcSocket, player, playerId, result.second, liveMatchInProgressRoomId);
                }
                else
                {
                    server.DgListRetrievingFailed(srcSocket, player, playerId, "Aucune réponse n'a été retournée.", liveMatchInProgressRoomId);
                }
            });
        }

        public static void ExecuteInBackground(ClassicServer server, string playerId, bool afterNotificationFastPath = false)
        {
            if (!server.IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> connection))
            {
                return;
            }

            // Each background call increments the connection's counter and keeps its own value.
            // For example, two quick calls get versions 4 and 5; when the first finishes, the
            // counter reads 5, so its result is dropped.
            int requestVersion = Interlocked.Increment(ref connection.DgListRequestVersion);
            ThreadTool.Delay(afterNotificationFastPath ? NotificationFastPathListDelayMs : 0, () =>
            {
                // Checked before the fetch starts, so a newer request made during the delay, or a
                // reconnect, makes this one return without a network call.
                if (!IsBackgroundRequestCurrent(server, playerId, connection, requestVersion))
                {
                    return;
                }

                Logger.Log($"DG list background retrieving started{(afterNotificationFastPath ? " after notification fast path..." : "...")}");
                TaskTool.RunTaskAsync(() => Run(server, playerId, null), "ServerBackupDgListTask", (taskErrorMessage, result) =>
                {
                    // Checked again after the fetch, because the player may have reconnected, or a
                    // newer refresh may have been requested, while it ran.
                    if (!IsBackgroundRequestCurrent(server, playerId, connection, requestVersion))
                    {
                        return;
                    }

                    string errorMessage = taskErrorMessage ?? result?.first;
                    if (errorMessage != null)
                    {
                        server.DgListBackgroundRetrievingFailed(playerId, errorMessage);
                    }
                    else if (result?.second != null)
                    {
                        server.DgListBackgroundRetrieved(playerId, result.second);
                    }
                    else
                    {
                        server.DgListBackgroundRetrievingFailed(playerId, "Aucune réponse n'a été retournée.");
                    }
                });
            });
        }

        /// <summary>
        /// True only when the player is still connected through the same connection object and no
        /// later background request has raised its version. Volatile.Read pairs with the
        /// Interlocked increment, so the latest counter is seen from any thread.
        /// </summary>
        private static bool IsBackgroundRequestCurrent(ClassicServer server, string playerId, ServerPlayerInfo<ClassicOnlinePlayer> connection, int requestVersion)
        {
            return server.IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> currentConnection)
                && currentConnection == connection
                && Volatile.Read(ref connection.DgListRequestVersion) == requestVersion;
        }

        private static async Task<Pair<string, List<IRetrievedBaseClassicMatchInfo>>> Run(ClassicServer server, string playerId, int[] states)
        {
            // A local server reports success with an empty list instead of querying the backup
            // service.
            if (server.IsLocal)
            {
                return new Pair<string, List<IRetrievedBaseClassicMatchInfo>>(null, new List<IRetrievedBaseClassicMatchInfo>());
            }

            return await ServerBackupTool.GetMatchsList<MatchDgSettingsBackupJson, Game.ClassicDgSettings>(playerId, states, 0, true);
        }
    }
}
