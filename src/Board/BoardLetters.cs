/*
 * Wraps the two-dimensional letter grid and writes entries only through SetLetter. A grid is
 * loaded from text lines or copied, and words can be written without any of the hand or
 * cross-check work Board does. User-added letters can be wiped, and entries stay null until set,
 * which IsValid detects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Board
{
    [ Serializable]
    public sealed class BoardLetters
    {
        public BoardLetters()
        {
            BoardLettersDoubleArray = new BoardLettersDoubleArray();
        }

        /// <summary>
        /// Each entry goes through BoardLetter's copy constructor, so the copy holds new objects,
        /// loses IsUserAdded, and throws on a null source entry.
        /// </summary>
        public BoardLetters(BoardLetters lettersAndHistory) : this()
        {
            for (int i = 0; i < Consts.BOARD_UNIT_LENGTH; ++i)
            {
                for (int j = 0; j < Consts.BOARD_UNIT_LENGTH; ++j)
                {
                    var letter = lettersAndHistory.BoardLettersDoubleArray[i, j];
                    SetLetter(i, j, new BoardLetter(letter));
                }
            }
        }

        [ JsonProperty("board_letters")]  public BoardLettersDoubleArray BoardLettersDoubleArray { get; set; }

        public bool IsValid
        {
            get
            {
                for (int i = 0; i < Consts.BOARD_UNIT_LENGTH; ++i)
                {
                    for (int j = 0; j < Consts.BOARD_UNIT_LENGTH; ++j)
                    {
                        if (BoardLettersDoubleArray[i, j] == null) return false;
                    }
                }

                return true;
            }
        }

        public void InitBoardLetters(List<string> lines)
        {
            for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l)
            {
                for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c)
                {
                    var letter = lines[l][c];
                    // A lowercase character becomes a joker carrying the uppercase letter; a space
                    // stays blank. Each line needs at least Consts.BOARD_UNIT_LENGTH characters.
                    var isJoker = Char.IsLower(letter);
                    SetLetter(l, c, new BoardLetter(Char.ToUpper(letter), isJoker));
                }
            }
        }

        public void AddWord(NewWord bestWord)
        {
            // Every character is written unconditionally, overwriting existing tiles, and a space
            // blanks its square.
            var squareMove = new SquareMove(bestWord.StartingSquare);
            var word = bestWord.Word;
            for (var move = 0; move < word.Length; ++move)
            {
                SetLetter(squareMove.LineIndex, 
                          squareMove.ColIndex,
                          new BoardLetter(word[move], bestWord.IsJokerAt(move)));
                squareMove.GoNext();
            }
        }

        

        /// <summary>
        /// A null entry, left by JSON deserialization, counts as empty, as does a blank letter (BoardLetter.IsEmpty).
        /// </summary>
        public bool IsEmpty(SquareMove square)
        {
            return BoardLettersDoubleArray[square.LineIndex, square.ColIndex]?.IsEmpty != false;
        }

        public void CleanTemporaryLetters()
        {
            for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l)
            {
                for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c)
                {
                    // Each user-added entry is replaced by a fresh blank; a null entry here would
                    // throw.
                    if (BoardLettersDoubleArray[l, c].IsUserAdded)
                    {
                        SetLetter(l, c, new BoardLetter());
                    }
                }
            }
        }

        public void SetLetter(int lineIndex, int colIndex, BoardLetter boardLetter)
        {
            BoardLettersDoubleArray[lineIndex, colIndex] = boardLetter;
        }

        public BoardLetter GetLetter(int lineIndex, int colIndex)
        {
            return BoardLettersDoubleArray[lineIndex, colIndex];
        }
    }
}
