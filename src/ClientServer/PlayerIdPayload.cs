namespace ClientServer
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Base message carrying only a player id.
    /// </summary>
    [Serializable]
    public class PlayerIdPayload : Payload
    {
        private const string PLAYER_ID_KEY = "player_id";
        
        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; set; }
        
        // The hack bellow is needed because the class can be used a child class, 
        //   but json properties must be set for child classes.
        // Therefore, a protected constructor is defined to use in children classes constructors.
        protected PlayerIdPayload(string playerId, bool ignored)
        {
            PlayerId = playerId;
        }
        
        [JsonConstructor]
        public PlayerIdPayload(string payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            PlayerId    = (string)jsonObject[PLAYER_ID_KEY];
        }

        /// <summary>
        /// Public factory, because the value constructor is protected.
        /// </summary>
        public static PlayerIdPayload Build(string playerId)
        {
            return new PlayerIdPayload(playerId, false);
        }
    }
}
