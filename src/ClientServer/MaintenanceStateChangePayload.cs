/*
 * Tells clients the server's match availability: whether matches and ranked matches are enabled,
 * whether the ffsc server is in maintenance, and optionally an adjourned room id.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class MaintenanceStateChangePayload : Payload
    {
        private const string IS_MATCH_ENABLED_KEY             = "is_match_enabled";
        private const string IS_RANKED_MATCH_ENABLED_KEY      = "is_ranked_match_enabled";
        private const string IS_FFSC_SERVER_IN_MAINTENANCE_KEY = "is_ffsc_server_in_maintenance";
        
        
        [JsonProperty(IS_MATCH_ENABLED_KEY)]
        public bool IsMatchEnabled { get; set; }
        
        [JsonProperty(IS_RANKED_MATCH_ENABLED_KEY)]
        public bool IsRankedMatchEnabled { get; set; }
        
        [JsonProperty(IS_FFSC_SERVER_IN_MAINTENANCE_KEY)]
        public bool IsFfscServerInMaintenance { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore the key is left out of the JSON whenever the id is null;
        /// the value constructor never sets it, so it must be assigned afterwards to be sent.
        /// </summary>
        [JsonProperty("adjourned_room_id", NullValueHandling = NullValueHandling.Ignore)]
        public string AdjournedRoomId { get; set; }
        
        public MaintenanceStateChangePayload(bool isMatchEnabled, bool isRankedMatchEnabled, bool isFfscServerInMaintenance)
        {
            IsMatchEnabled                   = isMatchEnabled;
            IsRankedMatchEnabled             = isRankedMatchEnabled;
            IsFfscServerInMaintenance        = isFfscServerInMaintenance;
        }
        
        [JsonConstructor]
        public MaintenanceStateChangePayload(string payloadJson)
        {
            var jsonObject              = JObject.Parse(payloadJson);
            IsMatchEnabled              = (bool)jsonObject[IS_MATCH_ENABLED_KEY];
            // The two match flags are required; a missing key makes the bool cast throw.
            IsRankedMatchEnabled        = (bool)jsonObject[IS_RANKED_MATCH_ENABLED_KEY];
            
            // The maintenance flag is optional and keeps its default false when the key is absent.
            if (jsonObject.TryGetValue(IS_FFSC_SERVER_IN_MAINTENANCE_KEY, out var forceDisconnectedPlayerIdsJson))
            {
                IsFfscServerInMaintenance = (bool)forceDisconnectedPlayerIdsJson;
            }

            // A missing adjourned_room_id, which is the case when it was null at serialization,
            // reads back as null.
            AdjournedRoomId = (string)jsonObject["adjourned_room_id"];
        }
    }
}
