/*
 * Describes a player's position relative to a room: the player, the room id and name, whether a
 * game is running, the room's public and capacity flags, and which player ids are disconnected.
 * Every stored value is get-only and set in the constructor, and the derived flags read only those
 * values, so an instance never changes after it is built.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class RoomPlayerInfo : IRoomPlayerInfo
    {
        private const string ROOM_ID_KEY = "room_id";
        private const string ROOM_NAME_KEY = "room_name";
        private const string IS_PLAYING_GAME_KEY = "is_playing_game";
        private const string IS_ROOM_PUBLIC_KEY = "is_room_public";
        private const string IS_ROOM_FULL_OF_PLAYERS_KEY = "is_full_of_players";
        private const string IS_ROOM_FULL_OF_SPECS_KEY = "is_full_of_specs";
        private const string DISCONNECTED_PLAYERS_KEY = "disconnected_players";

        public RoomPlayerInfo(ClassicOnlinePlayer player, string roomId, string roomName, bool isPlayingGame, bool isRoomPublic, bool isRoomFullOfPlayers, bool isRoomFullOfSpecs, IEnumerable<string> disconnectedPlayerIds)
        {
            Player = player;
            RoomId = roomId;
            RoomName = roomName;
            IsPlayingGame = isPlayingGame;
            IsRoomPublic = isRoomPublic;
            IsRoomFullOfPlayers = isRoomFullOfPlayers;
            IsRoomFullOfSpecs = isRoomFullOfSpecs;
            DisconnectedPlayerIds = disconnectedPlayerIds;
        }

        [JsonProperty("player")]
        public ClassicOnlinePlayer Player { get; }

        [JsonProperty(ROOM_ID_KEY)]
        public string RoomId { get; }
        [JsonProperty(ROOM_NAME_KEY)]
        public string RoomName { get; }
        [JsonProperty(IS_PLAYING_GAME_KEY)]
        public bool IsPlayingGame { get; }
        /// <summary>
        /// A null RoomId means the player is in no room.
        /// </summary>
        [JsonIgnore]
        public bool IsInRoom => RoomId != null;
        [JsonProperty(IS_ROOM_PUBLIC_KEY)]
        public bool IsRoomPublic { get; }
        [JsonProperty(IS_ROOM_FULL_OF_PLAYERS_KEY)]
        public bool IsRoomFullOfPlayers { get; }
        [JsonProperty(IS_ROOM_FULL_OF_SPECS_KEY)]
        public bool IsRoomFullOfSpecs { get; }
        /// <summary>
        /// Requires both the player and the spectator slots to be full; a room with a free
        /// spectator place is not full.
        /// </summary>
        [JsonIgnore]
        public bool IsRoomFull => IsRoomFullOfPlayers && IsRoomFullOfSpecs;
        [JsonIgnore]
        public bool IsJoinableOrInvitable => RoomName != null;

        [JsonProperty(DISCONNECTED_PLAYERS_KEY)]
        public IEnumerable<string> DisconnectedPlayerIds { get; }

        /// <summary>
        /// Checks membership with a linear scan. For example, with ["a", "b"], "b" can reconnect
        /// and "c" cannot, and a null list always gives false.
        /// </summary>
        public bool CanReconnect(string playerId)
        {
            return DisconnectedPlayerIds != null && DisconnectedPlayerIds.Contains(playerId);
        }
    }
}
