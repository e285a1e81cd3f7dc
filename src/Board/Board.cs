/*
 * Keeps a square grid of tiles, a cross-check table for empty squares, and a history of played
 * moves. The cross-check table maps each letter that may go on an empty square to its partial
 * points. Placing a word writes tiles, decrements a letter-count hand, and either refreshes only
 * the cross checks of the empty squares next to the changed runs or rebuilds them all. RemoveWord
 * clears tiles and refreshes the same kind of neighbourhood. A cross check comes from
 * GetPossibleWords, which reads the letters before and after an empty square along one direction
 * and asks WordsList for words that fit the gap. Letters placed through AddUserLetter count as
 * occupied for IsFree, but not for IsBoardEmpty.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;
using System;
using Tools;
using Newtonsoft.Json;
using Dawg;

namespace Board
{
    public class Board
    {
        /// <summary>
        /// The initializer leaves every grid entry null. Every constructor either fills it through
        /// InitBoard or replaces it with a copy.
        /// </summary>
        public BoardLetters BoardLetters { get; } = new BoardLetters();
        public CrossChecks CrossChecks { get; } = new CrossChecks();
        public WordsHistory WordsHistory { get; set; } = new WordsHistory();

        // Copy constructor
        public Board(Board board)
        {
            // Cross checks are copied, not recomputed, so no odsNum is needed here. The letters go
            // through BoardLetter's copy constructor, which drops IsUserAdded, so user-added
            // letters become ordinary tiles in the copy.
            CrossChecks = new CrossChecks(board.CrossChecks);
            BoardLetters = new BoardLetters(board.BoardLetters);
            WordsHistory = new WordsHistory(board.WordsHistory);
        }

        /// <summary>
        /// The board starts with only blank lines. Since no square has a neighbour,
        /// UpdateAllCrossChecks stores no cross check at all.
        /// </summary>
        public Board()
        {
            InitBoard("               ", // line_1
                      "               ", // line_2
                      "               ", // line_3
                      "               ", // line_4
                      "               ", // line_5
                      "               ", // line_6
                      "               ", // line_7
                      "               ", // line_8
                      "               ", // line_9
                      "               ", // line_10
                      "               ", // line_11
                      "               ", // line_12
                      "               ", // line_13
                      "               ", // line_14
                      "               ", // line_15
                      9);                // current ODS number 
        }

        public Board(BoardLetters boardLetters, int odsNum)
        {
            // The letters are copied, and every cross check is rebuilt from them. The history
            // stays the fresh one from the property initializer.
            BoardLetters = new BoardLetters(boardLetters);
            UpdateAllCrossChecks(odsNum);
        }

        public Board(HistoryMove lastHistoryMove, int roundNumber) : this()
        {
            // The default constructor has already built a blank board; only the history is
            // replaced here.
            WordsHistory = new WordsHistory(lastHistoryMove, roundNumber);
        }

        public Board(
            BoardLetters boardLetters, 
            HistoryMove lastHistoryMove, 
            int roundNumber, 
            int odsNum) : this(boardLetters, odsNum)
        {
            // Letters and cross checks come from the chained constructor; only the history is
            // replaced afterwards.
            WordsHistory = new WordsHistory(lastHistoryMove, roundNumber);
        }

        public Board(
            BoardLetters boardLetters, 
            WordsHistory wordsHistory, 
            int odsNum) : this(boardLetters, odsNum)
        {
            WordsHistory = new WordsHistory(wordsHistory);
        }

        BoardLettersDoubleArray BoardLettersTable => BoardLetters.BoardLettersDoubleArray;
        NewWord LastMove => WordsHistory.LastMove;
        public HandLetters PreviousHand => WordsHistory.PreviousHand;
        public HistoryMove LastHistoryMove => WordsHistory.LastHistoryMove;

        /// <summary>
        /// A square passes if it is empty or holds a user-added letter, so a board with nothing but
        /// AddUserLetter placements still reports true.
        /// </summary>
        public bool IsBoardEmpty()
        {
            for (var line = 0; line < Consts.BOARD_UNIT_LENGTH; ++line)
            {
                for (var col = 0; col < Consts.BOARD_UNIT_LENGTH; ++col)
                {
                    var boardLetter = GetBoardLetter(line, col);
                    if (!(boardLetter.IsEmpty || boardLetter.IsUserAdded))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public int MovesNumber => WordsHistory.RoundNumber;

        /// <summary>
        /// This is based on the history's round count, not on the tiles, so it can disagree with
        /// IsBoardEmpty.
        /// </summary>
        public bool FirstRound => MovesNumber == 0;

        /// <summary>
        /// There is one row per board line. An anchor prints O when cross checks exist in both
        /// directions, H for horizontal only, V for vertical only, and '-' for none. Any other
        /// square prints a space, and each row ends with '|'.
        /// </summary>
        public string CrossChecksDebugStr
        {
            get
            {
                var strToPrint = $"----  CROSS CHECKS ----\n";
                for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l) // Line
                {
                    for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c) // Col
                    {
                        var isAnchor = CrossChecks.IsAnchor(l, c);
                        if (isAnchor)
                        {
                            bool hasHorizontal = CrossChecks.GetCrossCheckAt(l, c, Direction.HORIZONTAL) != null;
                            bool hasVertical = CrossChecks.GetCrossCheckAt(l, c, Direction.VERTICAL) != null;
                            if (hasHorizontal && hasVertical)
                                strToPrint += "O";
                            else if (hasHorizontal)
                                strToPrint += "H";
                            else if (hasVertical)
                                strToPrint += "V";
                            else
                                strToPrint += "-"; 
                        } else
                        {
                            strToPrint += " ";
                        }
                    }
                    strToPrint += "|\n";
                }
                strToPrint += "----------------------";

                return strToPrint;
            }
        }
        
        /// <summary>
        /// This places WordsHistory.LastMove, so the move must already be in the history. A null
        /// hand is replaced by an empty count table, which AddWord then never decrements.
        /// </summary>
        public Dictionary<char, int> UpdateNewWord(HandLetters handLetters, bool makeChecks, ISet<Square> outUpdatedSquares, bool updateCrossChecks, int odsNum) 
        {
            var newWord = LastMove;
            return AddWord(newWord,
                           handLetters != null ? handLetters.NewHandTable : new Dictionary<char, int>(),
                           makeChecks,
                           outUpdatedSquares,
                           updateCrossChecks,
                           odsNum);
        }

        /// <summary>
        /// Walks the word from its starting square, one square per character. With makeChecks,
        /// squares already holding a tile are left as they are and taken as part of the word, and
        /// only the cross checks near new tiles are refreshed. Without it, every character is
        /// written over whatever is there, and with updateCrossChecks all cross checks are rebuilt.
        /// The hand table is decremented in place, and the same dictionary is returned.
        /// </summary>
        public Dictionary<char, int> AddWord(
            NewWord word, 
            Dictionary<char, int> handLetters, 
            bool makeChecks, 
            ISet<Square> updatedSquares, 
            bool updateCrossChecks, 
            int odsNum, 
            VocLevel vocLevel = VocLevel.ADULT)
        {
            var newWord = word.Word;
            var squareMove = new SquareMove(word.StartingSquare);
            HashSet<SquareMove> newOrthogSquares = new HashSet<SquareMove>();
            for (var dictIndex = 0; dictIndex < newWord.Length; ++dictIndex)
            {
                var c = newWord[dictIndex];
                // A space in the word blanks the square, whatever makeChecks says, and no hand
                // letter is taken.
                if (c == ' ') // End of Square sequence
                {
                    RemoveTile(squareMove);
                } else if (!makeChecks || GetBoardLetter(squareMove).IsEmpty)
                {
                    // A joker is counted against the hand's ' ' entry, not its letter. For CAT
                    // with a joker A and hand {C:1, ' ':1, T:2}, the hand ends as {C:0, ' ':0,
                    // T:1}.
                    var isJoker = word.IsJokerAt(dictIndex);
                    var upperChar = isJoker ? ' ' : c;
                    // Only a tile landing on an empty square costs a hand letter, so overwriting
                    // an occupied square with makeChecks off takes nothing. Letters missing from
                    // the hand are skipped.
                    if (handLetters.ContainsKey(upperChar) && GetBoardLetter(squareMove).IsEmpty)
                    {
                        handLetters[upperChar]-= 1;
                    }

                    AddChar(c, squareMove, isJoker);

                    // Queues the empty squares just beyond the crossing run through this tile,
                    // since their cross checks now depend on it.
                    if (makeChecks) AddNewOrthogAnchors(squareMove, newOrthogSquares);

                    // The square is now occupied, so any cross check stored for it is dropped.
                    CrossChecks.RemoveCrossCheckAt(squareMove);
                }
                // Every square the word covers is reported, including ones that already held a
                // tile and ones that were blanked.
                if (updatedSquares != null) updatedSquares.Add(new Square(squareMove));
                squareMove.GoNext();
            }

            if (makeChecks)
            {
                // After the loop the walker sits one GoNext past the last character, so it is
                // stepped back before the ends of the whole run along the word's direction are
                // found.
                AddNewParallAnchors(squareMove.GoBack(), newOrthogSquares);
                if (updateCrossChecks)
                    UpdateCrossChecks(newOrthogSquares, odsNum, vocLevel);
            } else if (updateCrossChecks)
            {
                // Without makeChecks the affected squares were not collected, so the whole table
                // is rebuilt.
                UpdateAllCrossChecks(odsNum, vocLevel);
            }
            return handLetters;
        }

        /// <summary>
        /// Clears every occupied square of the word except the positions listed in
        /// LettersOnBoardYetIndices. It then refreshes cross checks around the cleared squares with
        /// VocLevel.ADULT and returns the cleared squares.
        /// </summary>
        public ISet<Square> RemoveWord(NewWord word, int odsNum)
        {
            ISet<Square> modifiedSquares = new HashSet<Square>();
            var newWord = word.Word;
            var squareMove = new SquareMove(word.StartingSquare);
            HashSet<SquareMove> squaresToUpdateAnchors = new HashSet<SquareMove>();

            // The run's ends must be found before any tile is removed, because GetWordEnd scans
            // forward across occupied squares. After removal, the run would be shorter or gone.
            AddNewParallAnchors(squareMove, squaresToUpdateAnchors);

            for (var newWordIndex = 0; newWordIndex < newWord.Length; ++newWordIndex)
            {
                if (!GetBoardLetter(squareMove).IsEmpty && !word.LettersOnBoardYetIndices.Contains(newWordIndex))
                {
                    // A cleared square needs cross checks in both directions, so it is queued once
                    // per direction. They are computed after the loop, when the square is empty,
                    // as GetPossibleWords asserts.
                    squaresToUpdateAnchors.Add(new SquareMove(squareMove));
                    squaresToUpdateAnchors.Add(new SquareMove(squareMove, GetOrthogDirection(squareMove.Direction)));
                    // The empty squares at the ends of the crossing run lose a neighbour and need
                    // refreshing too.
                    AddNewOrthogAnchors(squareMove, squaresToUpdateAnchors);
                    RemoveTile(squareMove);

                    modifiedSquares.Add(new Square(squareMove));
                }

                squareMove.GoNext();
            }
            UpdateCrossChecks(squaresToUpdateAnchors, odsNum, VocLevel.ADULT);

            return modifiedSquares;
        }

        public void AddUserLetter(char letter, bool isJoker, Square square)
        {
            // Only an empty square is filled, and the letter is flagged user-added. Neither the
            // hand nor the cross checks change, and CleanTemporaryLetters later wipes such
            // letters.
            if (GetBoardLetter(square).IsEmpty)
            {
                AddChar(letter, new Square(square), isJoker, true);
            }
        }

        /// <summary>
        /// Finds the run crossing the square, orthogonal to its direction. It queues the empty
        /// squares just before and after that run, tagged with the square's own direction, so their
        /// cross checks are read from the crossing run. Example: a horizontal square (7,5) with a
        /// tile at (6,5), and (5,5) and (8,5) empty, gives extent rows 6..7 and queues (5,5) and
        /// (8,5).
        /// </summary>
        private void AddNewOrthogAnchors(SquareMove square, HashSet<SquareMove> squaresToUpdateCrossCheck)
        {
            var direction = square.Direction;
            var wordExtent = GetWordExtent(square.LineIndex, square.ColIndex, GetOrthogDirection(direction));

            var lineIndex1 = direction == Direction.HORIZONTAL ? wordExtent.first - 1 : square.LineIndex;
            var colIndex1 = direction == Direction.VERTICAL ? wordExtent.first - 1 : square.ColIndex;

            var lineIndex2 = direction == Direction.HORIZONTAL ? wordExtent.second + 1 : square.LineIndex;
            var colIndex2 = direction == Direction.VERTICAL ? wordExtent.second + 1 : square.ColIndex;

            // Only the index that moved is bounds-checked, because the other is the square's own
            // and already in range.
            if (lineIndex1 >= 0 && colIndex1 >= 0 && GetBoardLetter(lineIndex1, colIndex1).IsEmpty)
            {
                squaresToUpdateCrossCheck.Add(new SquareMove(lineIndex1, colIndex1, direction));
            }

            if (lineIndex2 < Consts.BOARD_UNIT_LENGTH && colIndex2 < Consts.BOARD_UNIT_LENGTH && GetBoardLetter(lineIndex2, colIndex2).IsEmpty)
            {
                squaresToUpdateCrossCheck.Add(new SquareMove(lineIndex2, colIndex2, direction));
            }
        }

        private void AddNewParallAnchors(SquareMove square, HashSet<SquareMove> squaresToUpdateCrossCheck)
        {
            var direction = square.Direction;
            var wordExtent = GetWordExtent(square.LineIndex, square.ColIndex, direction);

            var lineIndex1 = direction == Direction.HORIZONTAL ? square.LineIndex: wordExtent.first - 1;
            var colIndex1 = direction == Direction.VERTICAL ? square.ColIndex : wordExtent.first - 1;

            var lineIndex2 = direction == Direction.HORIZONTAL ? square.LineIndex : wordExtent.second + 1;
            var colIndex2 = direction == Direction.VERTICAL ? square.ColIndex : wordExtent.second + 1;

            if (lineIndex1 >= 0 && colIndex1 >= 0 && GetBoardLetter(lineIndex1, colIndex1).IsEmpty)
            {
                squaresToUpdateCrossCheck.Add(new SquareMove(lineIndex1, colIndex1, GetOrthogDirection(direction)));
            }

            if (lineIndex2 < Consts.BOARD_UNIT_LENGTH && colIndex2 < Consts.BOARD_UNIT_LENGTH && GetBoardLetter(lineIndex2, colIndex2).IsEmpty)
            {
                squaresToUpdateCrossCheck.Add(new SquareMove(lineIndex2, colIndex2, GetOrthogDirection(direction)));
            }
        }

        /// <summary>
        /// Each string must hold at least Consts.BOARD_UNIT_LENGTH characters: a lowercase letter
        /// marks a joker and a space a blank. The rows are loaded first, because the cross-check
        /// rebuild reads them.
        /// </summary>
        void InitBoard(string line1, string line2, string line3, string line4, string line5,
                           string line6, string line7, string line8, string line9, string line10,
                           string line11, string line12, string line13, string line14, string line15, int odsNum)
        {
            var lines = new List<string>()
            {
                line1,
                line2,
                line3,
                line4,
                line5,
                line6,
                line7,
                line8,
                line9,
                line10,
                line11,
                line12,
                line13,
                line14,
                line15
            };
            BoardLetters.InitBoardLetters(lines);

            UpdateAllCrossChecks(odsNum);
        }

        public BoardLetter GetBoardLetter(Square square) => GetBoardLetter(square.LineIndex, square.ColIndex);

        public BoardLetter GetBoardLetter(int line, int col) => BoardLettersTable[line, col];

        /// <summary>
        /// Rows are joined with a newline, including after the last one. Jokers show their letter
        /// in uppercase.
        /// </summary>
        public override string ToString()
        {
            var strToPrint = "";
            for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l) // Line
            {
                var currentLine = "";
                for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c) // Col
                {
                    currentLine += GetBoardLetter(l, c)?.ToString();
                }

                strToPrint += currentLine + "\n";
            }
            return strToPrint;
        }

        /// <summary>
        /// Jokers print in lowercase, the same convention InitBoardLetters reads. User-added flags
        /// are not shown.
        /// </summary>
        public string ToDebugString()
        {
            var strToPrint = "";
            for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l) // Line
            {
                var currentLine = "";
                for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c) // Col
                {
                    var boardLetter = GetBoardLetter(l, c);
                    currentLine += (boardLetter.IsJoker ? char.ToLower(boardLetter.Letter) : boardLetter.Letter).ToString();
                }

                strToPrint += currentLine + "\n";
            }
            return strToPrint;
        }

        public bool IsFree(Square square)
        {
            return IsFree(square.LineIndex, square.ColIndex);
        }

        /// <summary>
        /// A user-added square is never free, even when its letter is a space, because
        /// BoardLetter.IsEmpty excludes it.
        /// </summary>
        public bool IsFree(int lineIndex, int colIndex)
        {
            return GetBoardLetter(lineIndex, colIndex).IsEmpty;
        }

        public bool IsJoker(SquareMove square)
        {
            return GetBoardLetter(square).IsJoker;
        }

        /// <summary>
        /// BoardLetter's constructor asserts an uppercase A–Z letter or a space, so a joker keeps
        /// its uppercase letter and is marked only by the flag.
        /// </summary>
        private void AddChar(char newChar, Square square, bool isJoker, bool isUserAdded)
        {
            BoardLetters.SetLetter(square.LineIndex, square.ColIndex, new BoardLetter(newChar, isJoker, isUserAdded));
        }

        private void AddChar(char newChar, SquareMove square, bool isJoker)
        {
            AddChar(newChar, square, isJoker, false);
        }

        /// <summary>
        /// The replacement is a fresh blank letter, so IsJoker and IsUserAdded are cleared as well.
        /// </summary>
        public void RemoveTile(Square square)
        {
            BoardLetters.SetLetter(square.LineIndex, square.ColIndex, new BoardLetter());
        }

        private Pair<int, int> GetWordExtent(int line, int col, Direction direction)
        {
            return GetWordExtent(line, col, direction, 1);
        }

        /// <summary>
        /// Returns the first and last index, along the direction, of the run of tiles touching the
        /// square on either side. The square's own content is never read, so an empty square with
        /// no neighbours gives first == second == its own index.
        /// </summary>
        private Pair<int, int> GetWordExtent(int line, int col, Direction direction, int enteredWordLength)
        {
            var firstLetterIndex = GetWordStart(line, col, direction);
            var lastLetterIndex = GetWordEnd(line, col, direction, enteredWordLength);
            return new Pair<int, int>(firstLetterIndex, lastLetterIndex);
        }

        private int GetWordStart(SquareMove squareMove)
        {
            return GetWordStart(squareMove.LineIndex, squareMove.ColIndex, squareMove.Direction);
        }

        /// <summary>
        /// Scans back from the square before the given one until it finds an empty square, and
        /// returns the index after it. It returns 0 when every square back to the edge is filled.
        /// Example: column 5 with tiles at 4 and 3 and column 2 empty gives 3. At column 0 the loop
        /// does not run, and 0 comes back.
        /// </summary>
        private int GetWordStart(int line, int col, Direction direction)
        {
            var firstLetterIndex = direction == Direction.VERTICAL ? line : col;
            for (var i = firstLetterIndex - 1; i >= 0; --i)
            {
                if (GetBoardLetter(direction == Direction.VERTICAL ? i : line,
                                   direction == Direction.HORIZONTAL ? i : col).IsEmpty)
                {
                    firstLetterIndex = i + 1;
                    break;
                }
                if (i == 0) firstLetterIndex = 0;
            }
            return firstLetterIndex;
        }

        /// <summary>
        /// Scans forward from enteredWordLength squares past the index until it finds an empty
        /// square, and returns the index before it. It returns the last index when the scan reaches
        /// the edge still filled. Example with length 1: column 5 with column 6 empty gives 5; with
        /// 6 and 7 filled and 8 empty it gives 7. If index plus length overshoots the board, the
        /// loop never runs and the index itself comes back.
        /// </summary>
        private int GetWordEnd(int lineIndex, int colIndex, Direction direction, int enteredWordLength)
        {
            var lastLetterIndex = direction == Direction.VERTICAL ? lineIndex : colIndex;
            
            if (lastLetterIndex + enteredWordLength == Consts.BOARD_UNIT_LENGTH)
                lastLetterIndex = Consts.BOARD_UNIT_LENGTH - 1;
            else
            {
                for (var i = lastLetterIndex + enteredWordLength; i < Consts.BOARD_UNIT_LENGTH; ++i)
                {
                    if (GetBoardLetter(direction == Direction.VERTICAL ? i : lineIndex,
                                       direction == Direction.HORIZONTAL ? i : colIndex).IsEmpty)
                    {
                        lastLetterIndex = i - 1;
                        break;
                    }
                    if (i == Consts.BOARD_UNIT_LENGTH - 1) lastLetterIndex = Consts.BOARD_UNIT_LENGTH - 1;
                }
            }
            return lastLetterIndex;
        }

        /// <summary>
        /// Reads consecutive occupied squares from the start square along the direction, stopping
        /// at the first empty square or the board edge. Each joker's position is recorded as
        /// startingOffset plus its place in the subword, so positions refer to the whole word being
        /// built. An empty start square yields no letters.
        /// </summary>
        private string GetSubword(int fromLineIndex, int fromColIndex, Direction direction, int startingOffset, List<int> jokerIndices)
        {
            var subword = "";
            var boardLetter = GetBoardLetter(fromLineIndex, fromColIndex);
            var offsetFromStart = 1;
            while (!boardLetter.IsEmpty)
            {
                if (boardLetter.IsJoker) jokerIndices.Add(startingOffset + subword.Length);
                subword += boardLetter.Letter.ToString();
                var lineIndex = fromLineIndex + (direction == Direction.VERTICAL ? offsetFromStart : 0);
                var colIndex = fromColIndex + (direction == Direction.HORIZONTAL ? offsetFromStart : 0);
                
                // The next index is checked before reading, so the last row or column is read but
                // never stepped past.
                if (lineIndex > Consts.BOARD_UNIT_LENGTH - 1 || colIndex > Consts.BOARD_UNIT_LENGTH - 1) break;

                boardLetter = GetBoardLetter(lineIndex, colIndex);
                ++offsetFromStart;
            }

            return subword;
        }

        private static Direction GetOrthogDirection(Direction direction)
        {
            return direction == Direction.VERTICAL ? Direction.HORIZONTAL : Direction.VERTICAL;
        }
        
        public Dictionary<int, Dictionary<char, int>> GetCrossChecks(int lineColIndex, Direction direction)
        {
            return CrossChecks.GetCrossCheck(lineColIndex, direction);
        }

        /// <summary>
        /// Clears everything, then gives every free square a HORIZONTAL entry in the first pass and
        /// a VERTICAL entry in the second. A square with no neighbour in the crossing direction
        /// gets no entry.
        /// </summary>
        public void UpdateAllCrossChecks(int odsNum, VocLevel vocLevel = VocLevel.ADULT)
        {
            CrossChecks.Clear();
            var direction = Direction.HORIZONTAL;
            for (var pass = 0; pass < 2; ++pass)
            {
                for (var line = 0; line < Consts.BOARD_UNIT_LENGTH; ++line)
                {
                    for (var col = 0; col < Consts.BOARD_UNIT_LENGTH; ++col)
                    {
                        if (IsFree(line, col))
                        {
                            UpdateCrossCheck(line, col, direction, odsNum, vocLevel);
                        }
                    }
                }
                direction = Direction.VERTICAL;
            }
        }

        /// <summary>
        /// The old entry for the square's direction is removed first, because UpdateCrossCheck
        /// stores nothing when there are no neighbours. Without the removal, a square whose
        /// neighbours were taken away would keep a stale cross check.
        /// </summary>
        private void UpdateCrossChecks(IEnumerable<SquareMove> squares, int odsNum, VocLevel vocLevel)
        {
            foreach (var squareMove in squares)
            {
                CrossChecks.RemoveCrossCheckAt(squareMove, squareMove.Direction);
                UpdateCrossCheck(squareMove.LineIndex, squareMove.ColIndex, squareMove.Direction, odsNum, vocLevel);
            }
        }

        /// <summary>
        /// A cross check tagged with a direction is built from the word running the other way: a
        /// square's HORIZONTAL entry lists letters that fit the vertical run through it. A null
        /// result (no neighbours) stores nothing. An empty dictionary (neighbours, but no fitting
        /// word) is still stored.
        /// </summary>
        private void UpdateCrossCheck(int lineIndex, int colIndex, Direction direction, int odsNum, VocLevel vocLevel = VocLevel.ADULT)
        { 
            var possibleWords = GetPossibleWords(lineIndex, colIndex, GetOrthogDirection(direction), odsNum, vocLevel);

            if (possibleWords != null)
            {
                CrossChecks.AddCrossCheckAtSquare(lineIndex, colIndex, direction, possibleWords);
            }
        }

        /// <summary>
        /// Builds the prefix and suffix around the empty square and asks WordsList for matching
        /// words. Each word's letter at the square's position is mapped to its partial points from
        /// Points. Example: vertical, square (7,5), with C at (5,5), A at (6,5), and (4,5) and
        /// (8,5) empty. This gives extent 5..7, prefix CA, no suffix, and the letter is read at
        /// index 2 of each word.
        /// </summary>
        private Dictionary<char, int> GetPossibleWords(int lineIndex, int colIndex, Direction direction, int odsNum, VocLevel vocLevel)
        {
            { // Assert
                var maybeWordSquare = GetBoardLetter(lineIndex, colIndex);
                AssertTool.AssertIsTrue(maybeWordSquare.IsEmpty);
            }
            var wordExtent = GetWordExtent(lineIndex, colIndex, direction);
            if (wordExtent.first.Equals(wordExtent.second)) return null; // No adjacent word

            var jokerIndices = new List<int>();
            var prefix = GetPrefix(wordExtent, lineIndex, colIndex, direction, jokerIndices);
            // The suffix offset skips the square's own letter, so joker positions in the suffix
            // count from prefix length + 1.
            var suffix = GetSuffix(prefix.Length + 1, lineIndex, colIndex, direction, jokerIndices);

            var wordsList = WordsList.GetPossibleWords(prefix, suffix, odsNum, vocLevel);

            Dictionary<char, int> charsToPoints = new Dictionary<char, int>();

            foreach (var word in wordsList)
            {
                // This index equals the prefix length and is the same for every word of the call.
                var newCharIndex = direction == Direction.HORIZONTAL ? colIndex - wordExtent.first : 
                                                                       lineIndex - wordExtent.first;
                var newChar = word[newCharIndex];
                var partialPoints = Points.GetWordPartialPoints(word, newCharIndex, jokerIndices);
                // Dictionary.Add throws if two words yield the same letter.
                charsToPoints.Add(newChar, partialPoints);
            }

            return charsToPoints;
        }

        /// <summary>
        /// Starts at the run's first index. GetSubword stops at the empty square itself, so the
        /// prefix holds exactly the letters before it, or none when first is the square's own
        /// index.
        /// </summary>
        private string GetPrefix(Pair<int, int> wordExtent, int lineIndex, int colIndex, Direction direction, List<int> jokerIndices)
        {
            var prefixLineIndex = direction == Direction.VERTICAL ? wordExtent.first : lineIndex;
            var prefixColIndex = direction == Direction.HORIZONTAL ? wordExtent.first : colIndex;
            return GetSubword(prefixLineIndex, prefixColIndex, direction, 0, jokerIndices);
        }

        private string GetSuffix(int startingOffset, int lineIndex, int colIndex, Direction direction, List<int> jokerIndices)
        {
            var suffix = "";
            // On the last row or column nothing follows the square, so the suffix stays without
            // letters and no square past the edge is read.
            if ((direction == Direction.VERTICAL && lineIndex < Consts.BOARD_UNIT_LENGTH - 1) ||
                 direction == Direction.HORIZONTAL && colIndex < Consts.BOARD_UNIT_LENGTH - 1)
            {
                var suffixLineIndex = direction == Direction.VERTICAL ? lineIndex + 1 : lineIndex;
                var suffixColIndex = direction == Direction.HORIZONTAL ? colIndex + 1 : colIndex;
                suffix = GetSubword(suffixLineIndex, suffixColIndex, direction, startingOffset, jokerIndices);
            }
            return suffix;
        }

        public IEnumerable<int> GetSortedAnchors(int lineColIndex, Direction direction)
        {
            return CrossChecks.GetSortedAnchors(lineColIndex, direction);
        }

        #region History

        private void AddWordsToHistory(SolutionsList bestWords, HandLetters usingHandLetters)
        {
            WordsHistory.AddMove(bestWords, usingHandLetters);
        }

        #endregion History

        /// <summary>
        /// Places the word with checks and an incremental cross-check refresh first, then records
        /// it in the history as a one-word solution list. The remaining counts are turned back into
        /// a hand sized by MaxLettersNumber.
        /// </summary>
        public HandLetters AddClassicWord(
            NewWord word, 
            HandLetters handLetters, 
            int odsNum, 
            ISet<Square> squaresToUpdate = null, 
            VocLevel vocLevel = VocLevel.ADULT)
        {
            var sparseHandLetters = AddWord(word, handLetters.NewHandTable, true, squaresToUpdate, true, odsNum, vocLevel);
            var bestWords = new SolutionsList { word };
            AddWordsToHistory(bestWords, handLetters);

            return HandLetters.HandSparseArrayToHandLetters(sparseHandLetters, handLetters.MaxLettersNumber);
        }

        public HandLetters AddWord(HandLetters handLetters, SolutionsList bestWords, bool makeChecks, int odsNum, ISet<Square> squaresToUpdate = null)
        {
            // The history is written first because UpdateNewWord places WordsHistory.LastMove. A
            // null hand is still passed to the history, takes no letters, and gives a null result.
            AddWordsToHistory(bestWords, handLetters);
            var sparseHandLetters = UpdateNewWord(handLetters, makeChecks, squaresToUpdate, true, odsNum);
            var resultHand = handLetters != null ? HandLetters.HandSparseArrayToHandLetters(sparseHandLetters, handLetters.MaxLettersNumber) : null;
            resultHand?.SortAlphabetically();
            return resultHand;
        }

        /// <summary>
        /// Jokers count only toward ' ', never toward the letter they show, and user-added letters
        /// count like tiles. Example: a joker showing E plus two plain E tiles give 2 for 'E' and 1
        /// for ' '.
        /// </summary>
        public int GetLettersNumberOnBoard(char letter)
        {
            var lettersNumber = 0;
            for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l)
            {
                for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c)
                {
                    var boardLetter = GetBoardLetter(l, c);
                    if (!boardLetter.IsEmpty)
                    {
                        if (boardLetter.IsJoker)
                        {
                            if (letter == ' ') lettersNumber++;
                        }
                        else if (boardLetter.Letter == letter) lettersNumber++;
                    }
                }
            }

            return lettersNumber;
        }

        /// <summary>
        /// Removes one list entry per occupied square, using ' ' for jokers. List.Remove drops the
        /// first match and leaves the list unchanged when there is none. With
        /// dontRemoveUserLetters, user-added letters keep their entries.
        /// </summary>
        internal void RemoveExistingLettersFromList(List<char> lettersPull, bool dontRemoveUserLetters)
        {
            for (var l = 0; l < Consts.BOARD_UNIT_LENGTH; ++l)
            {
                for (var c = 0; c < Consts.BOARD_UNIT_LENGTH; ++c)
                {
                    var boardLetter = GetBoardLetter(l, c);
                    if (!boardLetter.IsEmpty)
                    {
                        if (dontRemoveUserLetters && boardLetter.IsUserAdded)
                        {
                            continue;
                        }
                        lettersPull.Remove(boardLetter.IsJoker ? ' ' : boardLetter.Letter);
                    }
                }
            }
        }

        /// <summary>
        /// If the square before startSquare holds a tile, the start moves back to the beginning of
        /// that run. Otherwise a copy of startSquare is returned.
        /// </summary>
        public SquareMove GetWordRealStartSquare(SquareMove startSquare)
        {
            var previousSquare = startSquare.PreviousSquare;
            if (previousSquare.IsValid && !GetBoardLetter(previousSquare).IsEmpty) // Word starts on previous square
            {
                var wordStart = GetWordStart(startSquare);
                var lineIndex = startSquare.Direction == Direction.VERTICAL ? wordStart : startSquare.LineIndex;
                var colIndex = startSquare.Direction == Direction.HORIZONTAL ? wordStart : startSquare.ColIndex;
                return new SquareMove(lineIndex, colIndex, startSquare.Direction);
            } else
            {
                return new SquareMove(startSquare);
            }
        }

        /// <summary>
        /// Steps forward at least once, across every occupied square, then steps back onto the last
        /// one. The result is endSquare itself when the next square is empty or off the board.
        /// </summary>
        public SquareMove GetWordRealEndSquare(SquareMove endSquare)
        {
            var nextSquare = new SquareMove(endSquare);
            do
            {
                nextSquare.GoNext();
            } while (nextSquare.IsValid && !GetBoardLetter(nextSquare).IsEmpty);
            return nextSquare.GoBack();
        }

        /// <summary>
        /// Cross checks are not recomputed after the user-added letters are wiped.
        /// </summary>
        public void CleanTemporaryLetters()
        {
            BoardLetters.CleanTemporaryLetters();
        }
    }
}
