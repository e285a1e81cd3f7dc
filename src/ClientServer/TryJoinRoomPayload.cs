/*
 * Carries a room id and a boolean flag, serialized as is_spectator, for joining that room.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class TryJoinRoomPayload : GameRoomIdPayload
    {
        private const string IS_SPECTATOR_KEY = "is_spectator";

        [JsonProperty(IS_SPECTATOR_KEY)]
        public bool AsSpectator { get; set; }
        
        public TryJoinRoomPayload(string gameRoomId, bool asSpectator) : base(gameRoomId, false)
        {
            AsSpectator = asSpectator;
        }

        [JsonConstructor]
        public TryJoinRoomPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // A missing is_spectator key makes the bool cast throw.
            AsSpectator    = (bool)jsonObject[IS_SPECTATOR_KEY];
        }
    }
}
