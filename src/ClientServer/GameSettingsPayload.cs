/*
 * Sends a room's game settings, a joker-game flag, an ods number and an outdated-game flag on top
 * of the room id from GameRoomIdPayload. It is built from values, with isGameOutdated defaulting
 * to false, or rebuilt from JSON. In the JSON case the base reads game_room_id and this class
 * reads the other four keys.
 */
namespace ClientServer
{
    using System;
    using Game;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class GameSettingsPayload : GameRoomIdPayload
    {
        public const string GAME_SETTINGS_KEY = "game_settings";
        public const string IS_JOKER_GAME_KEY = "is_joker_game";
        public const string ODS_NUM_KEY = "ods_num";
        public const string IS_GAME_OUTDATED_KEY = "is_game_outdated";

        [JsonProperty(GAME_SETTINGS_KEY)]
        public GameSettings GameSettings { get; set; }

        [JsonProperty(IS_JOKER_GAME_KEY)]
        public bool IsJokerGame { get; set; }
        
        [JsonProperty(ODS_NUM_KEY)]
        public int OdsNum { get; set; }
        
        [JsonProperty(IS_GAME_OUTDATED_KEY)]
        public bool IsGameOutdated { get; set; }

        public GameSettingsPayload(string gameRoomId, GameSettings gameSettings, bool isJokerGame, int odsNum, bool isGameOutdated = false) : base(gameRoomId, false)
        {
            GameSettings = gameSettings;
            IsJokerGame  = isJokerGame;
            OdsNum       = odsNum;
            IsGameOutdated = isGameOutdated;
        }

        [JsonConstructor]
        public GameSettingsPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject = JObject.Parse(payloadJson);
            // Settings are deserialized as a nested object; a missing key leaves a null token and
            // the ToObject call fails.
            GameSettings   = jsonObject[GAME_SETTINGS_KEY].ToObject<GameSettings>();
            IsJokerGame    = (bool)jsonObject[IS_JOKER_GAME_KEY];
            OdsNum = (int)jsonObject[ODS_NUM_KEY];
            // All four keys are required here: a missing bool or int key makes its cast throw.
            IsGameOutdated = (bool)jsonObject[IS_GAME_OUTDATED_KEY];
        }
    }
}
