/*
 * Carries a list of players of type Op with no room id; PlayerConnectedPayload builds on it.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    [Serializable]
    public class OnlinePlayersPayload<Op> : Payload where Op : OnlinePlayer
    {
        private const string PLAYERS_KEY = "players";
        
        [JsonProperty(PLAYERS_KEY)]
        public List<Op> Players { get; set; }
        
        public OnlinePlayersPayload(List<Op> players)
        {
            Players = players;
        }
        
        [JsonConstructor]
        public OnlinePlayersPayload(string payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // The whole list is deserialized at once: an empty JSON array gives an empty list,
            // while a missing key makes the call on the null token throw.
            Players    = jsonObject[PLAYERS_KEY].ToObject<List<Op>>();
        }
    }
}
