/*
 * Adds a player id to a match id. The JSON constructor lets MatchIdPayload read the id, then reads
 * "player_id" from its own parse.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class MatchIdAndPlayerIdPayload : MatchIdPayload
    {
        public const string PLAYER_ID_KEY = "player_id";

        public MatchIdAndPlayerIdPayload(int matchId, string playerId)
            : base(matchId)
        {
            PlayerId = playerId;
        }

        [JsonConstructor]
        public MatchIdAndPlayerIdPayload(string payloadJson) : base(payloadJson)
        {
            JObject json = JObject.Parse(payloadJson);
            // The string cast gives null rather than throwing when "player_id" is missing.
            PlayerId = (string)json[PLAYER_ID_KEY];
        }

        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; set; }
    }
}
