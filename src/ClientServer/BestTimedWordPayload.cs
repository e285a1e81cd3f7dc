/*
 * Adds a time in milliseconds, stored under "time_ms", to a best-word payload. The JSON
 * constructor first lets each base level read its own keys from the same text, then reads the
 * time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class BestTimedWordPayload : BestWordPayload
    {
        private const string TIME_MS_KEY = "time_ms";

        public BestTimedWordPayload(string gameRoomId, int roundNum, OnlineWord word, int timeMs, string playerId) : base(gameRoomId, roundNum, word, playerId)
        {
            TimeMs = timeMs;
        }

        [JsonConstructor]
        public BestTimedWordPayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Throws if "time_ms" is absent or not an integer.
            TimeMs = (int)jo[TIME_MS_KEY];
        }

        [JsonProperty(TIME_MS_KEY)]
        public int TimeMs { get; set; }
    }
}
