/*
 * Builds one fixed multiset of tile characters, with a space standing for the joker, and derives
 * remaining-letter pools from it. The static constructor fills the shared list once from
 * per-letter counts in Constants. GetBase and every GetLettersPull overload hand out a fresh copy,
 * so callers can change their list without touching the shared one. A pool is made by copying the
 * base, letting the board strike out the letters it already holds, and then removing one
 * occurrence for each extra letter given. GetNumberOf returns the same per-letter count the
 * constructor used.
 */
using System;
using System.Collections.Generic;
using Tools;
using Utils;

namespace Board
{
    public static class BaseLettersPull
    {
        /// <summary>
        /// Only read after the static constructor and only ever copied, never returned, so it keeps
        /// the full set for the life of the process.
        /// </summary>
        private static readonly List<char> LettersPull;

        static BaseLettersPull()
        {
            LettersPull = new List<char>();
            for (var i = 0; i < Constants.LETTERS_PULL_JOKER_NUMBER; i++)
                LettersPull.Add(' ');
            for (var i = 0; i < Constants.LETTERS_PULL_A_NUMBER; i++)
                LettersPull.Add('A');
            for (var i = 0; i < Constants.LETTERS_PULL_E_NUMBER; i++)
                LettersPull.Add('E');
            for (var i = 0; i < Constants.LETTERS_PULL_I_NUMBER; i++)
                LettersPull.Add('I');
            for (var i = 0; i < Constants.LETTERS_PULL_N_NUMBER; i++)
                LettersPull.Add('N');
            for (var i = 0; i < Constants.LETTERS_PULL_O_NUMBER; i++)
                LettersPull.Add('O');
            for (var i = 0; i < Constants.LETTERS_PULL_R_NUMBER; i++)
                LettersPull.Add('R');
            for (var i = 0; i < Constants.LETTERS_PULL_S_NUMBER; i++)
                LettersPull.Add('S');
            for (var i = 0; i < Constants.LETTERS_PULL_T_NUMBER; i++)
                LettersPull.Add('T');
            for (var i = 0; i < Constants.LETTERS_PULL_U_NUMBER; i++)
                LettersPull.Add('U');
            for (var i = 0; i < Constants.LETTERS_PULL_L_NUMBER; i++)
                LettersPull.Add('L');
            for (var i = 0; i < Constants.LETTERS_PULL_D_NUMBER; i++)
                LettersPull.Add('D');
            for (var i = 0; i < Constants.LETTERS_PULL_M_NUMBER; i++)
                LettersPull.Add('M');
            for (var i = 0; i < Constants.LETTERS_PULL_G_NUMBER; i++)
                LettersPull.Add('G');
            for (var i = 0; i < Constants.LETTERS_PULL_B_NUMBER; i++)
                LettersPull.Add('B');
            for (var i = 0; i < Constants.LETTERS_PULL_C_NUMBER; i++)
                LettersPull.Add('C');
            for (var i = 0; i < Constants.LETTERS_PULL_P_NUMBER; i++)
                LettersPull.Add('P');
            for (var i = 0; i < Constants.LETTERS_PULL_F_NUMBER; i++)
                LettersPull.Add('F');
            for (var i = 0; i < Constants.LETTERS_PULL_H_NUMBER; i++)
                LettersPull.Add('H');
            for (var i = 0; i < Constants.LETTERS_PULL_V_NUMBER; i++)
                LettersPull.Add('V');
            for (var i = 0; i < Constants.LETTERS_PULL_J_NUMBER; i++)
                LettersPull.Add('J');
            for (var i = 0; i < Constants.LETTERS_PULL_Q_NUMBER; i++)
                LettersPull.Add('Q');
            for (var i = 0; i < Constants.LETTERS_PULL_K_NUMBER; i++)
                LettersPull.Add('K');
            for (var i = 0; i < Constants.LETTERS_PULL_W_NUMBER; i++)
                LettersPull.Add('W');
            for (var i = 0; i < Constants.LETTERS_PULL_X_NUMBER; i++)
                LettersPull.Add('X');
            for (var i = 0; i < Constants.LETTERS_PULL_Y_NUMBER; i++)
                LettersPull.Add('Y');
            for (var i = 0; i < Constants.LETTERS_PULL_Z_NUMBER; i++)
                LettersPull.Add('Z');
        }

        /// <summary>
        /// Each access allocates a new list, so a caller may sort, shuffle or remove from it
        /// without affecting the base or any other caller.
        /// </summary>
        public static List<char> GetBase => new List<char>(LettersPull);

