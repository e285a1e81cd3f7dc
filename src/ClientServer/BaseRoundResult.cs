/*
 * Abstract base for round results that pairs a word with a time, both set through the constructor
 * of a derived type.
 */
using Newtonsoft.Json;

namespace ClientServer {
    [System.Serializable]
    public abstract class BaseRoundResult {
        protected BaseRoundResult(OnlineWord word, int timeMs) {
            Word = word;
            TimeMs = timeMs;
        }

        [JsonProperty("word")] public OnlineWord Word { get; set; }

        /// <summary>
        /// Json.NET writes this under the key "time" rather than the property name, so JSON
        /// consumers must read that key.
        /// </summary>
        [JsonProperty("time")] public int TimeMs { get; set; }
    }
}
