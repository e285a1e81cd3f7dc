/*
 * Extends a chat message with a timestamp under "timestamp". Unlike the base's ServerTimestamp,
 * this value is serialized and set by both constructors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ClientServer
{
    [System.Serializable]
    public class TchatTimestampMessagePayload : TchatMessagePayload
    {
        private const string TIMESTAMP_KEY = "timestamp";

        public TchatTimestampMessagePayload(string gameRoomId, OnlinePlayer player, string text, DateTime timestamp) : base(gameRoomId, player, text)
        {
            Timestamp = timestamp;
        }

        [JsonConstructor]
        public TchatTimestampMessagePayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Throws when "timestamp" is absent, since ToObject is then called on null.
            Timestamp = jo[TIMESTAMP_KEY].ToObject<DateTime>();
        }

        [JsonProperty(TIMESTAMP_KEY)]
        public DateTime Timestamp { get; set; }
    }
}
