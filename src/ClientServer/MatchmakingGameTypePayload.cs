/*
 * Carries only a matchmaking game type under "mm_game_type". It is also the base whose JSON
 * constructor FindMatchmakingGamePayload chains to.
 */
using System;
using Newtonsoft.Json;
using Game;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class MatchmakingGameTypePayload : Payload
    {
        public const string MATCHMAKING_GAME_TYPE_KEY = "mm_game_type";

        public MatchmakingGameTypePayload(MatchmakingGameType gameType) => GameType = gameType;

        [JsonConstructor]
        public MatchmakingGameTypePayload(string payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // The key is required; ToObject on a missing token throws.
            GameType = jsonObject[MATCHMAKING_GAME_TYPE_KEY].ToObject<MatchmakingGameType>();
        }

        [JsonProperty(MATCHMAKING_GAME_TYPE_KEY)]
        public MatchmakingGameType GameType { get; set; }
    }
}
