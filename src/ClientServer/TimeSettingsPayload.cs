/*
 * Carries a room's ChronoOptions alongside the room id, under the same chrono_options key
 * JoinRoomPayload uses.
 */
namespace ClientServer
{
    using System;
    using Game;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class TimeSettingsPayload : GameRoomIdPayload
    {
        public const string CHRONO_OPTIONS_KEY = "chrono_options";

        [JsonProperty(CHRONO_OPTIONS_KEY)]
        public ChronoOptions ChronoOptions { get; set; }

        public TimeSettingsPayload(string gameRoomId, ChronoOptions chronoOptions) : base(gameRoomId, false)
        {
            ChronoOptions = chronoOptions;
        }

        [JsonConstructor]
        public TimeSettingsPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // The options are deserialized as a nested object; a missing chrono_options key leaves
            // a null token and this call throws.
            ChronoOptions  = jsonObject[CHRONO_OPTIONS_KEY].ToObject<ChronoOptions>();
        }
    }
}
