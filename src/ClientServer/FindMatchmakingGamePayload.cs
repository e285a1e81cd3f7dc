/*
 * Matchmaking search request. It adds the game settings, joker flag, ods number and Dg settings to
 * the game type, which is read by the MatchmakingGameTypePayload base. The JSON constructor lets
 * the base read the game type, then reads its own four keys from a second parse of the same text.
 */
using Newtonsoft.Json;
using System;
using Game;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class FindMatchmakingGamePayload : MatchmakingGameTypePayload
    {
        public const string GAME_SETTINGS_KEY = "game_settings";
        public const string IS_JOKER_GAME_KEY = "is_joker_game";
        public const string ODS_NUM_KEY = "ods_num";
        public const string SETTINGS_KEY = "settings";

        public FindMatchmakingGamePayload(MatchmakingGameType gameType, GameSettings gameSettings, bool isJokerGame,
            int odsNum, ClassicDgSettings settings) : base(gameType)
        {
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
            Settings = settings;
        }

        [JsonConstructor]
        public FindMatchmakingGamePayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            GameSettings = jsonObject[GAME_SETTINGS_KEY].ToObject<GameSettings>();
            // The non-nullable casts throw if the key is missing or null, so "is_joker_game" and
            // "ods_num" are mandatory; the two ToObject calls also throw on a missing key.
            IsJokerGame = (bool)jsonObject[IS_JOKER_GAME_KEY];
            OdsNum = (int)jsonObject[ODS_NUM_KEY];
            Settings = jsonObject[SETTINGS_KEY].ToObject<ClassicDgSettings>();
        }

        [JsonProperty(GAME_SETTINGS_KEY)]
        public GameSettings GameSettings { get; set; }

        [JsonProperty(IS_JOKER_GAME_KEY)]
        public bool IsJokerGame { get; set; }

        [JsonProperty(ODS_NUM_KEY)]
        public int OdsNum { get; set; }

        /// <summary>
        /// This is a get-only auto-property, so it can be assigned only in the constructors. It is
        /// still written out under "settings" when serialized.
        /// </summary>
        [JsonProperty(SETTINGS_KEY)]
        public ClassicDgSettings Settings { get; }
    }
}
