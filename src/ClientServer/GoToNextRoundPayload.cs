/*
 * Signals a move to the next round of a room; it adds no fields, so both the room id and the round
 * number come from RoundNumPayload.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class GoToNextRoundPayload : RoundNumPayload
    {
        public GoToNextRoundPayload(string gameRoomId, int roundNum) : base(gameRoomId, roundNum) {}

        [JsonConstructor]
        public GoToNextRoundPayload(string payloadJson) : base(payloadJson)
        {
            // Ignore its value, we dont need them
            var jsonObject = JObject.Parse(payloadJson);
        }
    }
}
