/*
 * Tracks the host's word entry in progress: start and cursor squares, squares holding letters
 * dropped this round, the hand as it stood before the round, and the word scored so far. Letters
 * arrive by typing along a direction (AddLetter, InitFromWord) or by free drops (DropLetter).
 * After each change the cursor moves through GoToNextEntryTile, and the word is recomputed by
 * UpdateWord and, when requested, sent to spectators through the current client. Init must run
 * before entry, because it creates DroppedSquares, which AddLetter and the drop methods use
 * directly. A state value switched by GoToNextStep and the Set methods decides whether a round is
 * running.
 */
using Board;
using ClientServer;
using Game;
using Managers;
using Managers.Menus;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;
using Utils;

namespace Board
{
    /// <summary>
    /// HOST part : store the current entering word steps.
    /// </summary>
    public sealed class TrainingManager
    {
        /// <summary>
        /// Sorts by line, then column. DropLetter keeps DroppedSquares in this order, so First and
        /// Last are the ends of the word and GetDroppedWordDirection can walk forward between
        /// neighbours.
        /// </summary>
        private sealed class DroppedSquaresSortComparer : IComparer<Square>
        {
            public int Compare(Square s1, Square s2)
            {
                if (s1.LineIndex != s2.LineIndex)
                {
                    return s1.LineIndex.CompareTo(s2.LineIndex);
                }
                return s1.ColIndex.CompareTo(s2.ColIndex);
            }
        }

        public enum PreviouslySelectedSquareState
        {
            FIRST_ROUND, UPDATE, IDLE, CLEARED, RESET
        }

        /// <summary>
        /// UpdateWord always resets the word and recomputes anchoring, but only SPEC_SEND_UPDATE
        /// computes the word and sends it. With NONE, AddLetter skips UpdateWord altogether.
        /// </summary>
        public enum UpdateWordType
        {
            SPEC_UPDATE_RECEIVED, SPEC_SEND_UPDATE, NONE
        }

        /// <summary>
        /// Passed to PointTools.ComputeScore and emptied by ResetCurrentWordVars every time the
        /// word is recomputed or reset.
        /// </summary>
        public CustomList<string> NotExistingWords { get; private set; } = new CustomList<string>();

        // Used to highlight the letters being entered with spec. Also helps to know when a move must be sent by spec.
        public ISet<Square> UpdatedSquares { get; private set; } = new HashSet<Square>();

        /// <summary>
        /// First square of the word being entered. Its direction is the entry direction.
        /// </summary>
        public SquareMove StartSquare { get; private set; } = null;

        /// <summary>
        /// Cursor where the next letter goes. GoNext and GoBack move it in place, so Init and
        /// RestoreEntryCursor give it its own copy instead of sharing StartSquare.
        /// </summary>
        public SquareMove CurrentSquare { get; private set; } = null;

        // The word being currently entered.
        public NewWord CurrentWord { get; private set; } = null;

        // Used to know if the word is currently correctly anchored in the board (for a non-first round).
        private bool CorrectlyAnchored { get; set; } = true;

        // Used to store the hand letters before a round starts.
        public HandLetters BaseHandLetters { get; private set; } = null;

        /// <summary>
        /// Starts IDLE; only SEARCHING_FOR_WORD counts as a running round.
        /// </summary>
        public State State { get; private set; } = State.IDLE;

        // Used to store the indices of the new hand letters after each Drop or RefreshHand operation.
        private List<int> InsertedLettersIndices { get; set; } = null;

        /// <summary>
        /// True only during a round, and only once a cursor has been placed or at least one letter
        /// dropped.
        /// </summary>
        public bool IsEnteringWord => IsRoundRunning && (CurrentSquare != null || ((DroppedSquares != null) && DroppedSquares.Any()));

        /// <summary>
        /// UpdateFromCurrentDroppedLetters assigns the same instance as StartSquare rather than a
        /// copy.
        /// </summary>
        public SquareMove PreviouslySelectedStartSquare { get; private set; } = null;

