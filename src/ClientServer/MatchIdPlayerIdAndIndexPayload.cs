/*
 * Extends the match-and-player payload with a player index. Rebuilding from JSON runs three
 * constructors, each parsing the same text for its own keys.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class MatchIdPlayerIdAndIndexPayload : MatchIdAndPlayerIdPayload
    {
        public const string PLAYER_INDEX_KEY = "player_index";

        public MatchIdPlayerIdAndIndexPayload(int matchId, string playerId, int playerIndex)
            : base(matchId, playerId)
        {
            PlayerIndex = playerIndex;
        }

        [JsonConstructor]
        public MatchIdPlayerIdAndIndexPayload(string payloadJson) : base(payloadJson)
        {
            JObject json = JObject.Parse(payloadJson);
            // The int cast throws if "player_index" is missing or null, so the index is mandatory
            // in the JSON.
            PlayerIndex = (int)json[PLAYER_INDEX_KEY];
        }

        [JsonProperty(PLAYER_INDEX_KEY)]
        public int PlayerIndex { get; set; }
    }
}
