/*
 * Carries a Dg update for a matchmade game: the classic update fields plus the opponent's id and
 * name. One constructor takes the values directly. The other rebuilds the object from JSON: the
 * base constructor reads the shared fields from the text first, then this class parses the same
 * text again to read the two opponent keys.
 */
using Newtonsoft.Json;
using Game;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class ClassicMatchmakingDgUpdatePayload : ClassicDgUpdatePayload
    {
        public const string OPPONENT_ID_KEY = "opp_id";

        public ClassicMatchmakingDgUpdatePayload(int matchId, int playerTurnIndex, List<int> scores, MatchState state,
            string opponentId, string opponentName)
            : base(matchId, playerTurnIndex, scores, state, null)
        {
            OpponentId = opponentId;
            OpponentName = opponentName;
        }

        public const string OPPONENT_NAME_KEY = "opp_name";

        [JsonConstructor]
        public ClassicMatchmakingDgUpdatePayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // Both keys must be present: a missing key makes the indexer return null, and ToObject
            // then throws. A JSON null value gives a null string.
            OpponentId = jsonObject[OPPONENT_ID_KEY].ToObject<string>();
            OpponentName = jsonObject[OPPONENT_NAME_KEY].ToObject<string>();
        }

        [JsonProperty(OPPONENT_ID_KEY)]
        public string OpponentId { get; set; }

        [JsonProperty(OPPONENT_NAME_KEY)]
        public string OpponentName { get; set; }
    }
}