        /// <summary>
        /// Null until the first Init. It holds squares that received a user letter this round,
        /// stored as plain Square instances.
        /// </summary>
        public List<Square> DroppedSquares { get; set; } = null;

        /// <summary>
        /// True when the recorded hand indices contain four consecutive increasing values. For
        /// example, [2,3,4,5] counts 2, 3, 4 and then returns true, while [0,1,3,4] never goes
        /// above 2. A null list or fewer than four indices leaves the count at 1, giving false.
        /// </summary>
        public bool HaveContiguousLettersBeenInserted
        {
            get
            {
                // At least four letters are required to avoid detecting spec losers.
                const int LETTERS_TO_CHECK_NUMBER = 4;
                // From Human inserted letters, is there four contiguous inserted letters
                int contiguousInsertedLettersNumber = 1;
                // If there is less than 4 inserted letters, we avoid checking
                if ((InsertedLettersIndices != null) && (InsertedLettersIndices.Count >= LETTERS_TO_CHECK_NUMBER))
                {
                    for (int i = 1; (i < InsertedLettersIndices.Count) && (contiguousInsertedLettersNumber < LETTERS_TO_CHECK_NUMBER); i++)
                    {
                        // A break in the sequence restarts the run at the current index; the loop
                        // stops early once four in a row are found.
                        if (InsertedLettersIndices[i] != (InsertedLettersIndices[i - 1] + 1))
                        {
                            contiguousInsertedLettersNumber = 1;
                        }
                        else
                        {
                            contiguousInsertedLettersNumber++;
                        }
                    }
                }
                return (contiguousInsertedLettersNumber >= LETTERS_TO_CHECK_NUMBER);
            }
        }

        public bool IsDroppingLetters => (DroppedSquares != null) && DroppedSquares.Any();
        public bool IsRoundRunning => State == State.SEARCHING_FOR_WORD;

