/*
 * Adds a round number to the room id; GoToNextRoundPayload and AbandonGamePayload extend it.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class RoundNumPayload : GameRoomIdPayload
    {
        private const string ROUND_NUM_KEY = "round_num";
        
        [JsonProperty(ROUND_NUM_KEY)]
        public int RoundNum { get; set; }

        public RoundNumPayload(string gameRoomId, int roundNum) : base(gameRoomId, false)
        {
            RoundNum = roundNum;
        }
        
        [JsonConstructor]
        public RoundNumPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // The base constructor has already read game_room_id from the same JSON, so this reads
            // only round_num and throws if it is missing.
            RoundNum          = (int)jsonObject[ROUND_NUM_KEY];
        }
    }
}
