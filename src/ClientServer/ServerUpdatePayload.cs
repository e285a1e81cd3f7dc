/*
 * Carries a single delay in milliseconds under the key "delay".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class ServerUpdatePayload : Payload
    {
        private const string DELAY_TIME_MS_KEY = "delay";

        public ServerUpdatePayload(int delayTimeMs)
        {
            DelayTimeMs = delayTimeMs;
        }

        [JsonConstructor]
        public ServerUpdatePayload(string payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Throws if "delay" is missing or not an integer.
            DelayTimeMs = (int)jo[DELAY_TIME_MS_KEY];
        }

        [JsonProperty(DELAY_TIME_MS_KEY)]
        public int DelayTimeMs { get; set; }
    }
}
