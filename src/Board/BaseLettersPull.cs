using System;
using System.Collections.Generic;
using Tools;

namespace Board
{
    public static class BaseLettersPull
    {
        /// <summary>
        /// Full bag of 102 tiles, blanks as ' '; never changed after the static constructor, and
        /// callers get copies.
        /// </summary>
        private static readonly List<char> LettersPull;

        static BaseLettersPull()
        {
            LettersPull = new List<char>();
            for (var i = 0; i < 2; i++)
                LettersPull.Add(' ');
            for (var i = 0; i < 9; i++)
                LettersPull.Add('A');
            for (var i = 0; i < 15; i++)
                LettersPull.Add('E');
            for (var i = 0; i < 8; i++)
                LettersPull.Add('I');
            for (var i = 0; i < 6; i++)
                LettersPull.Add('N');
            for (var i = 0; i < 6; i++)
                LettersPull.Add('O');
            for (var i = 0; i < 6; i++)
                LettersPull.Add('R');
            for (var i = 0; i < 6; i++)
                LettersPull.Add('S');
            for (var i = 0; i < 6; i++)
                LettersPull.Add('T');
            for (var i = 0; i < 6; i++)
                LettersPull.Add('U');
            for (var i = 0; i < 5; i++)
                LettersPull.Add('L');
            for (var i = 0; i < 3; i++)
                LettersPull.Add('D');
            for (var i = 0; i < 3; i++)
                LettersPull.Add('M');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('G');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('B');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('C');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('P');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('F');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('H');
            for (var i = 0; i < 2; i++)
                LettersPull.Add('V');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('J');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('Q');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('K');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('W');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('X');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('Y');
            for (var i = 0; i < 1; i++)
                LettersPull.Add('Z');
        }

        /// <summary>
        /// A fresh copy on each access, so callers may change it freely.
        /// </summary>
        public static List<char> GetBase => new List<char>(LettersPull);

        /// <summary>
        /// Must agree with the counts in the static constructor; any other character trips the
        /// assertion and returns -1.
        /// </summary>
        public static int GetNumberOf(char letter)
        {
            switch (letter)
            {
                case ' ':
                    return 2;
                case 'A':
                    return 9;
                case 'B':
                    return 2;
                case 'C':
                    return 2;
                case 'D':
                    return 3;
                case 'E':
                    return 15;
                case 'F':
                    return 2;
                case 'G':
                    return 2;
                case 'H':
                    return 2;
                case 'I':
                    return 8;
                case 'J':
                    return 1;
                case 'K':
                    return 1;
                case 'L':
                    return 5;
                case 'M':
                    return 3;
                case 'N':
                    return 6;
                case 'O':
                    return 6;
                case 'P':
                    return 2;
                case 'Q':
                    return 1;
                case 'R':
                    return 6;
                case 'S':
                    return 6;
                case 'T':
                    return 6;
                case 'U':
                    return 6;
                case 'V':
                    return 2;
                case 'W':
                    return 1;
                case 'X':
                    return 1;
                case 'Y':
                    return 1;
                case 'Z':
                    return 1;
            }

            AssertTool.ShouldNotBeCalled();
            return -1;
        }

        public static List<char> GetLettersPull(Board board)
        {
            return GetLettersPull(board, Array.Empty<char>(), false);
        }

        public static List<char> GetLettersPull(Board board, HandLetters handLetters)
        {
            return GetLettersPull(board, handLetters.GetEnumerableLetters, false);
        }

        public static List<char> GetLettersPullSpecial(Board board, HandLetters baseHandLetters)
        {
            return GetLettersPull(board, baseHandLetters.GetEnumerableLetters, true);
        }

        /// <summary>
        /// Removes one tile per board letter and per extra letter; a letter not left in the bag is
        /// ignored by List.Remove. dontRemoveUserLetters is passed to the board unchanged.
        /// </summary>
        public static List<char> GetLettersPull(Board board, IEnumerable<char> additionalLetters, bool dontRemoveUserLetters)
        {
            List<char> pullLetter = new List<char>(LettersPull);
            board.RemoveExistingLettersFromList(pullLetter, dontRemoveUserLetters);
            foreach (char l in additionalLetters)
            {
                pullLetter.Remove(l);
            }
            return pullLetter;
        }

        public static List<char> GetLettersPull(Board board, IEnumerable<char> additionalLetters)
        {
            List<char> pullLetter = new List<char>(LettersPull);
            board.RemoveExistingLettersFromList(pullLetter, false);
            foreach (char l in additionalLetters)
            {
                pullLetter.Remove(l);
            }
            return pullLetter;
        }
    }
}
