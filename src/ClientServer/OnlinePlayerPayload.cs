/*
 * Carries one player object of type Op with no room id, serialized whole under the player key.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class OnlinePlayerPayload<Op> : Payload where Op : OnlinePlayer
    {
        private const string PLAYER_KEY = "player";
        
        [JsonProperty(PLAYER_KEY)]
        public Op Player { get; set; }
        
        public OnlinePlayerPayload(Op player)
        {
            Player = player;
        }
        
        [JsonConstructor]
        public OnlinePlayerPayload(string payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // ToObject builds an Op from the nested object; a missing player key leaves a null
            // token and this line throws.
            Player    = jsonObject[PLAYER_KEY].ToObject<Op>();
        }
    }
}
