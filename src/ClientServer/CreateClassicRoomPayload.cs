/*
 * Request to create a classic live room. On top of the shared creation fields, it carries time
 * settings and ClassicSettings. Unlike the Dg variant, it passes through a room name, chrono
 * options and an explicit bot level. JSON rebuilding lets the base read the common fields, then
 * parses the text again for the two keys defined here.
 */
using Newtonsoft.Json;
using Game;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class CreateClassicRoomPayload : CreateClassicBaseRoomPayload
    {
        /// <summary>
        /// The same "classic_settings" string is used by CreateClassicDgMatchPayload, so the JSON
        /// type stored under this key depends on which payload class reads it.
        /// </summary>
        public const string SETTINGS_KEY = "classic_settings";
        public const string TIME_SETTINGS_KEY = "time_settings";

        public CreateClassicRoomPayload(
            string roomName, GameSettings gameSettings, bool isJokerGame, ClassicTimeSettings timeSettings, ChronoOptions chronoOptions,
            int odsNum, ClassicSettings classicSettings, IEnumerable<ClassicOnlinePlayer> playersToInvite, int botLevel)
            : base(roomName, gameSettings,  chronoOptions, isJokerGame, odsNum, playersToInvite, botLevel)
        {
            TimeSettings = timeSettings;
            ClassicSettings = classicSettings;
        }

        [JsonConstructor]
        public CreateClassicRoomPayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // Both keys are required; a missing one makes ToObject run on a null token and throw.
            TimeSettings = jsonObject[TIME_SETTINGS_KEY].ToObject<ClassicTimeSettings>();
            // The type is qualified with Game. because a property with the same name,
            // ClassicSettings, is in scope inside this class.
            ClassicSettings = jsonObject[SETTINGS_KEY].ToObject<Game.ClassicSettings>();
        }

        [JsonProperty(TIME_SETTINGS_KEY)]
        public ClassicTimeSettings TimeSettings { get; set; }

        [JsonProperty(SETTINGS_KEY)]
        public Game.ClassicSettings ClassicSettings { get; set; }
    }
}
