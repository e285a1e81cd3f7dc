/*
 * Extends a found word with the ids of the best players, on top of the room id, found time, round
 * number and word carried by its bases.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class WordFoundInfoPayload : WordFoundPayload
    {
        private const string BEST_PLAYERS_ID_KEY = "best_players_id";
        
        [JsonProperty(BEST_PLAYERS_ID_KEY)]
        public List<string> BestPlayers { get; set; }
        
        /// <summary>
        /// The arguments are forwarded in a different order: roundNum, word and foundTimeMs go to
        /// WordFoundPayload, which passes the room id and time further up.
        /// </summary>
        public WordFoundInfoPayload(string gameRoomId, int roundNum, List<string> bestPlayers, OnlineWord word,
                                    int foundTimeMs)
            : base(gameRoomId, roundNum, word, foundTimeMs)
        {
            BestPlayers = bestPlayers;
        }

        [JsonConstructor]
        public WordFoundInfoPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // A missing best_players_id key leaves a null token, and ToObject throws.
            BestPlayers = jsonObject[BEST_PLAYERS_ID_KEY].ToObject<List<string>>();
        }
    }
}
