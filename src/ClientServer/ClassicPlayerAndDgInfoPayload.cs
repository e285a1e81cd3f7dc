/*
 * Adds a DG summary to a player payload and is decoded for INVITE_TO_PLAY_DG messages. The JSON
 * constructor leaves the inherited part to the base constructor and reads only the DG_INFO_KEY
 * object, which must be present or ToObject fails on null.
 */
using Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class ClassicPlayerAndDgInfoPayload : OnlinePlayerPayload<ClassicOnlinePlayer>
    {
        public const string DG_INFO_KEY = "dg_info";

        public ClassicPlayerAndDgInfoPayload(ClassicOnlinePlayer gamePlayer, ClassicDgSimpleInfo dgInfo) : base(gamePlayer)
        {
            DgInfo = dgInfo;
        }

        [JsonConstructor]
        public ClassicPlayerAndDgInfoPayload(string payloadJson) : base(payloadJson)
        {
            var payload = JObject.Parse(payloadJson);
            DgInfo = payload[DG_INFO_KEY].ToObject<ClassicDgSimpleInfo>();
        }

        [JsonProperty(DG_INFO_KEY)]
        public ClassicDgSimpleInfo DgInfo { get; set; }
    }
}
