/*
 * Carries one millisecond time value, stored as a long, in a payload with no room id, built from a
 * value or parsed back from JSON.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class LatencyPayload : Payload
    {
        private const string TIME_MS_KEY = "time_ms";
        
        [JsonProperty(TIME_MS_KEY)]
        public long TimeMs { get; set; }

        public LatencyPayload(long timeMs)
        {
            TimeMs = timeMs;
        }
        
        [JsonConstructor]
        public LatencyPayload(string payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // Read as a long, so values beyond the int range survive the round trip.
            TimeMs = (long)jsonObject[TIME_MS_KEY];
        }
    }
}
