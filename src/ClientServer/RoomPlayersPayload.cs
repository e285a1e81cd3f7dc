/*
 * Carries a room id and the list of that room's players; JoinRoomPayload builds its join snapshot
 * on top of this class.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    [Serializable]
    public class RoomPlayersPayload : GameRoomIdPayload, IRoomPlayersPayload
    {
        private const string PLAYERS_KEY = "players";
        
        [JsonProperty(PLAYERS_KEY)]
        public List<GameRoomPlayer> RoomPlayers { get; set; }
        
        public RoomPlayersPayload(string gameRoomId, List<GameRoomPlayer> roomPlayers) : base(gameRoomId, false)
        {
            RoomPlayers = roomPlayers;
        }

        [JsonConstructor]
        public RoomPlayersPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // Players are read from the players key: an absent key makes the call on the null
            // token throw, while an empty array gives an empty list.
            RoomPlayers    = jsonObject[PLAYERS_KEY].ToObject<List<GameRoomPlayer>>();
        }
    }
}
