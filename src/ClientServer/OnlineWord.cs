/*
 * Represents a word played on the board in the form exchanged with the server: the letters, the
 * starting square with its direction, the score, the positions played by jokers and a flag. It
 * converts from the local NewWord type and from the server's compact string form, and back to
 * NewWord. Given the indices already on the board, it reports which letters came from the hand.
 */
using Board;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;

namespace ClientServer
{
    [Serializable]
    public class OnlineWord : IWord
    {
        public OnlineWord(string word, SquareMove startSquare, int points, List<int> jokerIndices, bool isScrabble)
        {
            this.Word = word;
            this.StartingSquare = startSquare;
            this.Points = points;
            this.JokerIndices = jokerIndices;
            this.IsScrabble = isScrabble;
        }

        /// <summary>
        /// Null maps to null; '?' in the word becomes a space, and the joker indices are copied
        /// into a new list.
        /// </summary>
        public static OnlineWord BuildFromWord(NewWord word)
        {
            return word == null
                ? null
                : new OnlineWord(word.Word.Replace('?', ' '), new SquareMove(word.StartingSquare), word.Points,
                new List<int>(word.JokerIndices), word.IsScrabble);
        }

        [JsonProperty("points")]
        public int Points { get; set; }

        [JsonProperty("word")]
        public string Word { get; set; }

        [JsonProperty("starting_square")]
        public SquareMove StartingSquare { get; set; }

        [JsonProperty("joker_indices")]
        public List<int> JokerIndices { get; set; }

        [JsonProperty("is_scrabble")]
        public bool IsScrabble { get; set; }

        [JsonIgnore]
        public bool ContainsJoker { get => JokerIndices.Any(); }

        /// <summary>
        /// True when at least one joker index is not among the indices already on the board,
        /// meaning a joker was laid by this move.
        /// </summary>
        public bool DidUseJoker(List<int> lettersOnBoardYetIndices)
        {
            return JokerIndices.Any() && JokerIndices.Any(jokerIndex => !lettersOnBoardYetIndices.Contains(jokerIndex));
        }

        [JsonIgnore]
        public List<int> JokerReplacementLettersIndices
        {
            get { return JokerIndices; }
        }

        /// <summary>
        /// Yields the letters at joker positions that were newly placed; for word "CHAT" with joker
        /// index 2 and nothing on the board yet, this yields 'A'.
        /// </summary>
        public IEnumerable<char> GetUsedJokerReplacementLetters(List<int> lettersOnBoardYetIndices)
        {
            return JokerIndices.Where(jokerIndex => !lettersOnBoardYetIndices.Contains(jokerIndex))
                               .Select(jokerIndex => Word[jokerIndex]);
        }

        [JsonIgnore]
        public string PositionString { get => StartingSquare.ToString(); }

        /// <summary>
        /// Keeps letters that are neither jokers nor already on the board, then filters them with
        /// LettersHelper.IsExpensiveLetter.
        /// </summary>
        public IEnumerable<char> GetExpensiveLettersFromHand(List<int> lettersOnBoardYetIndices)
        {
            return Word.Where((letter, index) => !JokerIndices.Contains(index) && !lettersOnBoardYetIndices.Contains(index))
                       .Where(LettersHelper.IsExpensiveLetter);
        }

        public NewWord BuildNewWord(int usedFromHandsLettersNumber, List<int> lettersOnBoardYetIndices)
        {
            return new NewWord(Word, StartingSquare, Points, JokerIndices, usedFromHandsLettersNumber,
                               lettersOnBoardYetIndices);
        }

        /// <summary>
        /// Lower-case letters mark jokers: "CHaT" gives joker index 2 and the stored word "CHAT";
        /// the position string is parsed into the starting square.
        /// </summary>
        public static OnlineWord BuildFromServerInfo(string word, string position, int score, bool isScrabble)
        {
            var jokerIndices = new List<int>();
            for (int i = 0; i < word.Length; i++)
            {
                if (char.IsLower(word[i]))
                {
                    jokerIndices.Add(i);
                }
            }

            var startingSquare = SquareMove.ParseFromStringPosition(position);
            return new OnlineWord(word.ToUpper(), startingSquare, score, jokerIndices, isScrabble);
        }

        public override string ToString()
        {
            return $"{Word}, {StartingSquare}, {TextTool.HandlePlural(Points, "pt")}";
        }

        [JsonIgnore]
        public int StartIndexInRowOrCol { get => StartingSquare.IndexInRowOrCol; }

        /// <summary>
        /// Index along the line of the word's last letter: a word of 5 letters starting at index 4
        /// ends at 8.
        /// </summary>
        [JsonIgnore]
        public int LastIndexInRowOrCol { get => StartIndexInRowOrCol + Word.Length - 1; }

        [JsonIgnore]
        public SquareMove LastSquare
        {
            // A horizontal word keeps the starting line and moves the column to the last index; a
            // vertical one keeps the column and moves the line.
            get
            {
                int lastIndex = LastIndexInRowOrCol;

                var line = Direction == Direction.HORIZONTAL ? StartingSquare.LineIndex : lastIndex;
                var col = Direction == Direction.HORIZONTAL ? lastIndex : StartingSquare.ColIndex;
                return new SquareMove(line, col, Direction);
            }
        }

        [JsonIgnore]
        public Direction Direction { get => StartingSquare.Direction; }
    }
}
