/*
 * Generates every legal placement of hand tiles on a board using a Gordon-style anchor search.
 * FindBestMoves picks anchor squares in each row and column, or the centre square on an empty
 * board. It passes each one to FindWordsAt, which reads the board letters already left of the
 * anchor. FindWordsAt then drives a mutual recursion: SearchForLeftPart grows a prefix from hand
 * tiles, and SearchForRightPart walks the DAWG across the anchor. The two End helpers take a tile
 * out of the shared hand table, recurse, and put it back. Every call appends complete words to one
 * SolutionsList, and with the break flag set all levels stop once it holds an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Board;
using Dawg;
using Game;
using Tools;

namespace Utils
{
    public static class FindWordsHelper
    {
        /// <summary>
        /// Runs the exhaustive search with no early stop, adult vocabulary and the default
        /// threshold of -1, so every word found is kept; the list is sorted before being returned.
        /// </summary>
        public static SolutionsList FindWords(Board.Board board, HandLetters handLetters, GameSettings gameSettings, int odsNum)
        {
            var handLettersTable = handLetters.NewHandTable;
            var solutionsList = FindBestMoves(board, handLettersTable, gameSettings, false, odsNum, VocLevel.ADULT);

            solutionsList.SortSolutionsWithoutOptimization();
            return solutionsList;
        }

        /// <summary>
        /// When breakWhenWordFound is true the search stops at the first word accepted anywhere.
        /// With mustBeBetterThanPoints set, that gives the first move scoring above the value
        /// rather than the best one; -1 disables the threshold.
        /// </summary>
        public static SolutionsList FindBestMoves(Board.Board board, Dictionary<char, int> handLettersTable, GameSettings gameSettings, bool breakWhenWordFound, int odsNum, VocLevel vocLevel, int mustBeBetterThanPoints = -1)
        {
            var solutionsList = new SolutionsList();

            if (board.IsBoardEmpty())
            {
                // On an empty board the only start point is square (7, 7), searched horizontally
                // with no cross checks. AnchorSquareWorthAnalyze therefore accepts it, and the
                // left part may use up to the maximum number of tiles.
                FindWordsAt(solutionsList, new SquareMove(7, 7, Direction.HORIZONTAL), gameSettings.MaxPlayedLettersNumber, board, new Dictionary<int, Dictionary<char, int>>(), handLettersTable, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
            }
            else
            {
                var direction = Direction.HORIZONTAL;
                var anchorWordFound = false;

                // Pass 0 scans rows horizontally and pass 1 scans columns vertically; i is the row
                // or column index and each anchor col is a position along it.
                for (var directionNum = 0; directionNum < 2 && (!breakWhenWordFound || !anchorWordFound); directionNum++)
                {
                    for (var i = 0; i < Consts.BOARD_UNIT_LENGTH && (!breakWhenWordFound || !anchorWordFound); i++)
                    {
                        var lastCol = -1;
                        foreach (var col in board.GetSortedAnchors(i, direction))
                        {
                            // Cross checks are per row or column, keyed by position along it; a
                            // position with no key has no constraint.
                            var crossChecks = board.GetCrossChecks(i, direction);
                            // Maps the position along the line back to board coordinates: in a
                            // vertical pass i is the column and col is the line index.
                            var lin = direction == Direction.HORIZONTAL ? i : col;
                            var col2 = direction == Direction.VERTICAL ? i : col;
                            // The left part may only fill the empty squares strictly between the
                            // previous anchor and this one, so each prefix is found from one
                            // anchor only. With anchors at 3 and 7, the first gets min(max, 3 -
                            // (-1) - 1) = 3 squares (0..2) and the second gets 7 - 3 - 1 = 3
                            // squares (4..6).
                            var limit = Math.Min(gameSettings.MaxPlayedLettersNumber, col - lastCol - 1); // upper bound on the number of letters that can be added
                            FindWordsAt(solutionsList, new SquareMove(lin, col2, direction), limit, board, crossChecks, handLettersTable, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                            // The list is shared across anchors, so this turns true at the first
                            // word found anywhere, not only at this anchor.
                            anchorWordFound = !solutionsList.Empty;
                            if (breakWhenWordFound && anchorWordFound)
                            {
                                break;
                            }
                            lastCol = col;
                        }
                    }
                    direction = Direction.VERTICAL;
                }
            }

            return solutionsList;
        }

        /** This function is repeated for each anchor square, to compute words that do not touch other words.
        The function has been completely revised using fast information provided by Gordon to reduce the time complexity of the algorithm.
        The function is also able to handle jokers.
        It is less symmetrical than in Gordon's description because word letters before the anchor square MUST be on board, not considering joker tiles.
        Word letters after the anchor square are kept on the hand until the squares explicitly described in the dictionary (by TERMINAL test) are visited.*/

        private static void FindWordsAt(SolutionsList solutionsList, SquareMove anchorSquare, int limit, Board.Board board, Dictionary<int, Dictionary<char, int>> crossChecks, Dictionary<char, int> handLetters, bool breakWhenWordFound, GameSettings gameSettings, int odsNum, VocLevel vocLevel, int mustBeBetterThanPoints)
        {
            // There is no possible words when there are no letters in the hand and the cross checks set is emptied, neither when there are no letters in the hand
            if (AnchorSquareWorthAnalyze(anchorSquare, crossChecks, handLetters))
            {
                // Board letters just before the anchor form a fixed prefix. They are read
                // backwards and prepended, so boardPartialWord ends up in reading order.
                var boardPartialWord = "";
                var previousSquare = anchorSquare.PreviousSquare;
                var wordMultiplier = 1;
                var currentLettersPoints = 0;

                var jokerIndices = new List<int>();
                var lettersOnBoardIndices = new List<int>();

                // Stops at the board edge or at the first free square.
                while (previousSquare.IsValid && !board.IsFree(previousSquare))
                {
                    var boardLetter = board.GetBoardLetter(previousSquare.LineIndex, previousSquare.ColIndex);
                    if (!boardLetter.IsJoker)
                    {
                        // Board tiles add their plain letter value through the overload without a
                        // square, while jokers add nothing; no word multiplier is taken from these
                        // squares.
                        currentLettersPoints += Points.GetLetterPoints(boardLetter.Letter);
                    }
                    else
                    {
                        // Indices here count from the anchor side: 0 is the letter just before the
                        // anchor.
                        jokerIndices.Add(boardPartialWord.Length);
                    }

                    lettersOnBoardIndices.Add(boardPartialWord.Length);
                    boardPartialWord = boardLetter.Letter + boardPartialWord;
                    previousSquare = previousSquare.PreviousSquare;
                }

                // Converts anchor-side indices to positions from the start of the word, in
                // ascending order. Example: board letters XY before the anchor are read as Y
                // (index 0) then X (index 1), and with length 2 the loop yields 2-1-1 = 0 and
                // 2-0-1 = 1, giving [0, 1].
                var reverseJokerIndices = new List<int>();
                for (var i = jokerIndices.Count - 1; i >= 0; i--)
                {
                    reverseJokerIndices.Add(boardPartialWord.Length - jokerIndices[i] - 1);
                }

                // Every prefix letter is a board letter, so this list is 0..length-1. Later board
                // letters are appended with larger indices, which keeps the list sorted as
                // IsDoubleOrMoreSupport expects.
                var reverseLettersOnBoardIndices = new List<int>();
                for (var i = lettersOnBoardIndices.Count - 1; i >= 0; i--)
                {
                    reverseLettersOnBoardIndices.Add(boardPartialWord.Length - lettersOnBoardIndices[i] - 1);
                }

                if (boardPartialWord.Length == 0)
                {
                    // Anchor square is empty, so we must search for letters that are before (on the left) the square
                    SearchForLeftPart("", Dawg.WordsList.GetDawgRoot(odsNum), limit, anchorSquare, crossChecks, currentLettersPoints, wordMultiplier, reverseJokerIndices, 0, reverseLettersOnBoardIndices, solutionsList, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                }
                else
                {
                    // Letters are already on the board before the anchor square, so we can search for rest of the word on the right
                    var nodeForWord = WordsList.GetNodeForWord(boardPartialWord, odsNum);
                    // -1 means no dictionary word starts with the board prefix, so nothing can be
                    // built from this anchor.
                    if (nodeForWord != -1)
                    {
                        // isAnchorSquare is true, so the prefix alone is never accepted as a word;
                        // at least the anchor square must be filled.
                        SearchForRightPart(boardPartialWord, nodeForWord, anchorSquare, crossChecks, solutionsList, 0, currentLettersPoints, wordMultiplier, reverseJokerIndices, 0, reverseLettersOnBoardIndices, true, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                    }
                }
            }
        }

        // Worth analyzing if it contains letters and cross checks are not empty
        private static bool AnchorSquareWorthAnalyze(SquareMove anchorSquare, IReadOnlyDictionary<int, Dictionary<char, int>> crossChecks, Dictionary<char, int> handLetters)
        {
            // If the anchor has no entry there is no cross constraint, and the square is always
            // worth searching.
            var crossCheckForAnchor = crossChecks.GetValueOrDefault(anchorSquare.IndexInRowOrCol);
            if (crossCheckForAnchor != null)
            {
                // An empty set means no letter can go on the anchor.
                if (crossCheckForAnchor.Count == 0)
                {
                    return false;
                }

                // Without a joker (stored under ' '), at least one allowed letter must be in the
                // hand. With a joker any allowed letter can be played, so no check is needed.
                if (GetContainedCharsNumber(handLetters, ' ') == 0)
                {
                    var doesHandContainsCharFromCrossChecks = false;
                    foreach (var c in crossCheckForAnchor.Keys.Where(c => DoesHandContainsChar(handLetters, c)))
                    {
                        doesHandContainsCharFromCrossChecks = true;
                        break;
                    }

                    if (!doesHandContainsCharFromCrossChecks)
                    {
                        return false;
                    }
                }
            }

            // Also reached with an empty hand when the anchor has no cross-check entry; the search
            // then simply finds nothing.
            return true;
        }

        /// <summary>
        /// Builds prefixes made only of hand tiles that end on the square just before the anchor,
        /// and tries each as the start of the right part. It then extends the prefix by one DAWG
        /// child letter at a time while limit allows. Letters are appended on the right while the
        /// end stays fixed, so each longer prefix shifts all its letters one square left. For that
        /// reason the scores are recomputed on every call from the unchanged currentLettersPoints
        /// and wordMultiplier rather than accumulated.
        /// </summary>
        private static void SearchForLeftPart(string partialWord, int node, int limit, SquareMove square, Dictionary<int, Dictionary<char, int>> crossChecks, int currentLettersPoints, int wordMultiplier, List<int> jokerIndices, int usedLettersFromHand, List<int> lettersOnBoardYetIndices, SolutionsList solutionsList, Board.Board board, Dictionary<char, int> handLetters, bool breakWhenWordFound, GameSettings gameSettings, int odsNum, VocLevel vocLevel, int mustBeBetterThanPoints)
        {
            var intermPointsWordMultiplier = wordMultiplier;
            var intermCurrentLettersPoints = currentLettersPoints;
            var isValid = true;
            if (partialWord.Length > 0)
            {
                // s is the first square of the prefix. If it falls off the board, this prefix and
                // every longer one cannot fit, so the branch ends without extension. Example: an
                // anchor at position 2 with a 3-letter prefix gives position -1.
                var s = new SquareMove(square, -partialWord.Length);
                if (s.IsValid)
                {
                    for (var i = 0; i < partialWord.Length; i++)
                    {
                        // Each prefix square adds its word multiplier and, unless a joker sits at
                        // that index, its bonus-adjusted letter value.
                        intermPointsWordMultiplier *= Points.GetBonusWordMultiplierAt(s);
                        if (!jokerIndices.Contains(i))
                        {
                            intermCurrentLettersPoints += Points.GetLetterPoints(partialWord[i], s);
                        }

                        s.GoNext();
                    }
                }
                else
                {
                    isValid = false;
                }
            }

            if (isValid)
            {
                // Every valid prefix, including the empty one, is tried as the start of a word
                // through the anchor.
                SearchForRightPart(partialWord, node, square, crossChecks, solutionsList, 0, intermCurrentLettersPoints, intermPointsWordMultiplier, jokerIndices, usedLettersFromHand, lettersOnBoardYetIndices, true, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);

                if (breakWhenWordFound && !solutionsList.Empty)
                {
                    return;
                }

                // limit counts the squares still free for the prefix; each extension lowers it by
                // one.
                if (limit > 0)
                {
                    var childCount = WordsList.GetChildrenNumber(node, odsNum);
                    for (var childIndex = 0; childIndex < childCount; childIndex++)
                    {
                        var child = WordsList.GetChildAt(node, childIndex, odsNum);
                        var character = WordsList.GetChar(child);
                        var containsChar = DoesHandContainsChar(handLetters, character);
                        // A DAWG child can be played from a matching tile, from a joker, or both.
                        // Both branches are tried, so a joker may stand in for a letter the hand
                        // also holds.
                        if (containsChar || DoesHandContainsChar(handLetters, ' '))
                        {
                            // Copied so the caller's list stays unchanged. The joker index is
                            // appended only before the joker branch, after the real-letter branch
                            // has returned.
                            var newJokerIndices = new List<int>(jokerIndices);
                            if (containsChar)
                            {
                                EndSearchForLeftPart(character, character, child, partialWord, limit, square, crossChecks, currentLettersPoints, wordMultiplier, newJokerIndices, usedLettersFromHand, lettersOnBoardYetIndices, solutionsList, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                            }

                            if (breakWhenWordFound && !solutionsList.Empty)
                            {
                                return;
                            }

                            if (DoesHandContainsChar(handLetters, ' '))
                            {
                                const char handChar = ' ';
                                // The joker's position is its index in the extended prefix.
                                newJokerIndices.Add(partialWord.Length);
                                EndSearchForLeftPart(handChar, character, child, partialWord, limit, square, crossChecks, currentLettersPoints, wordMultiplier, newJokerIndices, usedLettersFromHand, lettersOnBoardYetIndices, solutionsList, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                            }

                            if (breakWhenWordFound && !solutionsList.Empty)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backtracking step: the tile, or ' ' for a joker, is removed from the shared hand table
        /// before recursing and added back afterwards, so callers see their hand unchanged even
        /// after an early return. Scores are passed unchanged because SearchForLeftPart recomputes
        /// them.
        /// </summary>
        private static void EndSearchForLeftPart(char handChar, char character, int child, string partialWord, int limit, SquareMove square, Dictionary<int, Dictionary<char, int>> crossChecks, int currentLettersPoints, int wordMultiplier, List<int> newJokerIndices, int usedLettersFromHand, List<int> lettersOnBoardYetIndices, SolutionsList solutionsList, Board.Board board, Dictionary<char, int> handLetters, bool breakWhenWordFound, GameSettings gameSettings, int odsNum, VocLevel vocLevel, int mustBeBetterThanPoints)
        {
            UpdateHandLettersTable(handLetters, handChar, -1);
            SearchForLeftPart(partialWord + character, child, limit - 1, square, crossChecks, currentLettersPoints, wordMultiplier, newJokerIndices, usedLettersFromHand + 1, lettersOnBoardYetIndices, solutionsList, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
            UpdateHandLettersTable(handLetters, handChar, 1);
        }

        /// <summary>
        /// Walks forward from square along the DAWG from node, one square at a time. Empty squares
        /// are filled from the hand, and occupied squares must match a child letter. orthogScore
        /// accumulates cross-word points, while currentLettersPoints and wordMultiplier hold the
        /// main word's raw value and the product of its word bonuses. A word is recorded whenever
        /// the walk reaches a free square or the board edge on a terminal node.
        /// </summary>
        private static void SearchForRightPart(string partialWord, int node, SquareMove square, Dictionary<int, Dictionary<char, int>> crossChecks, SolutionsList solutionsList, int orthogScore, int currentLettersPoints, int wordMultiplier, List<int> jokerIndices, int usedLettersFromHand, List<int> lettersOnBoardYetIndices, bool isAnchorSquare, Board.Board board, Dictionary<char, int> handLetters, bool breakWhenWordFound, GameSettings gameSettings, int odsNum, VocLevel vocLevel, int mustBeBetterThanPoints)
        {
            // A word over the tile limit is dropped together with all its extensions.
            if (usedLettersFromHand <= gameSettings.MaxPlayedLettersNumber)
            {
                // An off-board square is treated like a free one, so a word ending on the last
                // square can still be recorded; extending further also requires a valid square.
                if (!square.IsValid || board.IsFree(square))
                {
                    // A terminal node only counts once at least the anchor square is filled. Below
                    // ADULT level, the word must also be in the young list and must not rest on
                    // board letters split into two or more separate groups.
                    if (WordsList.IsTerminal(node) && !isAnchorSquare && YoungVoc.IsIncludedInWordLevel(partialWord, vocLevel) &&
                        (vocLevel >= VocLevel.ADULT || !IsDoubleOrMoreSupport(lettersOnBoardYetIndices)))
                    {
                        // square is one past the last letter, so stepping back by the word length
                        // gives the square of the first letter.
                        var firstSquare = new SquareMove(square, -partialWord.Length);
                        // Below ADULT level, a word is also rejected if its placed tiles touch
                        // existing tiles sideways on more than two squares.
                        if (vocLevel >= VocLevel.ADULT || !FormMoreThanTwoOrthogonallyWords(board, firstSquare, partialWord.Length))
                        {
                            // Example: cross words worth 12, main-word letters worth 9 with a
                            // double-word multiplier, and 7 tiles used give 12 + 9 * 2 plus the
                            // bonus for 7 tiles from ScrabbleBonusValues.
                            var totalPoints = orthogScore + currentLettersPoints * wordMultiplier + PointTools.GetScrabbleBonus(gameSettings.ScrabbleBonusValues, usedLettersFromHand);

                            // -1 disables the threshold; otherwise only scores strictly above it
                            // are kept.
                            if (mustBeBetterThanPoints == -1 || totalPoints > mustBeBetterThanPoints)
                            {
                                // The lists are copied because the search keeps changing the ones
                                // it holds after this word is recorded.
                                var newWord = new NewWord(partialWord, firstSquare, totalPoints, new List<int>(jokerIndices), usedLettersFromHand, new List<int>(lettersOnBoardYetIndices));
                                solutionsList.Add(newWord, 0);
                                // Stops this branch; callers then see the non-empty list and
                                // return as well.
                                if (breakWhenWordFound)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    // Extends only while another tile may be used and the square exists.
                    if (usedLettersFromHand < gameSettings.MaxPlayedLettersNumber && square.IsValid)
                    {
                        var childCount = WordsList.GetChildrenNumber(node, odsNum);
                        for (var childIndex = 0; childIndex < childCount; childIndex++)
                        {
                            var child = WordsList.GetChildAt(node, childIndex, odsNum);
                            var character = WordsList.GetChar(child);
                            var containsChar = DoesHandContainsChar(handLetters, character);
                            if (containsChar || DoesHandContainsChar(handLetters, ' '))
                            {
                                // -2 means this square has no cross-check entry, so any letter
                                // fits and no cross word forms. -1 means an entry exists but
                                // forbids this letter. Any other value is passed on as the base
                                // for the cross-word score.
                                var crossCheckCharacter = crossChecks.GetValueOrDefault(square.IndexInRowOrCol)?.GetValueOrDefault(character, -1) ?? -2;
                                if (crossCheckCharacter != -1)
                                {
                                    if (containsChar)
                                    {
                                        var newJokerIndices = new List<int>(jokerIndices);

                                        EndSearchForRightPart(character, character, child, crossCheckCharacter, partialWord, square, crossChecks, solutionsList, orthogScore, currentLettersPoints, wordMultiplier, newJokerIndices, usedLettersFromHand, lettersOnBoardYetIndices, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                                        if (breakWhenWordFound && !solutionsList.Empty)
                                        {
                                            return;
                                        }
                                    }

                                    // Joker branch: ' ' is taken from the hand and the joker's
                                    // index is recorded, even if a matching real tile was just
                                    // tried.
                                    if (DoesHandContainsChar(handLetters, ' '))
                                    {
                                        var newJokerIndices = new List<int>(jokerIndices);
                                        const char handChar = ' ';
                                        newJokerIndices.Add(partialWord.Length);
                                        EndSearchForRightPart(handChar, character, child, crossCheckCharacter, partialWord, square, crossChecks, solutionsList, orthogScore, currentLettersPoints, wordMultiplier, newJokerIndices, usedLettersFromHand, lettersOnBoardYetIndices, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                                        if (breakWhenWordFound && !solutionsList.Empty)
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Occupied square: no hand tile is used, and only the board letter can
                    // continue the word.
                    var boardLetterInSquare = board.GetBoardLetter(square);
                    var childCount = WordsList.GetChildrenNumber(node, odsNum);
                    for (var childIndex = 0; childIndex < childCount; childIndex++)
                    {
                        var child = WordsList.GetChildAt(node, childIndex, odsNum);
                        var character = WordsList.GetChar(child);
                        if (boardLetterInSquare.Letter == character)
                        {
                            // Board tiles add their plain value without square bonuses, and a
                            // joker tile adds nothing; the word multiplier and cross-word score
                            // stay unchanged.
                            var newCurrentLettersPoints = currentLettersPoints + (boardLetterInSquare.IsJoker ? 0 : Points.GetLetterPoints(character));

                            if (boardLetterInSquare.IsJoker)
                            {
                                jokerIndices.Add(partialWord.Length);
                            }

                            // Records this position as a board letter, in a fresh list so sibling
                            // branches keep the caller's version.
                            var newLettersOnBoardFound = new List<int>(lettersOnBoardYetIndices) { partialWord.Length };

                            // The square is copied before advancing, so the caller's square stays
                            // in place for its remaining children.
                            SearchForRightPart(partialWord + character, child, new SquareMove(square).GoNext(), crossChecks, solutionsList, orthogScore, newCurrentLettersPoints, wordMultiplier, jokerIndices, usedLettersFromHand, newLettersOnBoardFound, false, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
                            if (breakWhenWordFound && !solutionsList.Empty)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the word's squares that are still free, meaning those to be filled from the hand,
        /// and that have an occupied neighbour on either side across the word's direction. Returns
        /// true as soon as the count reaches three. Example: a five-letter word whose three placed
        /// tiles each touch a tile sideways returns true.
        /// </summary>
        private static bool FormMoreThanTwoOrthogonallyWords(Board.Board board, SquareMove startSquare, int length)
        {
            var supportedSquares = 0;
            var curSquare = new SquareMove(startSquare);
            for (var i = 0; i < length; i++)
            {
                if (board.IsFree(curSquare))
                {
                    var orthogSquare = curSquare.OrthogonalSquare;
                    var prevOrthogSquare = orthogSquare.PreviousSquare;
                    var nextOrthogSquare = orthogSquare.NextSquare;
                    if (prevOrthogSquare.IsValid && !board.IsFree(prevOrthogSquare) ||
                        nextOrthogSquare.IsValid && !board.IsFree(nextOrthogSquare))
                    {
                        supportedSquares++;
                        if (supportedSquares > 2)
                        {
                            return true;
                        }
                    }
                }
                curSquare.GoNext();
            }
            return false;
        }

        /// <summary>
        /// Expects indices in ascending order. Returns true when two consecutive board-letter
        /// indices are more than one apart, meaning the word rests on at least two separate runs of
        /// board letters. Example: [0, 1, 4] is true, [2, 3] is false, and fewer than two indices
        /// is always false.
        /// </summary>
        private static bool IsDoubleOrMoreSupport(IReadOnlyCollection<int> lettersOnBoardYetIndices)
        {
            if (lettersOnBoardYetIndices.Count > 1)
            {
                var prev = -1;
                foreach (var idx in lettersOnBoardYetIndices)
                {
                    if (prev != -1 && idx > prev + 1)
                    {
                        return true;
                    }
                    prev = idx;
                }
            }

            return false;
        }

        /// <summary>
        /// Jokers are counted under the key ' '; a letter absent from the table counts as zero.
        /// </summary>
        private static int GetContainedCharsNumber(IReadOnlyDictionary<char, int> handLetters, char character)
        {
            return handLetters.GetValueOrDefault(character, 0);
        }

        private static bool DoesHandContainsChar(Dictionary<char, int> handLetters, char character)
        {
            return GetContainedCharsNumber(handLetters, character) > 0;
        }

        /// <summary>
        /// Places a hand tile on square, or a joker when handChar is ' '. It removes the tile from
        /// the hand, multiplies in the square's word bonus and adds the letter value with the
        /// square's bonus. It also adds the cross word's score unless baseOrthogScore is -2, which
        /// means there is no cross word. The tile is put back after the recursion.
        /// </summary>
        private static void EndSearchForRightPart(char handChar, char character, int child, int baseOrthogScore, string partialWord, SquareMove square, Dictionary<int, Dictionary<char, int>> crossChecks, SolutionsList solutionsList, int orthogScore, int currentLettersPoints, int wordMultiplier, List<int> newJokerIndices, int usedLettersFromHand, List<int> lettersOnBoardYetIndices, Board.Board board, Dictionary<char, int> handLetters, bool breakWhenWordFound, GameSettings gameSettings, int odsNum, VocLevel vocLevel, int mustBeBetterThanPoints)
        {
            UpdateHandLettersTable(handLetters, handChar, -1);

            var newWordMultiplier = wordMultiplier * Points.GetBonusWordMultiplierAt(square);
            var newCurrentLettersPoints = currentLettersPoints + Points.GetLetterPoints(handChar, square);
            var newOrthogScore = orthogScore + (baseOrthogScore == -2 ? 0 : Points.ComputeOrthogScore(handChar, square, baseOrthogScore));

            SearchForRightPart(partialWord + character, child, new SquareMove(square).GoNext(), crossChecks, solutionsList, newOrthogScore, newCurrentLettersPoints, newWordMultiplier, newJokerIndices, usedLettersFromHand + 1, lettersOnBoardYetIndices, false, board, handLetters, breakWhenWordFound, gameSettings, odsNum, vocLevel, mustBeBetterThanPoints);
            UpdateHandLettersTable(handLetters, handChar, 1);
        }

        /// <summary>
        /// TryAdd stores offset when the letter is absent; otherwise the existing count is
        /// adjusted. Callers only decrement letters they have just checked are present, so counts
        /// stay at zero or above.
        /// </summary>
        private static void UpdateHandLettersTable(IDictionary<char, int> handLettersTable, char handLetter, int offset)
        {
            if (!handLettersTable.TryAdd(handLetter, offset))
            {
                handLettersTable[handLetter] += offset;
            }
        }
    }
}
