/*
 * Carries the settings for creating a room: name, game and timer options, joker flag, OdsNum,
 * invited players and bot level. It can be built from values or rebuilt from a JSON object. The
 * type is abstract and generic over the player type Op, so each concrete subclass decides which
 * player class the invitation list is read as.
 */
using Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ClientServer
{
    [System.Serializable]
    public abstract class CreateRoomPayload<Op> : Payload
        where Op : OnlinePlayer
    {
        public const string ROOM_NAME_KEY = "room_name";
        public const string GAME_SETTINGS_KEY = "game_settings";
        public const string CHRONO_OPTIONS_KEY = "chrono_options";
        public const string IS_JOKER_GAME_KEY = "is_joker_game";
        public const string ODS_NUM_KEY = "ods_num";
        private const string PLAYERS_KEY = "player_ids";
        public const string BOT_LEVEL_KEY = "bot_level";

        /// <summary>
        /// botLevel is 0 when the caller leaves it out, and the invitation sequence is stored by
        /// reference as given.
        /// </summary>
        protected CreateRoomPayload(string roomName, GameSettings gameSettings, ChronoOptions chronoOptions, bool isJokerGame, int odsNum, IEnumerable<Op> playersToInvite, int botLevel = 0)
        {
            RoomName = roomName;
            GameSettings = gameSettings;
            ChronoOptions = chronoOptions;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
            PlayersToInvite = playersToInvite;
            BotLevel = botLevel;
        }

        [JsonConstructor]
        protected CreateRoomPayload(string payloadJson)
        {
            // Every key must be present. The bool and int casts throw on a missing value, and
            // ToObject would be called on null for the nested objects.
            JObject jo = JObject.Parse(payloadJson);
            RoomName = (string)jo[ROOM_NAME_KEY];
            GameSettings = jo[GAME_SETTINGS_KEY].ToObject<GameSettings>();
            ChronoOptions = jo[CHRONO_OPTIONS_KEY].ToObject<ChronoOptions>();
            IsJokerGame = (bool)jo[IS_JOKER_GAME_KEY];
            OdsNum = (int)jo[ODS_NUM_KEY];
            // The list is read as a sequence of the concrete type Op, so its JSON elements must
            // match that type's shape.
            PlayersToInvite = jo[PLAYERS_KEY].ToObject<IEnumerable<Op>>();
            BotLevel = (int)jo[BOT_LEVEL_KEY];
        }

        [JsonProperty(ROOM_NAME_KEY)]
        public string RoomName { get; set; }
        [JsonProperty(GAME_SETTINGS_KEY)]
        public GameSettings GameSettings { get; set; }
        [JsonProperty(CHRONO_OPTIONS_KEY)]
        public ChronoOptions ChronoOptions { get; set; }
        [JsonProperty(IS_JOKER_GAME_KEY)]
        public bool IsJokerGame { get; set; }
        [JsonProperty(ODS_NUM_KEY)]
        public int OdsNum { get; set; }
        [JsonProperty(PLAYERS_KEY)]
        public IEnumerable<Op> PlayersToInvite { get; set; }
        [JsonProperty(BOT_LEVEL_KEY)]
        public int BotLevel { get; set; }
    }
}
