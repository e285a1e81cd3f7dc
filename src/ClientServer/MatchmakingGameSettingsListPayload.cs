/*
 * Sends the list of global game settings together with one shared ClassicDgSettings. It also
 * offers a derived list that pairs each global setting with those Dg settings, which is not
 * serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Game;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class MatchmakingGameSettingsListPayload : Payload
    {
        public const string GAME_SETTINGS_LIST_KEY = "settings_list";
        public const string DG_SETTINGS_KEY = "dg_settings";

        public MatchmakingGameSettingsListPayload(IEnumerable<GlobalGameSettings> gameSettingsList, ClassicDgSettings dgSettings)
        {
            GameSettingsList = gameSettingsList;
            DgSettings = dgSettings;
        }

        [JsonConstructor]
        public MatchmakingGameSettingsListPayload(string payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // Both keys are required; ToObject throws if either one is missing.
            GameSettingsList = jsonObject[GAME_SETTINGS_LIST_KEY].ToObject<IEnumerable<GlobalGameSettings>>();
            DgSettings = jsonObject[DG_SETTINGS_KEY].ToObject<ClassicDgSettings>();
        }

        [JsonProperty(GAME_SETTINGS_LIST_KEY)]
        public IEnumerable<GlobalGameSettings> GameSettingsList { get; set; }

        [JsonProperty(DG_SETTINGS_KEY)]
        public ClassicDgSettings DgSettings { get; set; }

        /// <summary>
        /// This is lazy and rebuilt on every enumeration, creating new MatchmakingGameSettings each
        /// time. For example, three global settings give three items, all sharing the same
        /// DgSettings. Reading it while GameSettingsList is null makes Select throw.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<MatchmakingGameSettings> MatchmakingGameSettingsList =>
            GameSettingsList.Select(
                globalGameSettings => new MatchmakingGameSettings(DgSettings, globalGameSettings)
            );
    }
}
