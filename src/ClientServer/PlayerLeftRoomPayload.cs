/*
 * Reports that a player left a room, adding the player and the id of the new room master to the
 * room id.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class PlayerLeftRoomPayload : GameRoomIdPayload
    {
        private const string PLAYER_KEY           = "player";
        private const string NEW_ROOM_MASTER_ID_KEY = "new_room_master_id";
        
        [JsonProperty(PLAYER_KEY)]
        public OnlinePlayer Player { get; set; }
        
        [JsonProperty(NEW_ROOM_MASTER_ID_KEY)]
        public string NewRoomMasterId { get; set; }
        
        public PlayerLeftRoomPayload(string gameRoomId, OnlinePlayer player, string newRoomMasterId) : base(gameRoomId, false)
        {
            Player           = player;
            NewRoomMasterId = newRoomMasterId;
        }
        
        [JsonConstructor]
        public PlayerLeftRoomPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            Player    = jsonObject[PLAYER_KEY].ToObject<OnlinePlayer>();
            // A missing new_room_master_id reads back as null; a missing player key makes the
            // ToObject call above throw.
            NewRoomMasterId = (string)jsonObject[NEW_ROOM_MASTER_ID_KEY];
        }
    }
}
