/*
 * Attaches an error text under "error" to a payload about one online player, generic over the
 * player type Op passed on to OnlinePlayerPayload. The JSON constructor lets the base read its
 * part of the text before this class reads its own key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class PlayerErrorMessagePayload<Op> : OnlinePlayerPayload<Op>
        where Op : OnlinePlayer
    {
        private const string ERROR_KEY = "error";

        public PlayerErrorMessagePayload(Op player, string errorMessage) : base(player)
        {
            ErrorMessage = errorMessage;
        }

        [JsonConstructor]
        public PlayerErrorMessagePayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // A missing key leaves ErrorMessage null.
            ErrorMessage = (string)jo[ERROR_KEY];
        }

        [JsonProperty(ERROR_KEY)]
        public string ErrorMessage { get; set; }
    }
}
