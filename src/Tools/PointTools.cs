/*
 * Computes scores and validity checks for words laid on a Board along a row or column.
 * BuildCustomWord walks a word square by square from its start. It scores user-added tiles with
 * square bonuses and word multipliers, scores board tiles at plain value, and adds each crossing
 * word through a user-added tile via ComputeOrthogonalPoints. Words missing from the chosen word
 * list are collected in the caller's list. ComputeScore and ComputePotentialWordScore both use it,
 * the latter on a separate Board holding the candidate letters.
 */
using System.Collections.Generic;
using System.Linq;
using Board;
using Game;

namespace Tools {
	public static class PointTools {
        /// <summary>
        /// A letter anchors the word only when it is user-added and its square is an anchor in the
        /// board's CrossChecks.
        /// </summary>
        private static bool IsAddedOnAnchor(Board.Board board, SquareMove square) {
            return board.GetBoardLetter(square).IsUserAdded && board.CrossChecks.IsAnchor(square);
        }

        /// <summary>
        /// Counts letters from the word's real start until an empty or invalid square; the do loop
        /// counts the first square without checking it, so the count is at least 1.
        /// </summary>
        public static bool IsOneLetterLengthWord(Board.Board board, SquareMove squareMove) {
            SquareMove startSquare = board.GetWordRealStartSquare(squareMove);
            int wordLength = 0;
            do {
                ++wordLength;
                startSquare.GoNext();
            } while(startSquare.IsValid && !board.GetBoardLetter(startSquare).IsEmpty);

            return wordLength == 1;
        }

        public static Board.NewWord ComputeScore(Board.Board board, SquareMove squareMove, List<string> notExistingWords, Game.GameSettings gameSettings, int odsNum) {
            SquareMove startSquare = board.GetWordRealStartSquare(squareMove);
            return BuildCustomWord(board, startSquare, notExistingWords, gameSettings, odsNum);
        }

        /// <summary>
        /// Every letter counts as played from the hand. For example, non-joker letters worth 1, 2
        /// and 3 with one double-word square give 6 × 2 = 12, plus the bonus for 3 letters if that
        /// bonus is enabled.
        /// </summary>
        public static int ComputeFirstWordRoundPoints(string word, List<int> jokerIndices, SquareMove startSquare, Game.GameSettings gameSettings) {
            SquareMove squareMove = new SquareMove(startSquare);
            int multiplier = 1;
            int total = 0;
            for(int index = 0; index < word.Length; ++index) {
                char letter = word[index];
                if(!jokerIndices.Contains(index)) {
                    total += Board.Points.GetLetterPoints(letter, squareMove);
                }

                multiplier *= Board.Points.GetBonusWordMultiplierAt(squareMove);
                squareMove.GoNext();
            }

            int wordLength = word.Length;
            // A word longer than the allowed number of played letters scores 0.
            if(wordLength > gameSettings.MaxPlayedLettersNumber) {
                return 0;
            }
            int scrabbleBonus = GetScrabbleBonus(gameSettings.ScrabbleBonusValues, wordLength);
            return total * multiplier + scrabbleBonus;
        }

        /// <summary>
        /// On an empty board, a word is valid only if it covers the center; otherwise it must
        /// include a user-added letter on an anchor square.
        /// </summary>
        public static bool IsWordCorrectlyAnchored(Board.Board board, Board.SquareMove startSquare)
        {
            if (!board.IsBoardEmpty()) {
                return IsWordAnchoredToOther(board, startSquare);
            }
            return IsWordPassingByCenter(board, startSquare);
        }

        static bool IsWordPassingByCenter(Board.Board board, Board.SquareMove startSquare)
        {
            // The first square is tested before any emptiness check; after that, the walk
            // continues only over contiguous non-empty squares.
            SquareMove squareMove = new SquareMove(startSquare);
            do {
                if(squareMove.IsBoardCenter) {
                    return true;
                }
                squareMove.GoNext();
            } while(squareMove.IsValid && !board.GetBoardLetter(squareMove).IsEmpty);
            return false;
        }

