/*
 * Database row for a local match backup, in table "local_match". Settings, players, rounds and
 * cumuls are stored as JSON strings. The getters deserialize a fresh copy on each access, so the
 * mutating methods read a copy, change it and serialize it back into the column. A match starts at
 * round 1 with player index 0 and the full base letter pull. AddNewRound records the current
 * round, NextRound advances, and EndGame closes the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Newtonsoft.Json;
using ServerBackup;
using Tools;
using Utils;

namespace ClientServer
{
    [Table(TABLE_NAME)]
    public class LocalMatchTable
    {
        public const string TABLE_NAME = "local_match";

        /// <summary>
        /// Serializes the three settings objects once and sets the initial game context; the rounds
        /// column starts as an empty JSON object.
        /// </summary>
        public LocalMatchTable(MatchSettingsBackupJson matchSettingsBackupJson, GameSettingsInBackupJson gameSettingsBackupJson, List<PlayerInfoInBackupJson> playersInfoInBackupJson) {
            MatchSettingsJson = JsonConvert.SerializeObject(matchSettingsBackupJson);
            GameSettingsJson = JsonConvert.SerializeObject(gameSettingsBackupJson);
            PlayersInfoInJson = JsonConvert.SerializeObject(playersInfoInBackupJson);

            CurrentPlayerIndex = 0;
            CurrentRoundNum = 1;
            LettersPullStr = GetLettersPullStr(Board.BaseLettersPull.GetBase);
            SpentTime = 0;

            StartDate = DateTools.DateToString(DateTime.Now);
            EndDate = null;
            State = (int) MatchState.IN_PROGRESS;

            var rounds = new Dictionary<int, GameRoundInBackupJson>();
            RoundsJson = JsonConvert.SerializeObject(rounds);
        }

        /// <summary>
        /// Joins the letters and turns each space into '?'; for example 'A',' ','B' gives "A?B".
        /// </summary>
        public static string GetLettersPullStr(IEnumerable<char> lettersPull) => string.Join("", lettersPull).Replace(" ", "?");

        /// <summary>
        /// Leaves every column at its default, for code that fills the row through setters.
        /// </summary>
        public LocalMatchTable() {}


        [Column("match_settings")]
        public string MatchSettingsJson { get; set; }

        [Column("game_settings")]
        public string GameSettingsJson { get; set; }

        [Column("players_info")]
        public string PlayersInfoInJson { get; set; }

        [Column("start_date")]
        public string StartDate { get; set; }

        [Column("end_date")]
        public string EndDate { get; set; }

        [Column("current_player_index")]
        public int CurrentPlayerIndex { get; set; }

        [Column("current_round_num")]
        public int CurrentRoundNum { get; set; }

        [Column("letters_pull")]
        public string LettersPullStr { get; set; }

        [Column("rounds")]
        public string RoundsJson { get; set; }

        [Column("spent_time")]
        public int SpentTime { get; set; }

        [Column("state")] public int State { get; set; }

        [Column("additional_minute_triggered")]
        public bool HasAdditionalMinuteBeenTriggered { get; set; }

        // null if backup created during match creation
        [Column("cumuls")]
        public string CumulsJson { get; set; }


        public MatchSettingsBackupJson MatchSettings => !string.IsNullOrWhiteSpace(MatchSettingsJson)
            ? JsonConvert.DeserializeObject<MatchSettingsBackupJson>(MatchSettingsJson)
            : null;

        /// <summary>
        /// Combines the stored game settings with the deserialized rounds in a new object built on
        /// each access.
        /// </summary>
        public GameWithRoundSettingsBackupJson GameSettingsWithRounds {
            get {
                var gameSettingsIn = GameSettings;
                return new GameWithRoundSettingsBackupJson(gameSettingsIn.IsJokerGame, gameSettingsIn.MaxPlayedLettersNumber, gameSettingsIn.PulledLetterNumber,
                    gameSettingsIn.OdsNum, gameSettingsIn.ScrabbleBonusValues, Rounds);
            }
        }

        private GameSettingsInBackupJson GameSettings => !string.IsNullOrWhiteSpace(GameSettingsJson)
            ? JsonConvert.DeserializeObject<GameSettingsInBackupJson>(GameSettingsJson)
            : null;

        public GameContextBackupJson GameContext => new(CurrentPlayerIndex, HasAdditionalMinuteBeenTriggered, CurrentRoundNum, LettersPullStr, null, SpentTime, -1);

        /// <summary>
        /// Unlike the other JSON getters, an empty column yields an empty dictionary rather than
        /// null, so AddNewRound can always add to it.
        /// </summary>
        private Dictionary<int, GameRoundInBackupJson> Rounds => !string.IsNullOrWhiteSpace(RoundsJson)
            ? JsonConvert.DeserializeObject<Dictionary<int, GameRoundInBackupJson>>(RoundsJson)
            : new Dictionary<int, GameRoundInBackupJson>();

        public List<PlayerInfoInBackupJson> PlayersInfosIn => !string.IsNullOrWhiteSpace(PlayersInfoInJson)
            ? JsonConvert.DeserializeObject<List<PlayerInfoInBackupJson>>(PlayersInfoInJson)
            : null;

        public List<int> CumulsList => !string.IsNullOrWhiteSpace(CumulsJson)
            ? JsonConvert.DeserializeObject<List<int>>(CumulsJson)
            : null;

        public void AddNewRound(int roundNum, int playerIndex, Board.HandLetters baseHandLetters,
            DateTime? startDate, int timeMs, bool roundSkipped, IEnumerable<char> switchedHandLetters,
            OnlineWord word, IEnumerable<int> lettersIndicesOnBoardYet, bool hasTimeExpired,
            bool additionalMinuteTriggered)
        {
            // Works on a deserialized copy; the change persists only through the reserialization
            // below.
            var rounds = Rounds;

            var startDateStr = startDate.HasValue ? DateTools.DateToString(startDate.Value) : null;
            var handLettersString = string.Join("", baseHandLetters).Replace(" ", "?");
            // ">" marks a skipped round. Otherwise it holds the switched letters with spaces as
            // '?', or an empty string when none were given.
            var switchedHandLettersString = roundSkipped ? ">" : switchedHandLetters != null ? string.Join("", switchedHandLetters).Replace(" ", "?") : "";

            // Without a word, the round stores an empty word, an empty starting square and 0
            // points.
            var wordString = word == null ? "" : Board.NewWord.GetWordWithLowerCaseJoker(word);
            var startingSquare = word == null ? "" : word.StartingSquare.ToString();
            var wordPoints = word?.Points ?? 0;
            var isScrabble = word is { IsScrabble: true };

            var lettersIndicesOnBoardYetArray = (lettersIndicesOnBoardYet ?? new List<int>()).ToArray();
            var newRound = new GameRoundInBackupJson(playerIndex, startDateStr, handLettersString, switchedHandLettersString, 1, wordString, startingSquare, wordPoints, isScrabble, timeMs, lettersIndicesOnBoardYetArray, new string[] {}, hasTimeExpired, additionalMinuteTriggered);

            // Dictionary.Add throws if roundNum was already recorded.
            rounds.Add(roundNum, newRound);
            RoundsJson = JsonConvert.SerializeObject(rounds);

            // Requires the round count to equal CurrentRoundNum. Since a match starts at round 1
            // with no rounds, each round must be added before NextRound increments the counter;
            // for example, the first call makes the count 1, which equals round 1.
            AssertTool.AssertIsTrue(CurrentRoundNum == rounds.Count);
        }

        /// <summary>
        /// Replaces the player's stored hand with the given letters, and does nothing when no
        /// player info is stored.
        /// </summary>
        public void SetHandLetters(int playerIndex, Board.HandLetters reliquateHandLetters) {
            var playersInfoInBackupJson = PlayersInfosIn;
            if (playersInfoInBackupJson != null) {
                playersInfoInBackupJson[playerIndex].HandLetters = reliquateHandLetters.HandLettersStringQuestionMark;
                PlayersInfoInJson = JsonConvert.SerializeObject(playersInfoInBackupJson);
            }
        }

        /// <summary>
        /// Appends the picked letters to the stored hand instead of replacing it.
        /// </summary>
        private void AddLetters(int playerIndex, Board.HandLetters pickedLetters) {
            var playersInfoInBackupJson = PlayersInfosIn;
            if (playersInfoInBackupJson != null) {
                playersInfoInBackupJson[playerIndex].HandLetters += pickedLetters.HandLettersStringQuestionMark;
                PlayersInfoInJson = JsonConvert.SerializeObject(playersInfoInBackupJson);
            }
        }

        /// <summary>
        /// Advances the turn: sets the next player, increments the round number, stores the new
        /// pull, and appends the letters picked by playerIndex to that player's hand.
        /// </summary>
        public void NextRound(int newRoundPlayerIndex, int playerIndex, Board.HandLetters pickedLetters, List<char> lettersPull)
        {
            CurrentPlayerIndex = newRoundPlayerIndex;
            CurrentRoundNum++;
            LettersPullStr = GetLettersPullStr(lettersPull);

            AddLetters(playerIndex, pickedLetters);
        }

        /// <summary>
        /// Stores the given value in SpentTime, overwriting the previous one.
        /// </summary>
        public void UpdateRemainingRoundTime(int roundTimeMs) => SpentTime = roundTimeMs;

        public void AdditionalMinute() => HasAdditionalMinuteBeenTriggered = true;

        /// <summary>
        /// Marks every stored player ENDED_GAME, stamps the end date with the current local time
        /// and sets the match state to ENDED.
        /// </summary>
        public void EndGame() {
            var playersInfoInBackupJson = PlayersInfosIn;
            if (playersInfoInBackupJson != null) {
                foreach (var playerInfoInBackup in playersInfoInBackupJson) {
                    playerInfoInBackup.PlayerStateInt = (int) PlayerState.ENDED_GAME;
                }
                PlayersInfoInJson = JsonConvert.SerializeObject(playersInfoInBackupJson);
            }
            EndDate = DateTools.DateToString(DateTime.Now);
            State = (int) MatchState.ENDED;
        }
    }
}
