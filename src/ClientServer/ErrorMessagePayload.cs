/*
 * Wraps an error message. Build passes the text through Logger.CleanPath before storing it, while
 * text parsed from JSON is kept exactly as received.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace ClientServer
{
    [System.Serializable]
    public class ErrorMessagePayload : Payload
    {
        private const string ERROR_KEY = "error";

        /// <summary>
        /// The second parameter gives this overload a signature different from the single-string
        /// JSON constructor, which it would otherwise duplicate.
        /// </summary>
        protected ErrorMessagePayload(string errorMessage, bool ignored)
        {
            ErrorMessage = Logger.CleanPath(errorMessage);
        }

        [JsonConstructor]
        public ErrorMessagePayload(string payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            ErrorMessage = (string)jo[ERROR_KEY];
        }

        [JsonProperty(ERROR_KEY)]
        public string ErrorMessage { get; set; }

        public static ErrorMessagePayload Build(string errorMessage)
        {
            return new ErrorMessagePayload(errorMessage, false);
        }
    }
}
