/*
 * Generic base for the snapshot a player receives on joining a room. RoomPlayersPayload supplies
 * the room id and players, and this class adds the room name, current round number, persistent
 * per-player infos, past round results, the asking state, and the game, timer and vocabulary
 * settings. Rr fixes the round-result type and Op the player type, so different game modes share
 * one layout. Concrete subclasses pass either every value to the protected value constructor or
 * the raw JSON to the JSON constructor, which reads the same keys this class serializes under.
 */
namespace ClientServer
{
    using System;
    using Game;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using Utils;

    [Serializable]
    public abstract class JoinRoomPayload<Rr, Op> : RoomPlayersPayload, IJoinRoomPayload where Rr : BaseRoundResult where Op : OnlinePlayer
    {
        private const string GAME_ROOM_NAME_KEY       = "game_room_name";
        private const string ROUND_NUM_KEY            = "round_num";
        private const string GAME_PLAYERS_INFOS       = "game_players_infos";
        private const string ROUNDS_RESULTS_KEY       = "round_results";
        private const string ASKING_GAME_FUTURE_STATE_KEY = "asking_game_future_state";

        public const string GAME_SETTINGS_KEY = "game_settings";
        public const string IS_JOKER_GAME_KEY = "is_joker_game";
        public const string ODS_NUM_KEY = "ods_num";
        public const string VOC_LEVEL_KEY = "voc_level";
        public const string CHRONO_OPTIONS_KEY = "chrono_options";

        [JsonProperty(GAME_ROOM_NAME_KEY)]
        public string GameRoomName { get; set; }

        [JsonProperty(ROUND_NUM_KEY)]
        public int CurrentGameRoundNum { get; set; }

        [JsonProperty(GAME_PLAYERS_INFOS)]
        public List<PersistentPlayerInfo<Op>> PersistentGamePlayersInfos { get; set; }
        
        [JsonProperty(ROUNDS_RESULTS_KEY)]
        public List<Rr> RoundsResults { get; set; }
        
        [JsonProperty(ASKING_GAME_FUTURE_STATE_KEY)]
        public AskingOnlineGameFutureState AskingGameFutureState { get; set; }

        [JsonProperty(GAME_SETTINGS_KEY)]
        public GameSettings GameSettings { get; set; }
        
        [JsonProperty(CHRONO_OPTIONS_KEY)]
        public ChronoOptions ChronoOptions { get; set; }

        [JsonProperty(IS_JOKER_GAME_KEY)]
        public bool IsJokerGame { get; set; }
        
        [JsonProperty(ODS_NUM_KEY)]
        public int OdsNum { get; set; }

        [JsonProperty(VOC_LEVEL_KEY)]
        public VocLevel VocLevel { get; set; }

        /// <summary>
        /// The room id and players go to RoomPlayersPayload; everything else is stored as given,
        /// with the lists kept as the caller's references.
        /// </summary>
        protected JoinRoomPayload(string gameRoomId,          string gameRoomName,            List<GameRoomPlayer> roomPlayers,
                                  int currentGameRoundNum,    List<PersistentPlayerInfo<Op>> persistentGamePlayersInfos, List<Rr> roundsResults,
                                  AskingOnlineGameFutureState askingGameFutureState, GameSettings gameSettings, ChronoOptions chronoOptions,
                                  bool isJokerGame, int odsNum, VocLevel vocLevel) : base(gameRoomId, roomPlayers)
        {
            GameRoomName = gameRoomName;
            
            CurrentGameRoundNum = currentGameRoundNum;
            
            PersistentGamePlayersInfos = persistentGamePlayersInfos;
            
            RoundsResults               = roundsResults;
            AskingGameFutureState = askingGameFutureState;
            GameSettings = gameSettings;
            ChronoOptions = chronoOptions;
            IsJokerGame = isJokerGame;
            OdsNum      = odsNum;
            VocLevel    = vocLevel;
        }
        
        [JsonConstructor]
        protected JoinRoomPayload(string payloadJson) : base(payloadJson)
        {
            var jsonObject        = JObject.Parse(payloadJson);
            GameRoomName          = (string)jsonObject[GAME_ROOM_NAME_KEY];
            // Every key except voc_level is required: a missing int or bool key makes its cast
            // throw.
            CurrentGameRoundNum   = (int)jsonObject[ROUND_NUM_KEY];
            // Lists and nested objects are built through ToObject with the type arguments Op and
            // Rr; if one of these keys is absent, the call on the null token fails.
            PersistentGamePlayersInfos = jsonObject[GAME_PLAYERS_INFOS].ToObject<List<PersistentPlayerInfo<Op>>>();
            RoundsResults               = jsonObject[ROUNDS_RESULTS_KEY].ToObject<List<Rr>>();
            AskingGameFutureState = jsonObject[ASKING_GAME_FUTURE_STATE_KEY].ToObject<AskingOnlineGameFutureState>();
            GameSettings = jsonObject[GAME_SETTINGS_KEY].ToObject<GameSettings>();
            ChronoOptions = jsonObject[CHRONO_OPTIONS_KEY].ToObject<ChronoOptions>();
            IsJokerGame = (bool)jsonObject[IS_JOKER_GAME_KEY];
            OdsNum      = (int)jsonObject[ODS_NUM_KEY];
            // voc_level is the one optional key. When it is absent, the level falls back to
            // VocLevel.ADULT; when it is present, its integer is cast to the enum, so the value
            // must be written as a number, not a name.
            VocLevel    = jsonObject.ContainsKey(VOC_LEVEL_KEY) ? (VocLevel)(int)jsonObject[VOC_LEVEL_KEY] : VocLevel.ADULT;
        }
    }
}
