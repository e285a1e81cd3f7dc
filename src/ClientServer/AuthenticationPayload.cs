/*
 * Carries the connection handshake data sent to the online server and the version-mismatch reply.
 * ConnectAsLicenciePayload holds the client version, device id, push token, force flag and
 * optional capability flags. ConnectAsNotLicenciePayload adds a first and last name on top of
 * those fields, and WrongVersionPayload pairs a client and a server version. Each class can be
 * built from values or from a raw JSON string, and PayloadHelper picks the JSON constructor by
 * message type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ClientServer
{
    [Serializable]
    public class ConnectAsLicenciePayload : Payload
    {
        /// <summary>
        /// These are the JSON key names read by the string constructor; they match the JsonProperty
        /// names below, so a serialized payload parses back into the same fields.
        /// </summary>
        private const string VERSION_KEY = "version";
        private const string DEVICE_ID_KEY = "device_id";
        private const string TOKEN_KEY = "token";
        private const string FORCE_CONNECTION_KEY = "force_connection";
        private const string PENDING_NOTIFICATION_MATCH_ID_KEY = "pending_notification_match_id";
        private const string SUPPORTS_DG_LIST_UPDATE_KEY = "supports_dg_list_update";

        /// <summary>
        /// Builds an outgoing payload from values; SupportsTchatUpdates is not a parameter and
        /// stays false on this path.
        /// </summary>
        public ConnectAsLicenciePayload(string version, string deviceId, string firebaseToken, bool forceConnection,
            int? pendingNotificationMatchId = null, bool supportsDgListUpdate = false)
        {
            this.Version = version;
            this.DeviceId = deviceId;
            this.FirebaseToken = firebaseToken;
            this.ForceConnection = forceConnection;
            this.PendingNotificationMatchId = pendingNotificationMatchId;
            this.SupportsDgListUpdate = supportsDgListUpdate;
        }

        [JsonConstructor]
        public ConnectAsLicenciePayload(string payloadJson)
        {
            // Version, device id and token become null when their keys are absent, but
            // force_connection must be present because the explicit bool cast has no fallback.
            JObject jObject = JObject.Parse(payloadJson);
            this.Version = (string)jObject[VERSION_KEY];
            this.DeviceId = (string)jObject[DEVICE_ID_KEY];
            this.FirebaseToken = (string)jObject[TOKEN_KEY];
            this.ForceConnection = (bool)jObject[FORCE_CONNECTION_KEY];
            // The next three keys are optional: a missing match id gives null and a missing
            // capability flag gives false, so JSON without them still parses.
            this.PendingNotificationMatchId = jObject[PENDING_NOTIFICATION_MATCH_ID_KEY]?.ToObject<int?>();
            this.SupportsDgListUpdate = jObject[SUPPORTS_DG_LIST_UPDATE_KEY]?.Value<bool>() ?? false;
            this.SupportsTchatUpdates = jObject["supports_tchat_updates"]?.Value<bool>() ?? false;
        }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("token")]
        public string FirebaseToken { get; set; }

        [JsonProperty("force_connection")]
        public bool ForceConnection { get; set; }

        [JsonProperty("pending_notification_match_id")]
        public int? PendingNotificationMatchId { get; set; }

        [JsonProperty("supports_dg_list_update")]
        public bool SupportsDgListUpdate { get; set; }

        [JsonProperty("supports_tchat_updates")]
        public bool SupportsTchatUpdates { get; set; }
    }

    [Serializable]
    public class ConnectAsNotLicenciePayload : ConnectAsLicenciePayload
    {
        private const string FIRST_NAME_KEY = "first_name";
        private const string LAST_NAME_KEY = "last_name";

        /// <summary>
        /// Forwards the shared fields to the base constructor and adds the player's name.
        /// </summary>
        public ConnectAsNotLicenciePayload(string version, string deviceId, string firebaseToken, bool forceConnection,
            string firstName, string lastName, int? pendingNotificationMatchId = null, bool supportsDgListUpdate = false)
            : base(version, deviceId, firebaseToken, forceConnection, pendingNotificationMatchId, supportsDgListUpdate)
        {
            this.FirstName = firstName;
            this.LastName = lastName;
        }

        [JsonConstructor]
        public ConnectAsNotLicenciePayload(string payloadJson) : base(payloadJson)
        {
            // The base constructor has already parsed the shared keys from the same string; this
            // second parse reads only the name keys, which are null when absent.
            JObject jObject = JObject.Parse(payloadJson);
            this.FirstName = (string)jObject[FIRST_NAME_KEY];
            this.LastName = (string)jObject[LAST_NAME_KEY];
        }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }
    }

    [Serializable]
    public class WrongVersionPayload : Payload
    {
        private const string CLIENT_VERSION_KEY = "client_version";
        private const string SERVER_VERSION_KEY = "server_version";

        /// <summary>
        /// Holds the client's and the server's version strings side by side.
        /// </summary>
        public WrongVersionPayload(string clientVersion, string serverVersion)
        {
            this.ClientVersion = clientVersion;
            this.ServerVersion = serverVersion;
        }

        [JsonConstructor]
        public WrongVersionPayload(string payloadJson)
        {
            // Both keys are optional on read; a missing one leaves its property null.
            JObject jObject = JObject.Parse(payloadJson);
            this.ClientVersion = (string)jObject[CLIENT_VERSION_KEY];
            this.ServerVersion = (string)jObject[SERVER_VERSION_KEY];
        }

        [JsonProperty("client_version")]
        public string ClientVersion { get; set; }

        [JsonProperty("server_version")]
        public string ServerVersion { get; set; }
    }
}
