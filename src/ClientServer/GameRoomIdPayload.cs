namespace ClientServer
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Base of all room messages, holding the room id.
    /// </summary>
    [Serializable]
    public class GameRoomIdPayload : Payload
    {
        private const string GAME_ROOM_ID_KEY = "game_room_id";
        
        [JsonProperty(GAME_ROOM_ID_KEY)]
        public string GameRoomId { get; set; }
        
        // The hack bellow is needed because the class can be used a child class, 
        //   but json properties must be set for child classes.
        // Therefore, a protected constructor is defined to use in children classes constructors.
        protected GameRoomIdPayload(string gameRoomId, bool ignored)
        {
            GameRoomId = gameRoomId;
        }
        
        [JsonConstructor]
        public GameRoomIdPayload(string payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            GameRoomId    = (string)jsonObject[GAME_ROOM_ID_KEY];
        }

        /// <summary>
        /// Public factory, because the value constructor is protected.
        /// </summary>
        public static GameRoomIdPayload Build(string gameRoomId)
        {
            return new GameRoomIdPayload(gameRoomId, false);
        }
    }
}
