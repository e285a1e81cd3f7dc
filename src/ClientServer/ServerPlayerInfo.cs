/*
 * Holds server-side state for one connected player. The player and socket are fixed at
 * construction; the rest is mutable: flags for chat and list update support and subscriptions, an
 * activity time, and a thread-safe map from match id to bool.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace ClientServer
{
    public class ServerPlayerInfo<Op> where Op : OnlinePlayer
    {
        internal int DgListRequestVersion;

        public ServerPlayerInfo(Op player, Socket socket)
        {
            Player = player;
            Socket = socket;
            IsSubscribedToRoomsListUpdate = false;
        }

        public Op Player { get; }
        public Socket Socket { get; }
        public bool SupportsTchatUpdates { get; set; }
        public bool SupportsDgListUpdate { get; set; }
        public bool TchatReadListReady { get; set; }
        /// <summary>
        /// Taken from the local clock once, when the instance is created.
        /// </summary>
        public DateTime TchatReadActivation { get; } = DateTime.Now;
        public ConcurrentDictionary<int, bool> TchatReadMatches { get; } = new ConcurrentDictionary<int, bool>();
        public long LastActivityTime { get; set; }
        public bool IsSubscribedToRoomsListUpdate { get; set; }
        public bool IsSubscribedToRoomPlayerInfosListUpdate { get; set; }
    }
}
