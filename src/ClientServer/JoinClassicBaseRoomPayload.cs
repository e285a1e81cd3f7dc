/*
 * Generic base for the state sent to a player joining a classic room, typed by the settings class
 * Cs. It carries the settings, match id, timers, hand letters, play order and turn, and passes the
 * generic room state to JoinRoomPayload with VocLevel.ADULT always. Hand letters travel as
 * strings: the value constructor turns each HandLetters into its ToString form, and
 * GetPlayersHandLetters rebuilds them on demand. Subclasses must supply the delayed-game flag,
 * time settings, spectator info and three state flags. Both the base and this class parse the same
 * JSON text, each reading only its own keys.
 */
using System;
using System.Collections.Generic;
using Board;
using Newtonsoft.Json;
using Game;
using System.Linq;
using Utils;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public abstract class JoinClassicBaseRoomPayload<Cs> : JoinRoomPayload<ClassicRoundResult, ClassicOnlinePlayer>,
        IJoinClassicRoomPayload where Cs : Game.ClassicBaseSettings
    {
        public const string MATCH_ID_KEY = "match_id";
        /// <summary>
        /// This is the same "classic_settings" key as the creation payloads, here deserialized as
        /// Cs.
        /// </summary>
        public const string SETTINGS_KEY = "classic_settings";

        private const string PLAYERS_LEFT_TIME_MS_KEY = "players_left_time_ms";
        private const string ROUND_SPENT_TIME_MS_KEY = "round_spent_time_ms";
        private const string WAIT_RECONNECTION_SPENT_TIME_MS_KEY = "wait_reconnection_spent_time_ms";
        public const string PLAYERS_HAND_LETTERS_KEY = "hand_letters";
        public const string IS_GAME_ENDED_KEY = "is_game_ended";
        private const string PLAYERS_ORDER_KEY = "players_order";
        public const string PLAYER_TURN_KEY = "player_turn";
        private const string STARTING_PLAYER_ID_KEY = "starting_player_id";
        private const string WAITING_FOR_PLAYERS_NEXT_ROUND_READY_KEY = "wait_players_next_round_ready";

        /// <summary>
        /// Computed by each subclass and excluded from JSON, so it is never read back from the
        /// payload.
        /// </summary>
        [JsonIgnore]
        public abstract bool IsDelayedGame { get; }

        [JsonIgnore]
        public abstract ClassicTimeSettings ClassicTimeSettings { get; }

        /// <summary>
        /// Subclasses supply these four getters, each from its own serialized fields.
        /// </summary>
        public abstract IEnumerable<KeyValuePair<string, ClassicSpecPlayerInfo>> GetSpecPlayersInfo();
        public abstract bool GetAdditionalMinuteCurrentlyTriggered();
        public abstract bool GetIsGameAdjourned();
        public abstract bool GetMovedToCloneRoom();

        protected JoinClassicBaseRoomPayload(
            string gameRoomId, string gameRoomName, List<GameRoomPlayer> roomPlayers, GameSettings gameSettings, bool isJokerGame,
            int odsNum, ChronoOptions chronoOptions, Cs classicSettings, int? matchId, string startingPlayerId, int currentGameRoundNum,
            Dictionary<string, int> playersLeftTimeMs, List<PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos,
            Dictionary<string, HandLetters> playersHandLetters, List<ClassicRoundResult> roundResults,
            int? roundSpentTimeMs, int? waitReconnectionSpentTimeMs, AskingOnlineGameFutureState askingGameFutureState, bool isGameEnded,
            List<string> playersPlayOrder, string playerTurn, IEnumerable<string> waitForPlayerNextRoundReadyIds)
            : base(gameRoomId, gameRoomName, roomPlayers, currentGameRoundNum, persistentGamePlayersInfos, roundResults, askingGameFutureState,
                gameSettings, chronoOptions, isJokerGame, odsNum, VocLevel.ADULT)
        {
            ClassicSettings = classicSettings;
            MatchId = matchId;
            StartingPlayerId = startingPlayerId;
            PlayersLeftTimeMs = playersLeftTimeMs;
            RoundSpentTimeMs = roundSpentTimeMs;
            WaitReconnectionSpentTimeMs = waitReconnectionSpentTimeMs;
            IsGameEnded = isGameEnded;
            PlayersPlayOrder = playersPlayOrder;
            PlayerTurn = playerTurn;
            WaitForPlayersNextRoundReadyIds = waitForPlayerNextRoundReadyIds;

            // Hand letters are stored as strings so that they serialize plainly. A null
            // HandLetters entry stays null, and GetPlayersHandLetters restores it as null.
            PlayersHandLettersStr = new Dictionary<string, string>();

            // playersHandLetters must not be null, or the loop throws. Its keys are already unique
            // because it is a dictionary, so Add cannot collide.
            foreach (KeyValuePair<string, HandLetters> handLetters in playersHandLetters)
            {
                PlayersHandLettersStr.Add(handLetters.Key, handLetters.Value?.ToString());
            }
        }

        /// <summary>
        /// Permet de reconstruire le payload d'un Json.
        /// !!! Il ne faut surtout pas utiliser le constructeur par défaut, car il ne peut pas exister 2 instances de la classe ActiveMatch !!!
        /// </summary>
        [JsonConstructor]
        public JoinClassicBaseRoomPayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            ClassicSettings = jsonObject[SETTINGS_KEY].ToObject<Cs>();
            // The nullable casts return null when a key is missing. The (bool) cast for
            // "is_game_ended" and the ToObject calls throw instead, so those keys are required.
            MatchId = (int?)jsonObject[MATCH_ID_KEY];
            StartingPlayerId = (string)jsonObject[STARTING_PLAYER_ID_KEY];
            PlayersLeftTimeMs = jsonObject[PLAYERS_LEFT_TIME_MS_KEY].ToObject<Dictionary<string, int>>();
            RoundSpentTimeMs = (int?)jsonObject[ROUND_SPENT_TIME_MS_KEY];
            WaitReconnectionSpentTimeMs = (int?)jsonObject[WAIT_RECONNECTION_SPENT_TIME_MS_KEY];
            PlayersHandLettersStr = jsonObject[PLAYERS_HAND_LETTERS_KEY].ToObject<Dictionary<string, string>>();
            IsGameEnded = (bool)jsonObject[IS_GAME_ENDED_KEY];
            PlayersPlayOrder = jsonObject[PLAYERS_ORDER_KEY].ToObject<List<string>>();
            PlayerTurn = (string)jsonObject[PLAYER_TURN_KEY];
            WaitForPlayersNextRoundReadyIds = jsonObject[WAITING_FOR_PLAYERS_NEXT_ROUND_READY_KEY].ToObject<IEnumerable<string>>();
        }

        [JsonProperty(SETTINGS_KEY)]
        public Cs ClassicSettings { get; set; }

        /// <summary>
        /// This is null when the room has no match id, for example when rebuilt from JSON without
        /// "match_id".
        /// </summary>
        [JsonProperty(MATCH_ID_KEY)]
        public int? MatchId { get; set; }

        // Id du joueur qui doit commencer la partie.
        [JsonProperty(STARTING_PLAYER_ID_KEY)]
        public string StartingPlayerId { get; set; }

        // Temps restant à chaque joueur.
        [JsonProperty(PLAYERS_LEFT_TIME_MS_KEY)]
        public Dictionary<string, int> PlayersLeftTimeMs { get; set; }

        // Durée déjà passée du temps alloué à la manche en cours (en cas de reconnexion rapide d'un joueur).
        [JsonProperty(ROUND_SPENT_TIME_MS_KEY)]
        public int? RoundSpentTimeMs { get; set; }

        // Durée déjà passée d'attente d'un joueur à se reconnecter (en cas de reconnexion rapide d'un joueur).
        [JsonProperty(WAIT_RECONNECTION_SPENT_TIME_MS_KEY)]
        public int? WaitReconnectionSpentTimeMs { get; set; }

        // Jeu de lettres des joueurs.
        [JsonProperty(PLAYERS_HAND_LETTERS_KEY)]
        public Dictionary<string, string> PlayersHandLettersStr { get; set; }

        // Indique que la partie est finie (mais dans ce cas, cette classe sert pour le lobby de seconde chance).
        [JsonProperty(IS_GAME_ENDED_KEY)]
        public bool IsGameEnded { get; set; }

        // Liste des ids des joueurs correspondant à l'ordre dans lequel ils devront jouer.
        [JsonProperty(PLAYERS_ORDER_KEY)]
        public List<string> PlayersPlayOrder { get; set; }

        // Id du joueur dont c'est c'est à son tour de jouer.
        [JsonProperty(PLAYER_TURN_KEY)]
        public string PlayerTurn { get; set; }

        /// <summary>
        /// The ids are read from "wait_players_next_round_ready". The same reference passed in is
        /// stored, with no copy made.
        /// </summary>
        [JsonProperty(WAITING_FOR_PLAYERS_NEXT_ROUND_READY_KEY)]
        public IEnumerable<string> WaitForPlayersNextRoundReadyIds { get; set; }

        /// <summary>
        /// Builds a new dictionary on each call, creating a HandLetters from each string with the
        /// given limit. For example, {"p1":"ABC","p2":null} gives p1 → new HandLetters("ABC", max)
        /// and p2 → null. This throws if PlayersHandLettersStr is null.
        /// </summary>
        public Dictionary<string, HandLetters> GetPlayersHandLetters(int maxPulledLettersNumber) =>
            PlayersHandLettersStr.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value == null ? null : new HandLetters(kvp.Value, maxPulledLettersNumber)
            );

        /// <summary>
        /// Returns the stored Cs settings typed as ClassicBaseSettings; the result does not depend
        /// on Cbs.
        /// </summary>
        public ClassicBaseSettings GetClassicSettings<Cbs>() where Cbs : ClassicBaseSettings => ClassicSettings;

        /// <summary>
        /// These two methods expose the base class's player infos and round results unchanged.
        /// </summary>
        public IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> GetPersistentGamePlayersInfos() => PersistentGamePlayersInfos;

        public List<ClassicRoundResult> GetRoundResults() => RoundsResults;
    }
}
