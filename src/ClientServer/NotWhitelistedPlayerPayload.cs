/*
 * Pairs a player id, kept by PlayerIdPayload, with an error text stored under "error". The JSON
 * constructor lets the base read its part of the same text first.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class NotWhitelistedPlayerPayload : PlayerIdPayload
    {
        private const string ERROR_KEY = "error";

        /// <summary>
        /// Calls the base's two-argument constructor rather than its single-string JSON one.
        /// </summary>
        public NotWhitelistedPlayerPayload(string playerId, string errorMessage) : base(playerId, false)
        {
            ErrorMessage = errorMessage;
        }

        [JsonConstructor]
        public NotWhitelistedPlayerPayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            ErrorMessage = (string)jo[ERROR_KEY];
        }

        [JsonProperty(ERROR_KEY)]
        public string ErrorMessage { get; set; }
    }
}