        /// <summary>
        /// Matches only the space and uppercase A to Z. Any other character, including lowercase
        /// letters, falls through to the assertion. The counts always agree with the constructor
        /// because both read the same constants.
        /// </summary>
        public static int GetNumberOf(char letter)
        {
            switch (letter)
            {
                case ' ':
                    return Constants.LETTERS_PULL_JOKER_NUMBER;
                case 'A':
                    return Constants.LETTERS_PULL_A_NUMBER;
                case 'B':
                    return Constants.LETTERS_PULL_B_NUMBER;
                case 'C':
                    return Constants.LETTERS_PULL_C_NUMBER;
                case 'D':
                    return Constants.LETTERS_PULL_D_NUMBER;
                case 'E':
                    return Constants.LETTERS_PULL_E_NUMBER;
                case 'F':
                    return Constants.LETTERS_PULL_F_NUMBER;
                case 'G':
                    return Constants.LETTERS_PULL_G_NUMBER;
                case 'H':
                    return Constants.LETTERS_PULL_H_NUMBER;
                case 'I':
                    return Constants.LETTERS_PULL_I_NUMBER;
                case 'J':
                    return Constants.LETTERS_PULL_J_NUMBER;
                case 'K':
                    return Constants.LETTERS_PULL_K_NUMBER;
                case 'L':
                    return Constants.LETTERS_PULL_L_NUMBER;
                case 'M':
                    return Constants.LETTERS_PULL_M_NUMBER;
                case 'N':
                    return Constants.LETTERS_PULL_N_NUMBER;
                case 'O':
                    return Constants.LETTERS_PULL_O_NUMBER;
                case 'P':
                    return Constants.LETTERS_PULL_P_NUMBER;
                case 'Q':
                    return Constants.LETTERS_PULL_Q_NUMBER;
                case 'R':
                    return Constants.LETTERS_PULL_R_NUMBER;
                case 'S':
                    return Constants.LETTERS_PULL_S_NUMBER;
                case 'T':
                    return Constants.LETTERS_PULL_T_NUMBER;
                case 'U':
                    return Constants.LETTERS_PULL_U_NUMBER;
                case 'V':
                    return Constants.LETTERS_PULL_V_NUMBER;
                case 'W':
                    return Constants.LETTERS_PULL_W_NUMBER;
                case 'X':
                    return Constants.LETTERS_PULL_X_NUMBER;
                case 'Y':
                    return Constants.LETTERS_PULL_Y_NUMBER;
                case 'Z':
                    return Constants.LETTERS_PULL_Z_NUMBER;
            }

            // If the assertion call returns, unmatched characters yield -1, which callers must not
            // use as a count.
            AssertTool.ShouldNotBeCalled();
            return -1;
        }

        /// <summary>
        /// Removes only the letters the board reports; an empty sequence means no hand letters are
        /// removed.
        /// </summary>
        public static List<char> GetLettersPull(Board board)
        {
            return GetLettersPull(board, Array.Empty<char>(), false);
        }

        public static List<char> GetLettersPull(Board board, HandLetters handLetters)
        {
            // Removes the hand's letters on top of the board's letters, passing false as the board
            // flag.
            return GetLettersPull(board, handLetters.GetEnumerableLetters, false);
        }

        /// <summary>
        /// Differs from the hand overload only in passing true to RemoveExistingLettersFromList.
        /// </summary>
        public static List<char> GetLettersPullSpecial(Board board, HandLetters baseHandLetters)
        {
            return GetLettersPull(board, baseHandLetters.GetEnumerableLetters, true);
        }

        /// <summary>
        /// The copy comes first, so the shared base is never changed. List.Remove deletes only the
        /// first match and does nothing when the letter is absent. Each extra letter therefore
        /// removes at most one tile, and duplicates remove that many tiles. For example, a pool
        /// holding A, A, A with extra letters A, A keeps one A, and an extra letter no longer in
        /// the pool is ignored.
        /// </summary>
        public static List<char> GetLettersPull(Board board, IEnumerable<char> additionalLetters, bool dontRemoveUserLetters)
        {
            List<char> pullLetter = new List<char>(LettersPull);
            // Board letters are removed before the extra letters, so an extra letter only takes a
            // tile the board left in the pool.
            board.RemoveExistingLettersFromList(pullLetter, dontRemoveUserLetters);
            foreach (char l in additionalLetters)
            {
                pullLetter.Remove(l);
            }
            return pullLetter;
        }

        /// <summary>
        /// Gives the same result as the three-argument overload called with false.
        /// </summary>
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
