/*
 * Carries a found time in milliseconds with the room id; WordFoundPayload extends it with a round
 * number and a word.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class TimePayload : GameRoomIdPayload
    {
        private const string FOUND_TIME_MS_KEY = "found_time_ms";
        
        [JsonProperty(FOUND_TIME_MS_KEY)]
        public int FoundTimeMs { get; set; }

        public TimePayload(string gameRoomId, int foundTimeMs) : base(gameRoomId, false)
        {
            FoundTimeMs = foundTimeMs;
        }
        
        [JsonConstructor]
        public TimePayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // Stored as int milliseconds, so the range tops out at about 24.8 days; a missing key
            // throws.
            FoundTimeMs       = (int)jsonObject[FOUND_TIME_MS_KEY];
        }
    }
}