        /// <summary>
        /// Looks only at squares dropped this round, for a joker tile whose letter has not been
        /// chosen yet.
        /// </summary>
        public bool IsSomeJokerTileNotSet(Board board)
        {
            if (IsDroppingLetters)
            {
                foreach (Square square in DroppedSquares)
                {
                    if (board.GetBoardLetter(square).IsNotSetJoker)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// forceValid skips the anchoring result computed by the last UpdateWord.
        /// </summary>
        public bool IsCorrectlyAnchored(bool forceValid)
        {
            return forceValid || CorrectlyAnchored;
        }

        public void SetCurrentWord(NewWord currentWord)
        {
            CurrentWord = currentWord;
        }

        /// <summary>
        /// Rebuilds the entry state from a complete word and returns the letters taken from the
        /// hand, with ' ' for jokers. Leading squares already filled on the board are skipped, and
        /// the cursor starts at the first free square. Each remaining character then goes through
        /// AddLetter. The number of squares AddLetter walks also advances the index into the word,
        /// so squares skipped by simplified entry skip the matching characters.
        /// </summary>
        public IEnumerable<char> InitFromWord(Board board, int handLettersNumber, int handLetterIndex, NewWord newWord, HandLetters handLetters, GameSettings gameSettings, int odsNum, UpdateWordType updateWordType, bool optimizeFirstRoundScore)
        {
            IList<char> letters = new List<char>();

            int lettersToSkip = 0;
            SquareMove currentSquare = new SquareMove(newWord.StartingSquare);

            // The skip count doubles as the index of the first character still to enter. For
            // example, two filled squares at the start mean typing begins with word[2].
            while (currentSquare.IsValid && !board.IsFree(currentSquare))
            {
                lettersToSkip++;
                currentSquare.GoNext();
            }

            // Passing false for roundStart clears InsertedLettersIndices instead of replacing it.
            // NONE keeps Init from sending an empty word to spectators before any letter is
            // placed.
            Init(false, currentSquare, handLetters, gameSettings.MaxPlayedLettersNumber, UpdateWordType.NONE, PreviouslySelectedSquareState.UPDATE);

            string word = newWord.Word;
            while (lettersToSkip < word.Length)
            {
                char c = word[lettersToSkip];
                bool isJoke = newWord.IsJokerAt(lettersToSkip);

                // Only characters that land on an empty square are collected as hand letters.
                // Every character still goes through AddLetter so the cursor advances.
                if (board.GetBoardLetter(CurrentSquare).IsEmpty)
                {
                    letters.Add(isJoke ? ' ' : c);
                }

                // stillLettersInHand stays true while fewer letters have been collected than
                // handLettersNumber.
                int currentLetterIndex = AddLetter(board,
                                                   handLetterIndex,
                                                   handLettersNumber - letters.Count > 0,
                                                   c,
                                                   isJoke,
                                                   gameSettings,
                                                   odsNum,
                                                   true,
                                                   UpdateWordType.NONE,
                                                   optimizeFirstRoundScore);

                lettersToSkip += currentLetterIndex;
            }

            // The score and anchoring are computed once, after all letters are placed;
            // updateWordType decides whether spectators receive the result.
            UpdateWord(board,
                       gameSettings,
                       odsNum,
                       updateWordType,
                       optimizeFirstRoundScore);

            return letters;
        }
        public void ResetCurrentSquare()
        {
            CurrentSquare = null;
        }

        /// <summary>
        /// Does nothing unless both squares exist and are on the board. Copies are stored so that
        /// later cursor steps do not move the caller's objects, and both squares are marked for
        /// redraw.
        /// </summary>
        public void RestoreEntryCursor(SquareMove startSquare, SquareMove currentSquare)
        {
            if ((startSquare == null) || 
                (currentSquare == null) || 
                !startSquare.IsValid || 
                !currentSquare.IsValid)
            {
                return;
            }

            StartSquare = new SquareMove(startSquare);
            CurrentSquare = new SquareMove(currentSquare);
            PreviouslySelectedStartSquare = new SquareMove(startSquare);
            UpdatedSquares.Add(new Square(StartSquare));
            UpdatedSquares.Add(new Square(CurrentSquare));
        }

        /// <summary>
        /// Starts a fresh word: copies the start square into both StartSquare and CurrentSquare,
        /// snapshots the hand, and empties the dropped and highlighted squares and the current
        /// word.
        /// </summary>
        public void Init(bool roundStart, SquareMove startSquare, HandLetters handLetters, int maxPlayedLettersNumber, UpdateWordType updateWordType, PreviouslySelectedSquareState state = PreviouslySelectedSquareState.IDLE)
        {
            StartSquare = (startSquare == null) ? null : new SquareMove(startSquare);

            CurrentSquare = (startSquare == null) ? null : new SquareMove(startSquare);

            BaseHandLetters = new HandLetters(handLetters);

            DroppedSquares = new List<Square>();

            if (state != PreviouslySelectedSquareState.IDLE)
            {
                // Moves the first-round suggestion left as the letter limit grows past 8. A limit
                // of 7 gives column 7, 10 gives 5, and 15 or more gives 0.
                int startColIndex = Math.Max(0, 7 - Math.Max(0, maxPlayedLettersNumber - 8));

                PreviouslySelectedStartSquare = (state == PreviouslySelectedSquareState.FIRST_ROUND) ? new SquareMove(7, startColIndex, Direction.HORIZONTAL) :
                                                                                                       ((startSquare == null) ? null : new SquareMove(startSquare));
            }

            // Highlighting restarts from the start square alone, and only if it is on the board.
            UpdatedSquares.Clear();

            if ((startSquare != null) &&
                startSquare.IsValid)
            {
                UpdatedSquares.Add(new Square(startSquare));
            }

            // Only a round start creates the list. Otherwise the list is emptied, and it stays
            // null after ResetContiguousLetters, so contiguity tracking stays off until the next
            // round start.
            if (roundStart)
            {
                InsertedLettersIndices = new List<int>();
            }
            else
            {
                InsertedLettersIndices?.Clear();
            }

            ResetCurrentWordVars();
            DroppedSquares.Clear();

            // Only SPEC_SEND_UPDATE sends the now-empty word to spectators.
            if (updateWordType == UpdateWordType.SPEC_SEND_UPDATE)
            {
                TrySendSpecCurrentWord();
            }
        }

        /// <summary>
        /// Undoes the last typed letter. It drops the last recorded hand index, steps the cursor
        /// back, and returns the letter there to the hand if the user placed it. The result is the
        /// set of squares to redraw. When there is no cursor, only the hand index is removed.
        /// </summary>
        public IEnumerable<Square> TakeBackLastLetter(Board board, HandLetters currentHandLetters, GameSettings gameSettings, int odsNum, bool optimizeFirstRoundScore)
        {
            if ((InsertedLettersIndices != null) &&
                (InsertedLettersIndices.Count > 0))
            {
                InsertedLettersIndices.RemoveAt(InsertedLettersIndices.Count - 1);
            }

            ISet<Square> takenBackSquares = new HashSet<Square>();

            if (CurrentSquare != null)
            {
                // Plain Square copies are used because Square.Equals compares runtime types, so a
                // SquareMove would never match entries in UpdatedSquares or DroppedSquares.
                Square backtrackedSquare = new Square(CurrentSquare);

                bool simplifiedEntry = OptionsTool.IsOptionEnabled(OptionsMenuItem.SimplifiedEntry);

                if (CurrentSquare.IsValid)
                {
                    // The old cursor square is redrawn unless simplified entry is on and the hand
                    // is empty.
                    if (!currentHandLetters.IsEmpty ||
                        !simplifiedEntry)
                    {
                        takenBackSquares.Add(backtrackedSquare);
                    }
                }

                _ = UpdatedSquares.Remove(backtrackedSquare);

                // Steps back at least once. With simplified entry it keeps going past squares
                // whose letters were not added by the user, mirroring the forward skip in
                // GoToNextEntryTile.
                do
                {
                    CurrentSquare.GoBack();
                }
                while (simplifiedEntry && CurrentSquare.IsValid && !board.GetBoardLetter(CurrentSquare).IsUserAdded);

                _ = DroppedSquares.Remove(new Square(CurrentSquare));

                if (CurrentSquare.IsValid)
                {
                    if (board.GetBoardLetter(CurrentSquare).IsUserAdded)
                    {
                        // The letter is read back into the hand before RemoveTile, because
                        // PutBackLetterInHand takes it from the board.
                        PutBackLetterInHand(board, currentHandLetters, CurrentSquare);
                        board.RemoveTile(CurrentSquare);
                    }

                    takenBackSquares.Add(new Square(CurrentSquare));
                }

                // The word is always recomputed and sent after a step back, even when the cursor
                // left the board.
                UpdateWord(board,
                           gameSettings,
                           odsNum,
                           UpdateWordType.SPEC_SEND_UPDATE,
                           optimizeFirstRoundScore);
            }

            return takenBackSquares;
        }

        /// <summary>
        /// A joker goes back as ' ', whatever letter it had been set to. The square must hold a
        /// tile.
        /// </summary>
        public void PutBackLetterInHand(Board board, HandLetters currentHandLetters, Square square)
        {
            BoardLetter letter = board.GetBoardLetter(square);
            AssertTool.AssertIsTrue(!letter.IsEmpty);
            char c = letter.IsJoker ? ' ' : letter.Letter;
            _ = TryPutBackLetterInHand(currentHandLetters, c, null, $"la case {square}");
        }

        /// <summary>
        /// Returns false for a null hand, or when the hand already holds as many copies as it did
        /// before the round, which blocks restoring a letter twice. Otherwise the letter goes to a
        /// free preferred slot, or anywhere when there is no base hand, or the first free slot
        /// among its original positions, or else any free place. For example, an E that was at base
        /// indices 1 and 4 returns to slot 1 if it is empty.
        /// </summary>
        public bool TryPutBackLetterInHand(HandLetters currentHandLetters, char letter, int? preferredIndex, string source)
        {
            if (currentHandLetters == null)
            {
                return false;
            }

            if (BaseHandLetters != null && currentHandLetters.GetNumberOf(letter) >= BaseHandLetters.GetNumberOf(letter))
            {
                Logger.Log($"Ignored duplicate restoration of {(letter == ' ' ? "a joker" : "letter " + letter.ToString())} from {source}.");
                return false;
            }

            if (preferredIndex != null
                && preferredIndex >= 0
                && preferredIndex < currentHandLetters.MaxLettersNumber
                && currentHandLetters.GetLetterAt((int)preferredIndex) == null)
            {
                currentHandLetters.ReplaceLetterAt((int)preferredIndex, letter);
                return true;
            }

            if (BaseHandLetters == null)
            {
                currentHandLetters.AddLetter(letter);
                return true;
            }

            List<int> placesWhereTheLetterWas = BaseHandLetters.IndicesOf(letter);
            // The count check above means the base hand holds more copies than the current one, so
            // at least one original position exists.
            AssertTool.AssertIsTrue(placesWhereTheLetterWas.Count > 0);
            if (!currentHandLetters.AddLetterAtFirstPossiblePlace(placesWhereTheLetterWas, letter))
            {
                currentHandLetters.AddLetter(letter);
            }
            return true;
        }
        /// <summary>
        /// Places a letter freely on any square, records it, and derives the word direction and
        /// cursor from all drops. It returns the dropped square together with the cursor squares
        /// from before and after.
        /// </summary>
        public IEnumerable<Square> DropLetter(Board board, Square square, char letter, bool isJoker, GameSettings gameSettings, int odsNum, bool optimizeFirstRoundScore)
        {
            ISet<Square> squaresToUpdate = HandleDropOrPickLetterStart(square);

            UpdatedSquares.Add(new Square(square));

            // Dropping on an already recorded square does not add a duplicate entry.
            if (!DroppedSquares.Contains(square))
            {
                DroppedSquares.Add(new Square(square));
            }

            // The sort must run before UpdateFromCurrentDroppedLetters, which takes First and Last
            // as the word ends and walks forward between neighbours.
            DroppedSquares.Sort(new DroppedSquaresSortComparer());

            board.AddUserLetter(letter, isJoker, new Square(square));

            HandleDropOrPickLetterEnd(board,
                                      gameSettings,
                                      odsNum,
                                      squaresToUpdate,
                                      optimizeFirstRoundScore);

            return squaresToUpdate;
        }

        /// <summary>
        /// Reverses a drop. When currentHandLetters is null the tile is simply removed without
        /// returning a letter. The cursor is re-highlighted because the removed square may have
        /// been part of its highlight.
        /// </summary>
        public IEnumerable<Square> RemoveDroppedLetter(Board board, HandLetters currentHandLetters, Square square, GameSettings gameSettings, int odsNum, bool optimizeFirstRoundScore)
        {
            ISet<Square> squaresToUpdate = HandleDropOrPickLetterStart(square);

            _ = DroppedSquares.Remove(new Square(square));

            _ = UpdatedSquares.Remove(new Square(square));

            if (CurrentSquare != null)
            {
                UpdatedSquares.Add(new Square(CurrentSquare));
            }

            if (currentHandLetters != null)
            {
                PutBackLetterInHand(board, currentHandLetters, square);
            }

            // The tile is removed only after PutBackLetterInHand has read it from the board.
            board.RemoveTile(square);

            HandleDropOrPickLetterEnd(board,
                                      gameSettings,
                                      odsNum,
                                      squaresToUpdate,
                                      optimizeFirstRoundScore);

            return squaresToUpdate;
        }

        /// <summary>
        /// Captures the target square and the cursor before any change, so that together with
        /// HandleDropOrPickLetterEnd both the old and new cursor positions are redrawn.
        /// </summary>
        private ISet<Square> HandleDropOrPickLetterStart(Square square)
        {
            ISet<Square> squaresToUpdate = new HashSet<Square>();
            squaresToUpdate.Add(new Square(square));
            AddCurrentSquareIfValid(squaresToUpdate);
            return squaresToUpdate;
        }

        private void HandleDropOrPickLetterEnd(Board board, GameSettings gameSettings, int odsNum, ISet<Square> squaresToUpdate, bool optimizeFirstRoundScore)
        {
            UpdateFromCurrentDroppedLetters(board,
                                            gameSettings,
                                            odsNum,
                                            optimizeFirstRoundScore);

            AddCurrentSquareIfValid(squaresToUpdate);
        }

        private void AddCurrentSquareIfValid(ISet<Square> squaresToUpdate)
        {
            if (IsEnteringWord && (CurrentSquare != null) && CurrentSquare.IsValid)
            {
                squaresToUpdate.Add(new Square(CurrentSquare));
            }
        }

        /// <summary>
        /// Rebuilds StartSquare and the cursor from the dropped squares. A single drop is treated
        /// as horizontal, and several drops must form a gapless line. No drops, or drops that do
        /// not form a line, clear the word and cursor and send that empty state to spectators.
        /// </summary>
        public void UpdateFromCurrentDroppedLetters(Board board, GameSettings gameSettings, int odsNum, bool optimizeFirstRoundScore)
        {
            Direction? wordDirection = (DroppedSquares.Count == 1) ? Direction.HORIZONTAL : GetDroppedWordDirection(board);

            if (wordDirection != null)
            {
                StartSquare = new SquareMove(DroppedSquares.First(), (Direction)wordDirection);
                // The cursor starts on the last dropped square and GoToNextEntryTile moves it past
                // that square, further over filled squares in simplified entry.
                CurrentSquare = new SquareMove(DroppedSquares.Last(), (Direction)wordDirection);
                _ = GoToNextEntryTile(board);
                PreviouslySelectedStartSquare = StartSquare;
                UpdatedSquares.Add(new Square(CurrentSquare));

                UpdateWord(board,
                           gameSettings,
                           odsNum,
                           UpdateWordType.SPEC_SEND_UPDATE,
                           optimizeFirstRoundScore);
            }
            else
            {
                ResetCurrentWordVars();
                ResetCurrentSquare();
                StartSquare = null;
                PreviouslySelectedStartSquare = null;
                TrySendSpecCurrentWord();
            }
        }

        private void TrySendSpecCurrentWord()
        {
            Managers.UiManager.CommonUiManager.CurrentClient.TrySendSpecCurrentWord(OnlineWord.BuildFromWord(CurrentWord), CurrentSquare);
        }

        /// <summary>
        /// Relies on DroppedSquares being sorted. The first square fixes the reference line and
        /// column, and the second decides the orientation. Every later square must share that line
        /// or column, and every square between consecutive drops must hold a tile. For example,
        /// drops at (7,3) and (7,6) are horizontal, and a free (7,4) or (7,5) gives null.
        /// </summary>
        private Direction? GetDroppedWordDirection(Board board)
        {
            int currentLine = -1, currentCol = -1;
            bool? isHorizontal = null;                   // null if undefined

            for (int i = 0; i < DroppedSquares.Count; i++)
            {
                Square s = DroppedSquares[i];
                if (currentLine == -1 && currentCol == -1)
                {
                    currentLine = s.LineIndex;
                    currentCol = s.ColIndex;
                    continue;
                }
                if (!isHorizontal.HasValue)
                {
                    if (s.LineIndex == currentLine)
                    {
                        isHorizontal = true;
                    }
                    else if (s.ColIndex == currentCol)
                    {
                        isHorizontal = false;
                    }
                    else
                    {
                        // Letters forbidden combinations
                        return null;
                    }
                }
                else if (isHorizontal.Value && s.LineIndex != currentLine)
                {
                    // Letters forbidden combinations
                    return null;
                }
                else if (!isHorizontal.Value && s.ColIndex != currentCol)
                {
                    // Letters forbidden combinations
                    return null;
                }

                Direction direction = isHorizontal.Value ? Direction.HORIZONTAL : Direction.VERTICAL;
                // lastSquare starts on the previous drop and walks forward until it equals
                // previousSquare, the current drop. Both share the direction, so Equals can match.
                SquareMove lastSquare = new SquareMove(DroppedSquares[i - 1], direction);
                SquareMove previousSquare = new SquareMove(s, direction);

                do
                {
                    _ = lastSquare.GoNext();
                    AssertTool.AssertIsTrue(lastSquare.IsValid);
                    if (board.IsFree(lastSquare))
                    {
                        // Letters forbidden combinations
                        return null;
                    }
                } while (!previousSquare.Equals(lastSquare));
            }

            // With zero or one dropped square the orientation is never set, and the result is
            // null.
            return (isHorizontal != null) ? (isHorizontal.Value ? Direction.HORIZONTAL : Direction.VERTICAL) : (Direction?)null;
        }

        // Returns the number of squares walked to find the next letter. Usually 1 except in easy mode where some squares can have been skipped.
        public int AddLetter(Board board, int handLetterIndex, bool stillLettersInHand, char letter, bool isJoker, GameSettings gameSettings, int odsNum, bool addLetterFromHand, UpdateWordType updateWordType, bool optimizeFirstRoundScore)
        {
            if (addLetterFromHand)
            {
                if (InsertedLettersIndices != null && handLetterIndex != -1)
                {
                    InsertedLettersIndices.Add(handLetterIndex);
                }
                if (board.GetBoardLetter(CurrentSquare).IsEmpty && !DroppedSquares.Contains(CurrentSquare))
                {
                    DroppedSquares.Add(new Square(CurrentSquare));
                }
                board.AddUserLetter(letter, isJoker, new Square(CurrentSquare));
            }

            int lettersTraversed = GoToNextEntryTile(board);
            if (DoesCurrentSquareNeedToBeUpdated(board, stillLettersInHand))
            {
                UpdatedSquares.Add(new Square(CurrentSquare));
            }

            if (updateWordType != UpdateWordType.NONE)
            {
                UpdateWord(board, gameSettings, odsNum, updateWordType, optimizeFirstRoundScore);
            }
            return lettersTraversed;
        }

        /// <summary>
        /// The cursor square is redrawn only when it is on the board and either letters remain in
        /// hand or, without simplified entry, it already holds a tile.
        /// </summary>
        public bool DoesCurrentSquareNeedToBeUpdated(Board board, bool stillLettersInHand)
        {
            bool simplifiedEntry = OptionsTool.IsOptionEnabled(OptionsMenuItem.SimplifiedEntry);
            return CurrentSquare.IsValid && (stillLettersInHand || (!simplifiedEntry && !board.IsFree(CurrentSquare)));
        }

        /// <summary>
        /// Anchoring is always recomputed from StartSquare. The word is only computed when the
        /// cursor has moved off the start square, but the possibly null word is sent either way.
        /// </summary>
        private void UpdateWord(Board board, GameSettings gameSettings, int odsNum, UpdateWordType updateWordType, bool optimizeFirstRoundScore)
        {
            ResetCurrentWordVars();
            CorrectlyAnchored = PointTools.IsWordCorrectlyAnchored(board, StartSquare);

            if (updateWordType == UpdateWordType.SPEC_SEND_UPDATE)
            {
                if (!CurrentSquare.Equals(StartSquare))
                {
                    // Workaround for 1-letter words
                    SquareMove startSquare = StartSquare;
                    // A one-letter word along the entry direction that touches letters across is
                    // scored along the orthogonal direction, where the real word lies.
                    if (PointTools.IsOneLetterLengthWord(board, StartSquare) && IsThereAdjacentLetter(board, StartSquare))
                    {
                        startSquare = StartSquare.OrthogonalSquare;
                    }

                    SetCurrentWord(PointTools.ComputeScore(board, startSquare, NotExistingWords, gameSettings, odsNum));

                    // The computed points are replaced by the best points the word could score at
                    // any first-round position.
                    if (optimizeFirstRoundScore)
                    {
                        int points = GetOptimizeFirstRoundScore(CurrentWord, gameSettings);
                        CurrentWord.Points = points;
                    }
                }

                TrySendSpecCurrentWord();
            }
        }

        private static bool IsThereAdjacentLetter(Board board, SquareMove square)
        {
            // Each OrthogonalSquare call builds a new instance, so GoBack and GoNext change two
            // separate copies.
            SquareMove orthogonalPreviousSquare = square.OrthogonalSquare.GoBack();
            SquareMove orthogonalNextSquare = square.OrthogonalSquare.GoNext();

            if (orthogonalPreviousSquare.IsValid && !board.IsFree(orthogonalPreviousSquare))
            {
                return true;
            }

            if (orthogonalNextSquare.IsValid && !board.IsFree(orthogonalNextSquare))
            {
                return true;
            }

            return false;
        }

        private static int GetOptimizeFirstRoundScore(NewWord enteredUserWord, GameSettings gameSettings)
        {
            int bestPoints = -1;
            for (int tryPos = 8 - enteredUserWord.Word.Length; tryPos <= 7; tryPos++)
            {
                SquareMove startingSquare = new SquareMove(7, tryPos, Direction.HORIZONTAL);
                int points = PointTools.ComputeFirstWordRoundPoints(enteredUserWord.Word, enteredUserWord.JokerIndices, startingSquare, gameSettings);
                bestPoints = Math.Max(bestPoints, points);
            }
            return bestPoints;
        }

        private void ResetCurrentWordVars()
        {
            CorrectlyAnchored = true;
            SetCurrentWord(null);
            NotExistingWords.Clear();
        }

        /// <summary>
        /// Always steps at least once and returns the number of steps taken. With simplified entry
        /// it keeps stepping while the square is on the board and filled. For example, from column
        /// 3 with columns 4 and 5 filled it stops at 6 and returns 3.
        /// </summary>
        private int GoToNextEntryTile(Board board)
        {
            const int one = 1;

            int squaresTraversed = 0;
            bool simplifiedEntry = OptionsTool.IsOptionEnabled(OptionsMenuItem.SimplifiedEntry);
            bool shouldContinue;
            do
            {
                _ = CurrentSquare.GoNext();
                squaresTraversed += one;
                shouldContinue = CurrentSquare.IsValid && !board.GetBoardLetter(CurrentSquare).IsEmpty;
            }
            while (shouldContinue && simplifiedEntry);

            return squaresTraversed;
        }

        /// <summary>
        /// IDLE and WORD_VALIDATED move to searching, and searching moves to validated. Any other
        /// state, such as GAME_ENDED, triggers the assertion.
        /// </summary>
        public void GoToNextStep()
        {
            switch (State)
            {
                case State.IDLE:
                case State.WORD_VALIDATED:
                    SetSearchingForWordState();
                    break;

                case State.SEARCHING_FOR_WORD:
                    SetWordValidatedState();
                    break;

                default:
                    AssertTool.ShouldNotBeCalled();
                    break;
            }
        }

        public void CancelCurrentRound(int movesNumber)
        {
            // With no moves played yet the state returns to IDLE, otherwise to WORD_VALIDATED.
            State = (movesNumber == 0) ? State.IDLE : State.WORD_VALIDATED;
        }

        public void SetWordValidatedState()
        {
            State = State.WORD_VALIDATED;
        }

        public void SetSearchingForWordState()
        {
            State = State.SEARCHING_FOR_WORD;
        }

        public void SetGameEndedState()
        {
            State = State.GAME_ENDED;
        }

        /// <summary>
        /// A null word is never counted as exceeding the limit.
        /// </summary>
        public static bool IsLettersNumberInvalid(int maxPlayedLettersNumber, NewWord newWord)
        {
            return (newWord != null) && (newWord.UsedFromHandLettersNumber > maxPlayedLettersNumber);
        }

        public void ResetContiguousLetters()
        {
            // With the list null, AddLetter stops recording indices and
            // HaveContiguousLettersBeenInserted returns false until Init runs with roundStart
            // true.
            InsertedLettersIndices = null;
        }

        public void UpdateCurrentSquare(SquareMove currentSquare)
        {
            // Stores the caller's instance itself, so later cursor steps also move the caller's
            // object, unlike Init and RestoreEntryCursor, which copy.
            CurrentSquare = currentSquare;
            _ = UpdatedSquares.Add(currentSquare);
        }
    }
}
