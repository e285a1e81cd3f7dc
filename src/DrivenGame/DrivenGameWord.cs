/*
 * Holds a word with its starting square and the indices of letters played as jokers. It is built
 * from two text notations: one puts jokers in parentheses, the other writes them in lower case.
 * GetWord returns the stored word or its normalized form.
 */
using System.Collections.Generic;
using Board;
using Tools;

namespace DrivenGame {
    [System.Serializable]
    public class DrivenGameWord {
        public DrivenGameWord(string word, SquareMove startSquare, List<int> jokerIndices) {
            Word = word;
            StartingSquare = startSquare;
            JokerIndices = jokerIndices;
        }

        public virtual List<int> JokerIndices { get; }

        public virtual SquareMove StartingSquare { get; }

        protected virtual string Word { get; }

        public virtual string GetWord(bool withAccentuation) {
            return withAccentuation ? Word : TextTool.NormalizeWord(Word);
        }

        public override string ToString() {
            return Word + " / " + StartingSquare + " / " + string.Join(",", JokerIndices);
        }

        /// <summary>
        /// Each '(' marks a joker at its index and, when the bracket holds two letters, at the next
        /// index too, before both brackets are removed and the search repeats. "A(B)C" gives "ABC"
        /// with jokers [1], and "A(BC)D" gives "ABCD" with jokers [1, 2].
        /// </summary>
        public static DrivenGameWord BuildFromParenthesisJoker(string word, string position) {
            var wordWithAccentuation = TextTool.RemoveAccentuation(word);
            var jokerIndices = new List<int>();
            int openedParentIndex;
            do {
                openedParentIndex = wordWithAccentuation.IndexOf('(');
                if (openedParentIndex >= 0) {
                    jokerIndices.Add(openedParentIndex);
                    // Here openedParentIndex + 2 is ')' only for a one-letter bracket, and the
                    // search for the next '(' then runs on the shortened word, so later indices
                    // already match the word without brackets.
                    if (wordWithAccentuation[openedParentIndex + 2] != ')') {
                        jokerIndices.Add(openedParentIndex + 1);
                    }

                    wordWithAccentuation =
                        wordWithAccentuation.ReplaceFirstOccurrence("(", ""); // deleting first parenthesis
                    wordWithAccentuation = wordWithAccentuation.ReplaceFirstOccurrence(")", "");
                }
            } while (openedParentIndex > -1);

            var startSquare = SquareMove.ParseFromStringPosition(position.Replace(" ", ""));
            return new DrivenGameWord(wordWithAccentuation, startSquare, jokerIndices);
        }

        public static DrivenGameWord BuildFromLowerCaseJoker(string word, string position, int points) {
            var wordWithAccentuation = TextTool.RemoveAccentuation(word);
            var jokerIndices = new List<int>();
            // Indices are read from the word as given, before it is upper-cased, e.g. "aBc" gives
            // jokers [0, 2] and the word "ABC".
            for (var i = 0; i < word.Length; i++) {
                if (char.IsLower(word[i])) {
                    jokerIndices.Add(i);
                }
            }

            var startingSquare = SquareMove.ParseFromStringPosition(position);
            return new DrivenGameWord(wordWithAccentuation.ToUpper(), startingSquare, jokerIndices);
        }
    }
}
