/*
 * Holds the letter rules for a game: letters drawn, the maximum letters played per move, and the
 * bonus values, all three serialized. Display names are derived from the two counts, and Parse
 * inverts that by trying count pairs in a fixed range until a name matches. Equality compares the
 * counts and the bonus values, with a bonus limit of either the played-letter maximum or 10.
 * IsCustom tests the settings against each mode shown in the picker, and the static text helpers
 * combine the display name with a joker flag.
 */
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using ScrabbleBonusValues = TalreLia.utils.ScrabbleBonusValues;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using System;

namespace Game
{
    [Serializable]
    public class GameSettings
    {

        public GameSettings(int pulledLettersNumber, int maxPlayedLettersNumber, ScrabbleBonusValues scrabbleBonusValues)
        {
            PulledLettersNumber = pulledLettersNumber;
            MaxPlayedLettersNumber = maxPlayedLettersNumber;
            ScrabbleBonusValues = scrabbleBonusValues;
        }

        /// <summary>
        /// Builds a new 7/7 instance with all default bonuses on each access. DefaultBattleValue
        /// and DefaultClassicValue return that same value.
        /// </summary>
        [JsonIgnore] public static GameSettings DefaultValue => new GameSettings(7, 7, ScrabbleBonusValues.DefaultAllBonusValue);

        [JsonIgnore] public static GameSettings DefaultBattleValue => DefaultValue;

        [JsonIgnore] public static GameSettings DefaultClassicValue => DefaultValue;

        /// <summary>
        /// Ignores this instance and returns the settings OnlineBotHelper gives for the bot.
        /// </summary>
        public GameSettings BuildBotValue(bool isLocal, int botLevel)
        {
            return ClientServer.OnlineBotHelper.GetBotGameSettings(isLocal, botLevel);
        }

        [JsonProperty("pulled_letters_number")] public int PulledLettersNumber { get; set; }

        [JsonProperty("max_played_letters_number")] public int MaxPlayedLettersNumber { get; set; }

        [JsonProperty("scrabble_bonus_values")] public ScrabbleBonusValues ScrabbleBonusValues { get; set; }

        /// <summary>
        /// Checks only the two counts, so a 7/7 game with changed bonus values still counts as
        /// normal.
        /// </summary>
        [JsonIgnore] public bool IsNormalGame => PulledLettersNumber == 7 && MaxPlayedLettersNumber == 7;

        [JsonIgnore] public string BonusText => ScrabbleBonusValues.GetBonusText(MaxPlayedLettersNumber);

        /// <summary>
        /// Uses Equals(o), which passes 10 as the bonus limit, and the presets carry
        /// DefaultAllBonusValue. So any difference in bonus values under that comparison makes the
        /// settings custom.
        /// </summary>
        [JsonIgnore]
        public bool IsCustom
        {
            get
            {
                foreach (GameMode gameMode in Modal.GameSettingsPickerLayout.DisplayedGameModeValues)
                    if (ConvertFromGameMode(gameMode).Equals(this))
                        return false;
                return true;
            }
        }

        public static GameSettings ConvertFromGameMode(GameMode gameMode)
        {
            ScrabbleBonusValues scrabbleBonusValues = ScrabbleBonusValues.DefaultAllBonusValue;
            int pulledLettersNumber = GameModeHelper.GetPulledLettersNumber(gameMode);
            int maxPlayedLettersNumber = GameModeHelper.GetMaxPlayedLettersNumber(gameMode);

            return new GameSettings(pulledLettersNumber, maxPlayedLettersNumber, scrabbleBonusValues);
        }

        /// <summary>
        /// Examples: 7/7 gives "Normal", or "Normale" when feminine. Drawing 8 and playing 8 gives
        /// "7 et 8" ("7&amp;8" when compact), because equal counts print the drawn number minus one
        /// first. Drawing 8 and playing 7 gives "7 sur 8" ("7/8" when compact).
        /// </summary>
        public string GetDisplayName(bool compact = false, bool feminine = false)
        {
            if (IsNormalGame)
                return "Normal" + (feminine ? "e" : "");
            return (PulledLettersNumber == MaxPlayedLettersNumber ? (PulledLettersNumber - 1) + (compact ? "&" : " et ") : MaxPlayedLettersNumber + (compact ? "/" : " sur ")) + PulledLettersNumber;
        }

