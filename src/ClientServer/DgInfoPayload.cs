/*
 * Wraps only a DG summary under "dg_info" and is decoded for matchmaking-found and DG-created
 * updates. A missing key makes the JSON constructor throw.
 */
using Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class DgInfoPayload : Payload
    {
        public const string DG_INFO_KEY = "dg_info";

        public DgInfoPayload(ClassicDgSimpleInfo dgInfo)
        {
            DgInfo = dgInfo;
        }

        [JsonConstructor]
        public DgInfoPayload(string payloadJson)
        {
            var payload = JObject.Parse(payloadJson);
            DgInfo = payload[DG_INFO_KEY].ToObject<ClassicDgSimpleInfo>();
        }

        [JsonProperty(DG_INFO_KEY)]
        public ClassicDgSimpleInfo DgInfo { get; set; }
    }
}
