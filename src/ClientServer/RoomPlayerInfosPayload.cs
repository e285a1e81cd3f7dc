/*
 * Sends a list of RoomPlayerInfo entries under the wire key "infos_key", read back through
 * Json.NET into the same list type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ClientServer
{
    [System.Serializable]
    public class RoomPlayerInfosPayload : Payload
    {
        private const string ROOM_PLAYER_INFOS_KEY = "infos_key";

        public RoomPlayerInfosPayload(List<RoomPlayerInfo> roomPlayerInfos)
        {
            RoomPlayerInfos = roomPlayerInfos;
        }

        [JsonConstructor]
        public RoomPlayerInfosPayload(string payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Fails if "infos_key" is missing, since ToObject is then called on null; an empty
            // JSON array gives an empty list.
            RoomPlayerInfos = jo[ROOM_PLAYER_INFOS_KEY].ToObject<List<RoomPlayerInfo>>();
        }

        [JsonProperty(ROOM_PLAYER_INFOS_KEY)]
        public List<RoomPlayerInfo> RoomPlayerInfos { get; set; }
    }
}
