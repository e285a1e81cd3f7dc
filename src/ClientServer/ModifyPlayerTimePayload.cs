/*
 * Carries a room id, a player id and a whole number of seconds for that player's time, built from
 * values or parsed from JSON.
 */
namespace ClientServer
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class ModifyPlayerTimePayload : GameRoomIdPayload
    {
        private const string PLAYER_ID_KEY = "player_id";
        private const string SECONDS_KEY   = "seconds";
        
        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; set; }
        
        [JsonProperty(SECONDS_KEY)]
        public int Seconds{ get; set; }
        
        /// <summary>
        /// Seconds is an int, so sub-second amounts cannot be carried.
        /// </summary>
        public ModifyPlayerTimePayload(string gameRoomId, string playerId, int seconds)
            : base(gameRoomId, false)
        {
            PlayerId = playerId;
            Seconds     = seconds;
        }
        
        [JsonConstructor]
        public ModifyPlayerTimePayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            PlayerId = (string)jsonObject[PLAYER_ID_KEY];
            // seconds is required and throws when absent; a missing player_id reads back as null.
            Seconds     = (int)jsonObject[SECONDS_KEY];
        }
    }
}