        static bool IsWordAnchoredToOther(Board.Board board, Board.SquareMove startSquare)
        {
            SquareMove squareMove = new SquareMove(startSquare);
            while(squareMove.IsValid && !board.GetBoardLetter(squareMove).IsEmpty) {
                if(IsAddedOnAnchor(board, squareMove)) {
                    return true;
                }
                squareMove.GoNext();
            }
            return false;
        }

        /// <summary>
        /// User-added non-joker letters use the square-aware point lookup and apply their square's
        /// word multiplier. Letters already on the board use the plain lookup, add no multiplier,
        /// and have their indices recorded in boardTilesUsedIndexes. A blank character appears as
        /// '?' in the word text.
        /// </summary>
        static Board.NewWord BuildCustomWord(Board.Board board, Board.SquareMove startSquare, List<string> notExistingWords, Game.GameSettings gameSettings, int odsNum) {
            SquareMove squareMove = new SquareMove(startSquare);
            string word = "";
            List<int> jokerIndices = new List<int>();
            int multiplier = 1;
            int simplePoints = 0;
            int orthogonalPoints = 0;
            int addedLettersCnt = 0;
            List<int> boardTilesUsedIndexes = new List<int>();

            int charIndex = 0;
            do {
                BoardLetter boardLetter = board.GetBoardLetter(squareMove);
                char boardChar = boardLetter.Letter;
                word += (boardChar == ' ' ? '?' : boardChar).ToString();

                if(boardLetter.IsJoker) {
                    jokerIndices.Add(charIndex);
                }

                if(boardLetter.IsUserAdded) {
                    ++addedLettersCnt;

                    if(!boardLetter.IsJoker) {
                        simplePoints += Board.Points.GetLetterPoints(boardChar, squareMove);
                    }
                    multiplier *= Board.Points.GetBonusWordMultiplierAt(squareMove);
                    // Crossing words are scored only through user-added letters.
                    orthogonalPoints += ComputeOrthogonalPoints(board, squareMove, notExistingWords, odsNum);
                } else {
                    boardTilesUsedIndexes.Add(charIndex);
                    if(!boardLetter.IsJoker) {
                        simplePoints += Board.Points.GetLetterPoints(boardLetter.Letter);
                    }
                }

                ++charIndex;
                squareMove.GoNext();
            } while(squareMove.IsValid && !board.GetBoardLetter(squareMove).IsEmpty);

            if (!Dawg.WordsList.DoesWordExist(word, odsNum)) {
                // The word is inserted at the front, after any crossing words that
                // ComputeOrthogonalPoints appended, so the main word comes first in the list.
                notExistingWords.Insert(0, word);
            }
            // Example: user-added letters worth 2 and 1 beside a board letter worth 1, with one
            // triple-word square, give (2 + 1 + 1) × 3 = 12. Crossing points and the 2-letter
            // bonus are then added. More added letters than MaxPlayedLettersNumber gives 0.
            simplePoints = addedLettersCnt > gameSettings.MaxPlayedLettersNumber ?
                           0 :
                           simplePoints * multiplier +
                           orthogonalPoints +
                           GetScrabbleBonus(gameSettings.ScrabbleBonusValues, addedLettersCnt);

            return new Board.NewWord(word, new Board.SquareMove(startSquare), simplePoints, jokerIndices, addedLettersCnt, boardTilesUsedIndexes);
        }

        /// <summary>
        /// Lazily yields the crossing word at each position of baseWord, using baseWord's own
        /// letter at that square, so it works before the letters are on the board. Positions
        /// without a crossing word yield nothing, and the walk stops at the last letter or the
        /// board edge.
        /// </summary>
        public static IEnumerable<string> BuildOrthogWords(Board.Board board, Board.NewWord baseWord) {
            SquareMove currentSquare = new SquareMove(baseWord.StartingSquare);
            int charIndex = 0;
            do {
                string orthogonalWord = ComputeOrthogonalWord(board, currentSquare, baseWord.Word[charIndex]);
                if(orthogonalWord != null) {
                    yield return orthogonalWord;
                }
                currentSquare.GoNext();
            } while(currentSquare.IsValid && ++charIndex < baseWord.Word.Length);
        }

