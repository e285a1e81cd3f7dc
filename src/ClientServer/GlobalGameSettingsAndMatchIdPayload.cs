/*
 * Pairs a match id, handled by MatchIdPayload, with a GlobalGameSettings object. The JSON
 * constructor reads the settings from "global_game_settings" after the base has taken the id.
 */
using Newtonsoft.Json;
using Game;
using System;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class GlobalGameSettingsAndMatchIdPayload : MatchIdPayload
    {
        public const string GLOBAL_GAME_SETTINGS_KEY = "global_game_settings";

        public GlobalGameSettingsAndMatchIdPayload(int matchId, GlobalGameSettings gameSettings)
            : base(matchId) => GameSettings = gameSettings;

        [JsonConstructor]
        public GlobalGameSettingsAndMatchIdPayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // The key is required; ToObject on a missing key throws.
            GameSettings = jsonObject[GLOBAL_GAME_SETTINGS_KEY].ToObject<GlobalGameSettings>();
        }

        [JsonProperty(GLOBAL_GAME_SETTINGS_KEY)]
        public GlobalGameSettings GameSettings { get; set; }
    }
}
