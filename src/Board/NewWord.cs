/*
 * Describes one placed word: its letters, start square and direction, points, joker positions, the
 * positions reusing tiles already on the board, and how many tiles came from the hand. Derived
 * properties combine JokerIndices with LettersOnBoardYetIndices, so a joker counts as newly played
 * only where no board tile already sits. The class also orders candidates for sorting and compares
 * words with or without score and position. It checks its board-position data against a Board and
 * can swap jokers for real tiles still left in the pull, reporting the result as a French message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Modal;
using Newtonsoft.Json;
using Tools;
using Utils;

namespace Board {

    // This class is used to transmit a word proposal between client and server for a specific move.

    [Serializable]
    public sealed class NewWord : IWord, IComparable<NewWord> {
        public NewWord() {
        }

        public NewWord(string word, SquareMove startSquare, int points, List<int> jokerIndices, int usedFromHandsLettersNumber, List<int> lettersOnBoardYetIndices) {
            Word = word;
            StartingSquare = startSquare;
            Points = points;
            JokerIndices = jokerIndices;
            UsedFromHandLettersNumber = usedFromHandsLettersNumber;
            LettersOnBoardYetIndices = lettersOnBoardYetIndices;
        }

        /// <summary>
        /// The square and both index lists become new objects, so later changes to the copy don't
        /// reach the source; the derived constructors below all start from this copy.
        /// </summary>
        public NewWord(NewWord word) : this(word.Word, new SquareMove(word.StartingSquare), word.Points, new List<int>(word.JokerIndices), word.UsedFromHandLettersNumber, new List<int>(word.LettersOnBoardYetIndices)) {
        }

        public NewWord(NewWord word, SquareMove startingSquare) : this(word) {
            StartingSquare = startingSquare;
        }

        public NewWord(NewWord word, List<int> jokerIndices, int points) : this(word) {
            JokerIndices = new List<int>(jokerIndices);
            Points = points;
        }

        public NewWord(NewWord word, int points) : this(word) {
            Points = points;
        }

        [JsonProperty("points")]
        public int Points { get; set; }

        [JsonProperty("word")]
        public string Word { get; set; }

        [JsonIgnore]
        public string WordWithLowerCaseJoker => GetWordWithLowerCaseJoker(this);

        /// <summary>
        /// Lowercases each newly placed joker letter. Example: "CHAT" with a joker at index 2 gives
        /// "CHaT".
        /// </summary>
        public static string GetWordWithLowerCaseJoker(IWord word) {
            StringBuilder builder = new StringBuilder(word.Word);
            foreach (int jokerIndex in word.JokerReplacementLettersIndices) {
                char c = char.ToLower(word.Word[jokerIndex]);
                builder[jokerIndex] = c;
            }
            return builder.ToString();
        }

        [JsonProperty("square")]
        public SquareMove StartingSquare { get; set; }

        [JsonProperty("joker_indices")]
        public List<int> JokerIndices { get; set; }

        [JsonProperty("user_hand_letter_number")]
        public int UsedFromHandLettersNumber { get; set; }

        [JsonProperty("letters_on_board_yet_indices")]
        public List<int> LettersOnBoardYetIndices { get; set; }

        [JsonIgnore]
        public Direction Direction => StartingSquare.Direction;

        [JsonIgnore]
        public int StartIndexInRowOrCol => StartingSquare.IndexInRowOrCol;

        /// <summary>
        /// Example: a five-letter word starting at index 3 ends at index 7.
        /// </summary>
        [JsonIgnore]
        public int LastIndexInRowOrCol => StartIndexInRowOrCol + Word.Length - 1;

        [JsonIgnore]
        public string PositionString => StartingSquare.ToString();

        /// <summary>
        /// Swaps the line and column indices into a new horizontal square on a copy, leaving this
        /// word unchanged.
        /// </summary>
        [JsonIgnore]
        public NewWord ConvertedToHorizontal => new NewWord(this) {
            StartingSquare = new SquareMove(StartingSquare.ColIndex, StartingSquare.LineIndex, Direction.HORIZONTAL)
        };

        [JsonIgnore]
        public List<char> JokerReplacementLetters {
            get {
                List<char> joker_replacement_letters = new List<char>();
                foreach (int jokerReplacementLetterIndex in JokerReplacementLettersIndices) {
                    joker_replacement_letters.Add(Word[jokerReplacementLetterIndex]);
                }
                return joker_replacement_letters;
            }
        }

        /// <summary>
        /// Keeps the joker positions that aren't in LettersOnBoardYetIndices, in JokerIndices
        /// order. It builds a new list on each read, so callers may modify JokerIndices while
        /// iterating over it.
        /// </summary>
        [JsonIgnore]
        public List<int> JokerReplacementLettersIndices {
            get {
                List<int> joker_letters = new List<int>();
                foreach (int joker_index in JokerIndices) {
                    if (!LettersOnBoardYetIndices.Contains(joker_index)) {
                        joker_letters.Add(joker_index);
                    }
                }
                return joker_letters;
            }
        }

        [JsonIgnore]
        public SquareMove LastSquare {
            get {
                int last_index = LastIndexInRowOrCol;
                int row_index = Direction == Direction.HORIZONTAL ? StartingSquare.LineIndex : last_index;
                int col_index = Direction == Direction.HORIZONTAL ? last_index : StartingSquare.ColIndex;
                return new SquareMove(row_index, col_index, Direction);
            }
        }

        [JsonIgnore]
        public char LastChar => Word[Word.Length - 1];

        /// <summary>
        /// Counts only tiles taken from the hand, so letters reused from the board don't help reach
        /// seven.
        /// </summary>
        [JsonIgnore]
        public bool IsScrabble => UsedFromHandLettersNumber >= 7;

        #region Sort

        /// <summary>
        /// Sorts higher points first, then fewer jokers, more hand tiles, ordinal word, start
        /// square, and finally joker positions pair by pair. Example: 20 points against 15 gives 15
        /// - 20 = -5, so this word sorts first. The last step sorts both JokerIndices lists in
        /// place; their lengths are equal there because the joker counts already matched.
        /// </summary>
        public int CompareTo(NewWord other) {
            int compare_result = other.Points - Points; // By decreasing order
            if (compare_result == 0) {
                compare_result = JokerIndices.Count - other.JokerIndices.Count;
                if (compare_result == 0) {
                    compare_result = other.UsedFromHandLettersNumber - UsedFromHandLettersNumber;
                    if (compare_result == 0) {
                        compare_result = string.Compare(Word, other.Word, StringComparison.Ordinal);
                        if (compare_result == 0) {
                            compare_result = StartingSquare.CompareTo(other.StartingSquare);
                            if (compare_result == 0) {
                                JokerIndices.Sort();
                                other.JokerIndices.Sort();
                                for (int joker_index = 0; joker_index < JokerIndices.Count && compare_result == 0; compare_result = JokerIndices[joker_index] - other.JokerIndices[joker_index], joker_index++) {
                                }
                            }
                        }
                    }
                }
            }
            return compare_result;
        }

        #endregion

        #region Constructor methods

        /// <summary>
        /// Unlike the copy constructor, this assigns the square and both lists by reference, so
        /// this word and userWord share them afterwards.
        /// </summary>
        public void Init(NewWord userWord) {
            Word = userWord.Word;
            StartingSquare = userWord.StartingSquare;
            Points = userWord.Points;
            JokerIndices = userWord.JokerIndices;
            UsedFromHandLettersNumber = userWord.UsedFromHandLettersNumber;
            LettersOnBoardYetIndices = userWord.LettersOnBoardYetIndices;
        }

        #endregion

        #region Methods

        public string ToStringDecorated() {
            return Word + " (" + Points + " pts)";
        }

        internal bool IsJokerAt(int letterIndex) {
            return JokerIndices.Contains(letterIndex);
        }

        [JsonIgnore]
        public bool ContainsJoker => JokerReplacementLettersIndices.Count > 0;

        /// <summary>
        /// Checks only for a '?' character in Word and does not consult JokerIndices.
        /// </summary>
        public bool ContainsNotSetJoker() {
            return Word.Contains('?');
        }

        #endregion

        #region Equals and hashcode

        public override bool Equals(object o) {
            return Equals(o, false);
        }

        /// <summary>
        /// With ignoreScoreAndPosition set, Points and StartingSquare are skipped, but the
        /// hand-tile count, Word and JokerIndices (compared in order) must still match.
        /// LettersOnBoardYetIndices is never compared.
        /// </summary>
        public bool Equals(object o, bool ignoreScoreAndPosition) {
            if (this == o) {
                return true;
            }
            if (o == null || GetType() != o.GetType()) {
                return false;
            }
            NewWord newWord = (NewWord) o;
            if (!ignoreScoreAndPosition && Points != newWord.Points) {
                return false;
            }
            if (UsedFromHandLettersNumber != newWord.UsedFromHandLettersNumber) {
                return false;
            }
            if (!Word.Equals(newWord.Word)) {
                return false;
            }
            if (!ignoreScoreAndPosition && !StartingSquare.Equals(newWord.StartingSquare)) {
                return false;
            }
            return JokerIndices.SequenceEqual(newWord.JokerIndices);
        }

        public override int GetHashCode() {
            int result = Word.GetHashCode();
            result = 31 * result + StartingSquare.GetHashCode();
            result = 31 * result + Points;
            // List hash is built from its contents in order; the hash also includes points and
            // square, which Equals can skip.
            result = 31 * result + JokerIndices.Aggregate(0, (hash, index) => 31 * hash + index);
            result = 31 * result + UsedFromHandLettersNumber;
            return result;
        }

        public string ToDebugString() {
            return Word + " / " + StartingSquare + " / " + string.Join(",", JokerIndices) + " / " + Points + " pts / " + UsedFromHandLettersNumber + " used";
        }

        #endregion

        /// <summary>
        /// Builds a French message from two lists: the replaced positions and the new jokers still
        /// left afterwards. Example: one replaced and one left gives the one-of-two-not-replaced
        /// message, while none replaced and none left gives null.
        /// </summary>
        private string GetJokerReplacedText(IReadOnlyList<int> replacedJokerIndices) {
            if (replacedJokerIndices != null) {
                if (replacedJokerIndices.Count == 2) {
                    return "Les jokers ont été remplacés";
                }
                List<int> remainingJokerIndices = JokerReplacementLettersIndices;
                if (replacedJokerIndices.Count == 1) {
                    if (remainingJokerIndices.Count == 1) {
                        return "Un des deux jokers n'a pas pu être remplacé";
                    }
                    return "Le joker '" + Word[replacedJokerIndices[0]] + "' a été remplacé";
                }
                if (remainingJokerIndices.Count == 2) {
                    return "Aucun des deux jokers n'a pu être remplacé";
                }
                if (remainingJokerIndices.Count == 1) {
                    return "Le joker '" + Word[remainingJokerIndices[0]] + "' n'a pas pu être remplacé";
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps each newly placed joker letter in parentheses and merges neighbouring ones.
        /// Example: "CHAT" with jokers at 1 and 2 becomes "C(H)(A)T" and then "C(HA)T".
        /// </summary>
        [JsonIgnore]
        public string JokerParenthesisWord {
            get {
                string jokerParenthesisWord = Word;
                // Read it from last to first to keep indices valid while writing parenthesis
                for (int jokerIndex = JokerReplacementLettersIndices.Count - 1; jokerIndex >= 0; jokerIndex--) {
                    int jokerReplacementLettersIndex = JokerReplacementLettersIndices[jokerIndex];
                    jokerParenthesisWord = jokerParenthesisWord.Substring(0, jokerReplacementLettersIndex) + "(" + jokerParenthesisWord[jokerReplacementLettersIndex] + ")" + jokerParenthesisWord.Substring(jokerReplacementLettersIndex + 1);
                }
                jokerParenthesisWord = jokerParenthesisWord.Replace(")(", "");
                return jokerParenthesisWord;
            }
        }

        /// <summary>
        /// Lists the tiles taken from the hand in word order, skipping board positions and giving
        /// the joker space for each joker position.
        /// </summary>
        [JsonIgnore]
        public List<char> HandLettersUsed {
            get {
                List<char> result = new List<char>();
                for (int wordIndex = 0; wordIndex < Word.Length; wordIndex++) {
                    if (!LettersOnBoardYetIndices.Contains(wordIndex)) {
                        result.Add(IsJokerAt(wordIndex) ? ' ' : Word[wordIndex]);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// First checks that board-tile and hand-tile counts add up to the word length. It then
        /// walks the squares from the start, requiring each occupied square to be listed as on
        /// board and each free square not to be. The first mismatch stops the walk and is reported
        /// through LogError; nothing is returned or changed.
        /// </summary>
        public void CheckLettersOnBoardYet(Board board) {
            SquareMove iteratedSquare = new SquareMove(StartingSquare);
            string errorMessage = null;
            if (LettersOnBoardYetIndices.Count + UsedFromHandLettersNumber != Word.Length) {
                errorMessage = "letters_on_board_yet_used_from_hand_diff";
            } else {
                for (int letterIndex = 0; letterIndex < Word.Length; letterIndex++) {
                    if (!board.IsFree(iteratedSquare) && !LettersOnBoardYetIndices.Contains(letterIndex)) {
                        errorMessage = "not_free_tile_not_contained";
                        break;
                    }
                    if (board.IsFree(iteratedSquare) && LettersOnBoardYetIndices.Contains(letterIndex)) {
                        errorMessage = "free_tile_contained";
                        break;
                    }
                    iteratedSquare.GoNext();
                }
            }
            if (errorMessage != null) {
                LogError(errorMessage, ToDebugString(), LettersOnBoardYetIndices.ToString());
            }
        }

		/// <summary>
		/// Shows a toast with the message and debug text, then writes the same text plus the
		/// on-board string to the log.
		/// </summary>
		private static void LogError(string finalErrorMessage, string debugString, string lettersOnBoardYet) {
			ToastManagerLocator.Get().ShowToast(finalErrorMessage + " / " + debugString, false, false, false, null);
			Logger.Log(finalErrorMessage + ": " + debugString + " / " + lettersOnBoardYet);
		}

		/// <summary>
		/// Gets the pull from BaseLettersPull, including the hand when one is given. For each new
		/// joker whose letter is still in the pull, it turns that position into a normal letter and
		/// consumes one copy, so two jokers standing for the same letter need two copies. Points
		/// are left as they were. Removing from JokerIndices inside the loop works because the
		/// property returns a separate list.
		/// </summary>
		public string TryReplaceJokerLetter(Board board, HandLetters handLetters = null) {
            List<char> letters_pull = handLetters == null ? BaseLettersPull.GetLettersPull(board) : BaseLettersPull.GetLettersPull(board, handLetters);
            List<int> replacedJokerIndices = new List<int>();
            foreach (int jokerReplacementLettersIndex in JokerReplacementLettersIndices) {
                if (letters_pull.Contains(Word[jokerReplacementLettersIndex])) {
                    replacedJokerIndices.Add(jokerReplacementLettersIndex);
                    JokerIndices.Remove(jokerReplacementLettersIndex);
                    letters_pull.Remove(Word[jokerReplacementLettersIndex]);
                }
            }
            return GetJokerReplacedText(replacedJokerIndices);
        }

    }

}
