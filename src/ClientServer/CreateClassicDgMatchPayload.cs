/*
 * Request to create a classic Dg match. It reuses the shared room-creation fields and adds a
 * ClassicDgSettings read from "classic_settings". The room name and chrono options are passed as
 * null, and botLevel keeps its default of 0.
 */
using Newtonsoft.Json;
using Game;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class CreateClassicDgMatchPayload : CreateClassicBaseRoomPayload
    {
        public const string SETTINGS_KEY = "classic_settings";

        public CreateClassicDgMatchPayload(
            GameSettings gameSettings, bool isJokerGame,
            int odsNum, ClassicDgSettings classicDgSettings, IEnumerable<ClassicOnlinePlayer> playersToInvite)
            : base(null, gameSettings, null, isJokerGame, odsNum, playersToInvite)
        {
            ClassicDgSettings = classicDgSettings;
        }

        [JsonConstructor]
        public CreateClassicDgMatchPayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // The settings key is required; if it is missing, ToObject is called on null and
            // throws.
            ClassicDgSettings = jsonObject[SETTINGS_KEY].ToObject<ClassicDgSettings>();
        }

        [JsonProperty(SETTINGS_KEY)]
        public ClassicDgSettings ClassicDgSettings { get; set; }
    }
}
