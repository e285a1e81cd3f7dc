/*
 * Adds an OnlineWord under "word" to the round payload. Subclasses chain through its JSON
 * constructor, so the same text is parsed once per level.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class WordPayload : RoundNumPayload
    {
        private const string WORD_KEY = "word";

        public WordPayload(string gameRoomId, int roundNum, OnlineWord word) : base(gameRoomId, roundNum)
        {
            Word = word;
        }

        [JsonConstructor]
        public WordPayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Fails if "word" is absent, since ToObject is then called on null.
            Word = jo[WORD_KEY].ToObject<OnlineWord>();
        }

        [JsonProperty(WORD_KEY)]
        public OnlineWord Word { get; set; }
    }
}
