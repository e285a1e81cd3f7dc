/*
 * Describes one DG tchat update: the match id, the sender's id and its timestamp, filled in by
 * JsonConvert.
 */
using System;
using Newtonsoft.Json;

namespace ClientServer
{
    public class DgTchatUpdatePayload : Payload
    {
        [JsonProperty("match_id")]
        public int MatchId { get; set; }

        [JsonProperty("sender_id")]
        public string SenderId { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        public DgTchatUpdatePayload() {}
    }
}
