/*
 * Carries a match's turn index, per-player scores, optional match state and optional forfeiting
 * player id on top of the match id of its base payload. One constructor builds it from values for
 * sending. The JSON constructor reads the same four keys back from text, so the key constants must
 * match the JsonProperty names for a round trip.
 */
using System.Collections.Generic;
using Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class ClassicDgUpdatePayload : MatchIdPayload
    {
        public const string SCORES_KEY = "scores";
        public const string PLAYER_TURN_INDEX_KEY = "turn_index";
        public const string MATCH_STATE_KEY = "state";
        public const string FORFEIT_PLAYER_ID_KEY = "forfeit_player";
      
        public ClassicDgUpdatePayload(int matchId, int playerTurnIndex, List<int> scores, MatchState? state, string forfeitPlayerId = null) : base(matchId)
        {
            PlayerTurnIndex = playerTurnIndex;
            Scores = scores;
            State = state;
            ForfeitPlayerId = forfeitPlayerId;
        }

        [JsonConstructor]
        public ClassicDgUpdatePayload(string payloadJson) : base(payloadJson)
        {
            // A missing turn index or scores key makes these reads throw, while a missing or null
            // state or forfeit id yields null.
            var payload = JObject.Parse(payloadJson);
            PlayerTurnIndex = (int)payload[PLAYER_TURN_INDEX_KEY];
            Scores = payload[SCORES_KEY].ToObject<List<int>>();
            State = payload[MATCH_STATE_KEY].ToObject<MatchState?>();
            ForfeitPlayerId = (string)payload[FORFEIT_PLAYER_ID_KEY];
        }

        [JsonProperty(PLAYER_TURN_INDEX_KEY)]
        public int PlayerTurnIndex { get; set; }

        [JsonProperty(SCORES_KEY)]
        public List<int> Scores { get; set; }

        [JsonProperty(MATCH_STATE_KEY)]
        public MatchState? State { get; set; }
      
        [JsonProperty(FORFEIT_PLAYER_ID_KEY)]
        public string ForfeitPlayerId { get; set; }
    }
}