        public override string ToString()
        {
            // The order is played maximum, then drawn count, then bonus values.
            return MaxPlayedLettersNumber + "|" + PulledLettersNumber + "|" + ScrabbleBonusValues;
        }

        /// <summary>
        /// With compareOnlyAvailableBonuses set, the bonus comparison receives
        /// MaxPlayedLettersNumber as its limit; otherwise it receives 10.
        /// </summary>
        public bool Equals(object o, bool compareOnlyAvailableBonuses)
        {
            if (this == o) return true;

            if (o == null || GetType() != o.GetType()) return false;

            GameSettings that = (GameSettings) o;

            if (PulledLettersNumber != that.PulledLettersNumber) return false;
            if (MaxPlayedLettersNumber != that.MaxPlayedLettersNumber) return false;
            if (!ScrabbleBonusValues.Equals(that.ScrabbleBonusValues, compareOnlyAvailableBonuses ? MaxPlayedLettersNumber : 10)) return false;

            return true;
        }

        public override bool Equals(object o)
        {
            return Equals(o, false);
        }

        /// <summary>
        /// Combines all three fields with a multiplier of 31.
        /// </summary>
        public override int GetHashCode()
        {
            int result = PulledLettersNumber.GetHashCode();
            result = 31 * result + MaxPlayedLettersNumber.GetHashCode();
            result = 31 * result + ScrabbleBonusValues.GetHashCode();
            return result;
        }

        /// <summary>
        /// Tries drawn counts 7 to 15, and played counts 7 up to the drawn count, comparing the
        /// non-compact, masculine display name. The first match is returned, with the given bonus
        /// values. Examples: "7 sur 8" gives 8 drawn and 7 played; "Normal" gives 7/7; "Normale"
        /// gives null.
        /// </summary>
        public static GameSettings Parse(string gameModeString, ScrabbleBonusValues scrabbleBonusValues)
        {
            for (int pulledNb = 7; pulledNb <= 15; pulledNb++)
                for (int playedNb = 7; playedNb <= pulledNb; playedNb++)
                {
                    GameSettings gameMode = new GameSettings(pulledNb, playedNb, scrabbleBonusValues);
                    if (gameMode.GetDisplayName().Equals(gameModeString)) return gameMode;
                }

            return null;
        }

        /// <summary>
        /// The bools are combined with non-short-circuit operators. Examples with defaults: normal
        /// with joker gives "Joker"; normal without joker gives "Normale"; 8 drawn and 7 played
        /// with joker gives "7 sur 8 Joker".
        /// </summary>
        public static string GetGameModeCompleteDisplayText(GameSettings gameSettings, bool isJokerGame, bool compact = false, bool feminine = true)
        {
            string space = !gameSettings.IsNormalGame & isJokerGame ? " " : "";
            return (gameSettings.IsNormalGame & isJokerGame ? "" : gameSettings.GetDisplayName(compact, feminine)) + space + (isJokerGame ? "Joker" : "");
        }
        
        /// <summary>
        /// Gives the same text as GetGameModeCompleteDisplayText for the same flags and settings,
        /// but takes the parameters in a different order and has no defaults.
        /// </summary>
        public static string GetCompleteGameModeDisplayName(bool compact, bool feminine, GameSettings gameSettings, bool isJokerGame)
        {
            string str = GameSettings.DefaultValue.GetDisplayName(compact, feminine);
            bool normalGameSettings = gameSettings.IsNormalGame;
            
            if (!normalGameSettings | isJokerGame)
            {
                string space = !normalGameSettings & isJokerGame ? " " : "";
                str = (!normalGameSettings ? gameSettings.GetDisplayName(compact, feminine) : "") + space + (isJokerGame ? "Joker" : "");
            }

            return str;
        }
    }
}
