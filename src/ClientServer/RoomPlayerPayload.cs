/*
 * Carries one room player together with the room id, built from values or rebuilt from JSON.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class RoomPlayerPayload : GameRoomIdPayload
    {
        private const string PLAYER_KEY = "player";
        
        [JsonProperty(PLAYER_KEY)]
        public GameRoomPlayer Player { get; set; }
        
        public RoomPlayerPayload(string gameRoomId, GameRoomPlayer roomPlayer) : base(gameRoomId, false)
        {
            Player = roomPlayer;
        }

        [JsonConstructor]
        public RoomPlayerPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // A missing player key leaves a null token, and this ToObject call throws.
            Player = jsonObject[PLAYER_KEY].ToObject<GameRoomPlayer>();
        }
    }
}