        /// <summary>
        /// Places each letter of word as a user letter on a new Board built from board, after
        /// clearing its temporary letters, and scores it from startSquare. Unknown words go to a
        /// throwaway list, so only the points are returned.
        /// </summary>
        public static int ComputePotentialWordScore(Board.Board board, string word, List<int> jokerIndices, Board.SquareMove startSquare, GameSettings gameSettings, int odsNum) {
            //try word on board
            Board.Board clonedBoard = new Board.Board(board);
            clonedBoard.CleanTemporaryLetters();
            Board.SquareMove currentSquare = new Board.SquareMove(startSquare);

            // Adding letters to temporary board
            for(int i = 0; i < word.Length; i++) {
                clonedBoard.AddUserLetter(word[i], jokerIndices.Contains(i), currentSquare);
                currentSquare.GoNext();
            }

            return BuildCustomWord(clonedBoard, startSquare, new List<string>(), gameSettings, odsNum).Points;
        }

        static int ComputeOrthogonalPoints(Board.Board board, Board.SquareMove square, ICollection<string> notExistingWords, int odsNum)
        {
            // Starts from the real start of the line crossing square, so letters before square in
            // that direction are included.
            SquareMove orthogonalStartSquare = board.GetWordRealStartSquare(square.OrthogonalSquare);
            string orthogonalWord = "";
            int multiplier = 1;
            int simplePoints = 0;

            do {
                BoardLetter boardLetter = board.GetBoardLetter(orthogonalStartSquare);
                char boardChar = boardLetter.Letter;
                orthogonalWord += boardChar.ToString();
                
                if(boardLetter.IsUserAdded) {
                    if (!boardLetter.IsJoker) {
                        simplePoints += Board.Points.GetLetterPoints(boardChar, orthogonalStartSquare);
                    }
                    multiplier *= Board.Points.GetBonusWordMultiplierAt(orthogonalStartSquare);
                } else {
                    if (!boardLetter.IsJoker) {
                        simplePoints += Board.Points.GetLetterPoints(boardLetter.Letter);
                    }
                }
                orthogonalStartSquare.GoNext();
            } while(orthogonalStartSquare.IsValid && !board.GetBoardLetter(orthogonalStartSquare).IsEmpty);

            int wordLength = orthogonalWord.Length;
            // A lone letter means no word crosses this square, so it adds no points and isn't
            // checked against the word list.
            if(wordLength == 1) {
                return 0; //This is not an orthogonal word
            }

            if (!Dawg.WordsList.DoesWordExist(orthogonalWord, odsNum)) {
                notExistingWords.Add(orthogonalWord);
            }

            return simplePoints * multiplier;
        }

        /// <summary>
        /// Builds the crossing word through square, with baseLetter in square's place. The loop
        /// keeps going while it is at or before square's index, so it passes square even when the
        /// board has it empty. For example, C above, an empty square with baseLetter A and T below
        /// give CAT. A single character returns null.
        /// </summary>
        static string ComputeOrthogonalWord(Board.Board board, Board.SquareMove square, char baseLetter) {
            SquareMove orthogonalSquare = square.OrthogonalSquare;
            SquareMove orthogonalStartSquare = board.GetWordRealStartSquare(orthogonalSquare);
            string res = "";
            do {
                if(orthogonalStartSquare.Equals(orthogonalSquare)) {
                    res += baseLetter.ToString();
                } else {
                char boardChar = board.GetBoardLetter(orthogonalStartSquare).Letter;
                res += boardChar.ToString();
                }
                orthogonalStartSquare.GoNext();
            } while(orthogonalStartSquare.IsValid && (orthogonalStartSquare.IndexInRowOrCol <= orthogonalSquare.IndexInRowOrCol || !board.GetBoardLetter(orthogonalStartSquare).IsEmpty));

            return res.Length == 1 ? null : res;
        }

        /// <summary>
        /// Returns 0 unless a bonus is both defined and enabled for that count of letters used from
        /// the hand.
        /// </summary>
        public static int GetScrabbleBonus(TalreLia.utils.ScrabbleBonusValues scrabbleBonusValues, int usedLettersFromHand) {
                if(!scrabbleBonusValues.DoesBonusExist(usedLettersFromHand) || !scrabbleBonusValues.IsBonusEnabled(usedLettersFromHand)) {
                    return 0;
                }
                return scrabbleBonusValues.GetBonus(usedLettersFromHand);
            }
        }
}
