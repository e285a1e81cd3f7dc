using System;
using Newtonsoft.Json;
using Utils;

namespace ServerBackup
{
    /// <summary>
    /// One played round as saved by the server.
    /// </summary>
    [Serializable]
    public class GameRoundInBackupJson
    {
        /// <summary>
        /// Numbering fixed by the server data. Rightly and wrongly contested both map to CONTESTED,
        /// so the distinction is lost.
        /// </summary>
        private enum ContestStateIn
        {
            CANT_BE_CONTESTED = 0, // Means word validated, or just not played if no one has played during this round
            CAN_BE_CONTESTED = 1, // Means word is only valid in a lower case dictionary or valid in no dictionary
            RIGHTLY_CONTESTED = 2, // Means word is to be changed from validated to invalid
            WRONGLY_CONTESTED = 3, // Means word is to be canceled from the game
            NOT_CONTESTED = 4  // Means word is validated, can be contested, but hasn't been
        }
        
        /// <summary>
        /// Json.NET binds these parameters to properties by name, so renaming a parameter or a
        /// property can silently leave a field at its default.
        /// </summary>
        [JsonConstructor]
        public GameRoundInBackupJson(int playerIndex, string startDate, string handLetters, 
            string switchedLetters, int contestStateInt, string word, string position, 
            int score, bool isScrabble, int timeMs, int[] lettersOnBoardYetIndices, 
            string[] invalidWords, bool hasTimeExpired, bool additionalMinuteTriggered)
        {
            PlayerIndex = playerIndex;
            StartDate = startDate;
            HandLetters = handLetters;
            SwitchedLetters = switchedLetters;
            ContestStateInt = contestStateInt;
            Word = word;
            Position = position;
            Score = score;
            IsScrabble = isScrabble;
            TimeMs = timeMs;
            LettersOnBoardYetIndices = lettersOnBoardYetIndices;
            InvalidWords = invalidWords;
            HasTimeExpired = hasTimeExpired;
            AdditionalMinuteTriggered = additionalMinuteTriggered;
        }
        
        [JsonProperty("index_joueur")] public int PlayerIndex { get; set; }
        [JsonProperty("debut")] public string StartDate { get; set; }
        [JsonProperty("chevalet")] public string HandLetters { get; set; }   // 9 characters, "" means no letters (can't play)
        [JsonProperty("echange")] public string SwitchedLetters { get; set; }
        [JsonProperty("conteste")] public int ContestStateInt { get; set; }  // ContestState int version
        /// <summary>
        /// An unknown stored value throws only when this property is read, not during
        /// deserialization.
        /// </summary>
        [JsonIgnore] public ContestState ContestState
        {
            get
            {
                switch ((ContestStateIn)ContestStateInt)
                {
                    case ContestStateIn.CANT_BE_CONTESTED:
                        return ContestState.CANT_BE_CONTESTED;
                    case ContestStateIn.CAN_BE_CONTESTED:
                        return ContestState.CAN_BE_CONTESTED;
                    case ContestStateIn.RIGHTLY_CONTESTED:
                    case ContestStateIn.WRONGLY_CONTESTED:
                        return ContestState.CONTESTED;
                    case ContestStateIn.NOT_CONTESTED:
                        return ContestState.NOT_CONTESTED;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        [JsonProperty("mot")] public string Word { get; set; }
        [JsonProperty("ref")] public string Position { get; set; }   // "-" if no word played that round, else like "7J+"
        [JsonProperty("score")] public int Score { get; set; }       // 0 if no word played that round
        [JsonProperty("scrabble")] public bool IsScrabble { get; set; } // False if no word played that round
        [JsonProperty("temps")] public int TimeMs { get; set; }         // 0 if no one has finished this round
        [JsonProperty("appuis")] public int[] LettersOnBoardYetIndices { get; set; }  // Empty array if no word played during this round
        [JsonProperty("invalide")] public string[] InvalidWords { get; set; }      // Empty array at the beginning of the round
        [JsonProperty("minute_additionnelle")] public bool AdditionalMinuteTriggered { get; set; }   // MUST be negative always during play
        [JsonProperty("temps_expire")] public bool HasTimeExpired { get; set; } // MUST be negative always during play
    }
}
