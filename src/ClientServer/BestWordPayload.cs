/*
 * Extends the word payload with a player id under "player_id". The JSON constructor passes the
 * same text to the base first, then reads this key from it, which is also how the timed subclass
 * builds on it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class BestWordPayload : WordPayload
    {
        private const string PLAYER_ID_KEY = "player_id";

        public BestWordPayload(string gameRoomId, int roundNum, OnlineWord word, string playerId) : base(gameRoomId, roundNum, word)
        {
            PlayerId = playerId;
        }

        [JsonConstructor]
        public BestWordPayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // A missing key leaves PlayerId null rather than throwing.
            PlayerId = (string)jo[PLAYER_ID_KEY];
        }

        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; set; }
    }
}
