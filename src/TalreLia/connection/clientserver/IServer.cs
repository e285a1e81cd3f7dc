/*
 * Contract for a game server. It exposes the server's identity and port, and a lifecycle that Init
 * starts with a cancellation source and Destroy ends. It sends messages to players by id.
 * Implementations also report player data such as Elo, record activity, remove bots and run a
 * server update whose remaining time they compute.
 */
using ClientServer;
using System.Collections.Generic;
using System.Threading;

namespace TalreLia.connection.clientserver
{
    public interface IServer
    {
        public int Port { get; }
        public bool IsBeingManuallyDestructed { get; set; }
        public bool IsSocketNotNull { get; }
        public string Id { get; }
        public bool IsLocal { get; }
        public bool IsUpdateProcedureStarted { get; }
        public bool EnableRennetoServerBackup { get; }

        public void Destroy();

        /// <summary>
        /// Two overloads exist: this one sends to many player ids, and the other sends to a single
        /// id, with its parameters in reversed order.
        /// </summary>
        public void TrySendMessage(Message message, IEnumerable<string> playerIds);
        public void TrySendMessage(string playerId, Message message);
        public IOnlinePlayer GetOnlinePlayerFromId(string playerId);
        /// <summary>
        /// dstId is optional and is null when omitted, in this method and the next one.
        /// </summary>
        public void RoomsListUpdated(string dstId = null);
        public void RoomPlayerInfosUpdated(string dstId = null);
        public void LocalMessageReceived(Message message);
        public void UpdateLastActivityTime(string playerId);
        public void DestroyBot(string botId);
        public void Init(CancellationTokenSource scheduleTasksCancellationTokenSource);
        public int? GetPlayerElo(string playerId);
        public void TriggerServerUpdate();
        public int ComputeServerUpdateLeftTime();
        public void RemoveNotificationTokens(string playerId, IEnumerable<string> tokensToRemove);
    }
}
