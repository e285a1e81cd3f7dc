/*
 * Join payload for a live classic room. It binds the settings type to Game.ClassicSettings and
 * adds the clone-room flag, spectator info, time settings, the extra-minute flag and the adjourned
 * flag. It answers the base's abstract members from these fields, and IsDelayedGame is always
 * false. The JSON path parses the text at each level of the hierarchy, with each level reading
 * only its own keys.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Board;
using Newtonsoft.Json;
using Game;
using Utils;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public class JoinClassicRoomPayload : JoinClassicBaseRoomPayload<Game.ClassicSettings>
    {
        public const string MOVED_TO_CLONE_ROOM_KEY = "clone_room";
        private const string SPEC_PLAYERS_INFO_KEY = "spec_players_info";
        public const string TIME_SETTINGS_KEY = "time_settings";
        public const string ADDITIONAL_MINUTE_TRIGGERED_KEY = "additional_minute";
        public const string IS_GAME_ADJOURNED_KEY = "is_game_adjourned";

        /// <summary>
        /// Every shared argument goes to the base unchanged; only the five values assigned below
        /// are kept at this level.
        /// </summary>
        public JoinClassicRoomPayload(string gameRoomId, string gameRoomName, bool movedToCloneRoom, List<GameRoomPlayer> roomPlayers,
            GameSettings gameSettings, bool isJokerGame, int odsNum, ClassicTimeSettings timeSettings, ChronoOptions chronoOptions,
            ClassicSettings classicSettings, int? matchId, string startingPlayerId, int currentGameRoundNum, Dictionary<string, int> playersLeftTimeMs,
            List<PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos, Dictionary<string, HandLetters> playersHandLetters,
            List<ClassicRoundResult> roundResults, int? roundSpentTimeMs, int? waitReconnectionSpentTimeMs,
            Dictionary<string, ClassicSpecPlayerInfo> specPlayersInfo, bool additionalMinuteCurrentlyTriggered, bool isGameAdjourned,
            AskingOnlineGameFutureState askingGameFutureState, bool isGameEnded, List<string> playersPlayOrder, string playerTurn,
            IEnumerable<string> waitForPlayerNextRoundReadyIds)
            : base(gameRoomId, gameRoomName, roomPlayers, gameSettings, isJokerGame, odsNum, chronoOptions, classicSettings, matchId,
                startingPlayerId, currentGameRoundNum, playersLeftTimeMs, persistentGamePlayersInfos, playersHandLetters, roundResults,
                roundSpentTimeMs, waitReconnectionSpentTimeMs, askingGameFutureState, isGameEnded, playersPlayOrder, playerTurn,
                waitForPlayerNextRoundReadyIds)
        {
            MovedToCloneRoom = movedToCloneRoom;
            SpecPlayersInfo = specPlayersInfo;
            TimeSettings = timeSettings;
            AdditionalMinuteCurrentlyTriggered = additionalMinuteCurrentlyTriggered;
            IsGameAdjourned = isGameAdjourned;
        }

        /// <summary>
        /// Permet de reconstruire le payload d'un Json.
        /// !!! Il ne faut surtout pas utiliser le constructeur par défaut, car il ne peut pas exister 2 instances de la classe ActiveMatch !!!
        /// </summary>
        [JsonConstructor]
        public JoinClassicRoomPayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // Each key read here is required: the (bool) casts throw on a missing or null token,
            // and ToObject throws when its key is absent.
            MovedToCloneRoom = (bool)jsonObject[MOVED_TO_CLONE_ROOM_KEY];
            SpecPlayersInfo = jsonObject[SPEC_PLAYERS_INFO_KEY].ToObject<Dictionary<string, ClassicSpecPlayerInfo>>();
            TimeSettings = jsonObject[TIME_SETTINGS_KEY].ToObject<ClassicTimeSettings>();
            AdditionalMinuteCurrentlyTriggered = (bool)jsonObject[ADDITIONAL_MINUTE_TRIGGERED_KEY];
            IsGameAdjourned = (bool)jsonObject[IS_GAME_ADJOURNED_KEY];
        }

        [JsonProperty(MOVED_TO_CLONE_ROOM_KEY)]
        public bool MovedToCloneRoom { get; set; }

        // Classé par id de joueur.
        [JsonProperty(SPEC_PLAYERS_INFO_KEY)]
        public Dictionary<string, ClassicSpecPlayerInfo> SpecPlayersInfo { get; set; }

        // Settings de temps.
        [JsonProperty(TIME_SETTINGS_KEY)]
        public ClassicTimeSettings TimeSettings { get; set; }

        // Temps supplémentaire en cours.
        [JsonProperty(ADDITIONAL_MINUTE_TRIGGERED_KEY)]
        public bool AdditionalMinuteCurrentlyTriggered { get; set; }

        // La partie a été ajournée.
        [JsonProperty(IS_GAME_ADJOURNED_KEY)]
        public bool IsGameAdjourned { get; set; }

        /// <summary>
        /// Fixed at false for this room type, whatever the payload contains.
        /// </summary>
        [JsonIgnore]
        public override bool IsDelayedGame => false;

        /// <summary>
        /// This aliases TimeSettings for the base's abstract API. Because it is marked JsonIgnore,
        /// the value is written only once, under "time_settings".
        /// </summary>
        [JsonIgnore]
        public override ClassicTimeSettings ClassicTimeSettings => TimeSettings;

        /// <summary>
        /// These one-line overrides let code holding the base type read the subclass-only fields.
        /// </summary>
        public override bool GetAdditionalMinuteCurrentlyTriggered() => AdditionalMinuteCurrentlyTriggered;
        public override bool GetIsGameAdjourned() => IsGameAdjourned;
        public override bool GetMovedToCloneRoom() => MovedToCloneRoom;

        public override IEnumerable<KeyValuePair<string, ClassicSpecPlayerInfo>> GetSpecPlayersInfo() => SpecPlayersInfo;
    }
}
