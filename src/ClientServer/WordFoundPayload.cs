/*
 * Reports a found word. TimePayload supplies the room id and found time, and this class adds the
 * round number and the word object.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class WordFoundPayload : TimePayload
    {
        /// <summary>
        /// Same key string as RoundNumPayload, but this class derives from TimePayload, so the
        /// round number is declared again here.
        /// </summary>
        private const string ROUND_NUM_KEY        = "round_num";
        private const string WORD_KEY             = "word";
        
        [JsonProperty(ROUND_NUM_KEY)]
        public int RoundNum { get; set; }
        
        [JsonProperty(WORD_KEY)]
        public OnlineWord Word { get; set; }

        public WordFoundPayload(string gameRoomId, int roundNum, OnlineWord word, int foundTimeMs)
            : base(gameRoomId, foundTimeMs)
        {
            RoundNum          = roundNum;
            Word              = word;
        }

        [JsonConstructor]
        public WordFoundPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            RoundNum          = (int)jsonObject[ROUND_NUM_KEY];
            // Both keys are required: a missing round_num makes the int cast throw, and a missing
            // word makes ToObject fail.
            Word              = jsonObject[WORD_KEY].ToObject<OnlineWord>();
        }
    }
}
