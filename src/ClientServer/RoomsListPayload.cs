/*
 * Carries a list of GameRoomTransfer entries under "rooms", built directly from a list or rebuilt
 * from JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ClientServer
{
    [System.Serializable]
    public class RoomsListPayload : Payload
    {
        private const string ROOMS_KEY = "rooms";

        public RoomsListPayload(List<GameRoomTransfer> rooms)
        {
            Rooms = rooms;
        }

        [JsonConstructor]
        public RoomsListPayload(string payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Fails when "rooms" is absent; the value constructor stores the list reference as
            // given.
            Rooms = jo[ROOMS_KEY].ToObject<List<GameRoomTransfer>>();
        }

        [JsonProperty(ROOMS_KEY)]
        public List<GameRoomTransfer> Rooms { get; set; }
    }
}
