/*
 * Carries a single integer match id with no room id, built from a value or read back from JSON.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class MatchIdPayload : Payload
    {
        private const string MATCH_ID_KEY = "match_id";
        
        [JsonProperty(MATCH_ID_KEY)]
        public int MatchId { get; set; }

        public MatchIdPayload(int matchId)
        {
            MatchId = matchId;
        }

        [JsonConstructor]
        public MatchIdPayload(string payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // A missing or non-integer match_id makes this cast throw.
            MatchId = (int)jsonObject[MATCH_ID_KEY];
        }
    }
}
