/*
 * Adds a to-inviter flag to a match id payload for declined DG invitations. The JSON constructor
 * requires "to_inviter" and throws if it is missing, because a null token cannot be cast to bool.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class InvitationDgDeclinedPayload : MatchIdPayload
    {
        public const string TO_INVITER_KEY = "to_inviter";

        public InvitationDgDeclinedPayload(int matchId, bool toInviter)  : base(matchId)
        {
            ToInviter = toInviter;
        }

        [JsonConstructor]
        public InvitationDgDeclinedPayload(string payloadJson) : base(payloadJson)
        {
            var payload = JObject.Parse(payloadJson);
            ToInviter = (bool)payload[TO_INVITER_KEY];
        }

        [JsonProperty(TO_INVITER_KEY)]
        public bool ToInviter { get; set; }
    }
}
