/*
 * Carries a team id string alongside the room id, built from values or parsed from JSON.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class TeamPayload : GameRoomIdPayload
    {
        private const string TEAM_ID_KEY = "team_id";
        
        [JsonProperty(TEAM_ID_KEY)]
        public string TeamId { get; set; }
        
        public TeamPayload(string gameRoomId, string teamId) : base(gameRoomId, false)
        {
            TeamId = teamId;
        }
        
        [JsonConstructor]
        public TeamPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // An absent team_id reads back as null instead of throwing.
            TeamId    = (string)jsonObject[TEAM_ID_KEY];
        }
    }
}
