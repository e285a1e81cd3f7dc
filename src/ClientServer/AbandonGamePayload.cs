/*
 * Carries a request to abandon a game. RoundNumPayload supplies the room id and round number, this
 * abstract class adds a time in milliseconds, and the concrete TryAbandonGamePayload adds the
 * requesting player id. Each type is built either from values or from a JSON string. In the JSON
 * case every constructor level parses the same string and reads only its own keys.
 */
namespace ClientServer {
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    [Serializable]
    public abstract class AbandonGamePayload : RoundNumPayload
    {
        private const string TIME_MS_KEY = "time_ms";
        
        [JsonProperty(TIME_MS_KEY)]
        public int TimeMs { get; set; }

        public AbandonGamePayload(string gameRoomId, int roundNum, int timeMs) : base(gameRoomId, roundNum)
        {
            TimeMs = timeMs;
        }
        
        [JsonConstructor]
        public AbandonGamePayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // A missing time_ms key makes this cast throw, so the key is required.
            TimeMs = (int)jsonObject[TIME_MS_KEY];
        }
    }
    
    [Serializable]
    public class TryAbandonGamePayload : AbandonGamePayload
    {
        private const string PLAYER_ID_KEY = "player_id";
        
        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; set; }
        
        public TryAbandonGamePayload(string gameRoomId, int roundNum, string playerId, int timeMs) : base(gameRoomId, roundNum, timeMs)
        {
            PlayerId = playerId;
        }
        
        [JsonConstructor]
        public TryAbandonGamePayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // An absent player_id reads back as null instead of throwing.
            PlayerId = (string)jsonObject[PLAYER_ID_KEY];
        }
    }
}
