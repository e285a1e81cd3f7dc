using System.Collections.Generic;

namespace Board
{
    /// <summary>
    /// French letter values and the classic 15x15 premium squares. Jokers (' ' or '?') and any
    /// character outside A–Z are worth 0.
    /// </summary>
    public static class Points
    {
        public enum BoardCaseBonus
        {
            NONE,
            DOUBLE_LETTER,
            TRIPLE_LETTER,
            DOUBLE_WORD,
            TRIPLE_WORD
        }

        //                                  A  B  C  D  E  F  G  H  I  J  K   L  M  N  O  P  Q  R  S  T  U  V  W   X   Y   Z
        private static readonly int[] LetterValues = { 1, 3, 3, 2, 1, 4, 2, 4, 1, 8, 10, 1, 2, 1, 1, 3, 8, 1, 1, 1, 1, 4, 10, 10, 10, 10 };

        /// <summary>
        /// One string per line: 'T' triple word, 'D' double word (the centre star is one), 't' triple
        /// letter, 'd' double letter, '.' no bonus.
        /// </summary>
        private static readonly string[] BonusLayout =
        {
            "T..d...T...d..T",
            ".D...t...t...D.",
            "..D...d.d...D..",
            "d..D...d...D..d",
            "....D.....D....",
            ".t...t...t...t.",
            "..d...d.d...d..",
            "T..d...D...d..T",
            "..d...d.d...d..",
            ".t...t...t...t.",
            "....D.....D....",
            "d..D...d...D..d",
            "..D...d.d...D..",
            ".D...t...t...D.",
            "T..d...T...d..T"
        };

        public static int GetLetterPoints(char letter)
        {
            return letter >= 'A' && letter <= 'Z' ? LetterValues[letter - 'A'] : 0;
        }

        /// <summary>
        /// The letter's value times the letter bonus of the square.
        /// </summary>
        public static int GetLetterPoints(char letter, Square square)
        {
            int points = GetLetterPoints(letter);
            switch (GetBonusAt(square))
            {
                case BoardCaseBonus.DOUBLE_LETTER:
                    return points * 2;
                case BoardCaseBonus.TRIPLE_LETTER:
                    return points * 3;
                default:
                    return points;
            }
        }

        public static int GetBonusWordMultiplierAt(Square square)
        {
            switch (GetBonusAt(square))
            {
                case BoardCaseBonus.DOUBLE_WORD:
                    return 2;
                case BoardCaseBonus.TRIPLE_WORD:
                    return 3;
                default:
                    return 1;
            }
        }

        public static BoardCaseBonus GetBonusAt(Square square)
        {
            return GetBonusAt(square.LineIndex, square.ColIndex);
        }

        /// <summary>
        /// Squares off the board have no bonus, so neighbours of edge squares can be asked for.
        /// </summary>
        public static BoardCaseBonus GetBonusAt(int lineIndex, int colIndex)
        {
            if (lineIndex < 0 || lineIndex >= BonusLayout.Length || colIndex < 0 || colIndex >= BonusLayout[lineIndex].Length)
            {
                return BoardCaseBonus.NONE;
            }

            switch (BonusLayout[lineIndex][colIndex])
            {
                case 'T':
                    return BoardCaseBonus.TRIPLE_WORD;
                case 'D':
                    return BoardCaseBonus.DOUBLE_WORD;
                case 't':
                    return BoardCaseBonus.TRIPLE_LETTER;
                case 'd':
                    return BoardCaseBonus.DOUBLE_LETTER;
                default:
                    return BoardCaseBonus.NONE;
            }
        }

        /// <summary>
        /// Plain points of the letters already in a cross word: every letter but the one at
        /// newCharIndex (the empty square) and the jokers.
        /// </summary>
        public static int GetWordPartialPoints(string word, int newCharIndex, ICollection<int> jokerIndices)
        {
            int points = 0;
            for (int i = 0; i < word.Length; i++)
            {
                if (i != newCharIndex && (jokerIndices == null || !jokerIndices.Contains(i)))
                {
                    points += GetLetterPoints(word[i]);
                }
            }

            return points;
        }

        /// <summary>
        /// Score of the cross word made by laying letter on square: the partial points already on
        /// the board plus the laid letter with its letter bonus, times the square's word bonus.
        /// </summary>
        public static int ComputeOrthogScore(char letter, Square square, int baseOrthogScore)
        {
            return (baseOrthogScore + GetLetterPoints(letter, square)) * GetBonusWordMultiplierAt(square);
        }
    }
}
