/*
 * Sent with the list of players from OnlinePlayersPayload plus the server's match state: whether
 * matches and ranked matches are enabled, whether the ffsc server is in maintenance, and an
 * optional info message. The flags use the same key strings as MaintenanceStateChangePayload. Both
 * constructors hand the players to the base first, so the players key is read there from the same
 * JSON.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    [Serializable]
    public class PlayerConnectedPayload<Op> : OnlinePlayersPayload<Op> where Op : OnlinePlayer
    {
        private const string IS_MATCH_ENABLED_KEY             = "is_match_enabled";
        private const string IS_RANKED_MATCH_ENABLED_KEY      = "is_ranked_match_enabled";
        private const string IS_FFSC_SERVER_IN_MAINTENANCE_KEY = "is_ffsc_server_in_maintenance";
        private const string INFO_MESSAGE_KEY = "info_message";
        
        
        [JsonProperty(IS_MATCH_ENABLED_KEY)]
        public bool IsMatchEnabled { get; set; }
        
        [JsonProperty(IS_RANKED_MATCH_ENABLED_KEY)]
        public bool IsRankedMatchEnabled { get; set; }
        
        [JsonProperty(IS_FFSC_SERVER_IN_MAINTENANCE_KEY)]
        public bool IsFfscServerInMaintenance { get; set; }

        [JsonProperty(INFO_MESSAGE_KEY)]
        public string InfoMessage { get; set; }
        
        public PlayerConnectedPayload(List<Op> players, bool isMatchEnabled, bool isRankedMatchEnabled,
                                      bool isFfscServerInMaintenance, string infoMessage) : base(players)
        {
            Players = players;
            IsMatchEnabled                   = isMatchEnabled;
            IsRankedMatchEnabled             = isRankedMatchEnabled;
            IsFfscServerInMaintenance = isFfscServerInMaintenance;
            InfoMessage = infoMessage;
        }
        
        [JsonConstructor]
        public PlayerConnectedPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject              = JObject.Parse(payloadJson);
            IsMatchEnabled              = (bool)jsonObject[IS_MATCH_ENABLED_KEY];
            // The two match flags are required; a missing key makes the bool cast throw.
            IsRankedMatchEnabled        = (bool)jsonObject[IS_RANKED_MATCH_ENABLED_KEY];
            
            // Optional: the maintenance flag stays false when the key is absent.
            if (jsonObject.TryGetValue(IS_FFSC_SERVER_IN_MAINTENANCE_KEY, out var forceDisconnectedPlayerIdsJson))
            {
                IsFfscServerInMaintenance = (bool)forceDisconnectedPlayerIdsJson;
            }

            // Also optional: the message stays null when absent, and a JSON null also gives null.
            if (jsonObject.TryGetValue(INFO_MESSAGE_KEY, out var infoMessageJson))
            {
                InfoMessage = (string)infoMessageJson;
            }
        }
    }
}
