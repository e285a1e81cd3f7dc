/*
 * Routes the player's board and hand input for manual word entry, and keeps the menus, chat,
 * contest countdown and mobile layouts in step with the game session. Input handlers (top-word
 * picks, taps, clicks, drags and drops) mostly pass the TryEnterOnlineModeWord gate first. They
 * then change the shared word state through TrainingManager, Board and HandLetters, and redraw
 * only the squares returned by those calls plus the hand, score and control buttons. The contest
 * countdown keeps an absolute end time and is advanced by UpdateContestTimer; when it reaches zero
 * it stops and tells the client, unless the player is spectating. Menu visibility is decided by
 * the boolean properties here, which MoreMenuButtonClicked checks again when a button is pressed.
 * The mobile refresh methods re-derive every button's visibility from the client's game state each
 * time they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Tile;
using Board;
using Managers.Menus;
using ClientServer;
using Modal;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Direction = Board.Direction;

namespace Managers.UiManager
{
    /// <summary>
    /// Manager with methods specific for single player and online games
    /// </summary>
    public partial class GameUiManager : CommonUiManager
    {
#region Specific top words

        /// <summary>
        /// Replaces whatever word is on the board with the chosen top word. Existing letters are
        /// taken back first, then the chosen word is placed and its letters are removed from the
        /// hand. The selected list index is stored so the list highlights the word now shown.
        /// </summary>
        public void TryManuallySelectSpecTopWord(NewWord chosenWord, int itemClickedIndex)
        {
            // Nothing changes when the player may not enter a word; the gate has already shown the
            // reason as a toast.
            if (!TryEnterOnlineModeWord())
            {
                return;
            }
            
            // The squares cleared here are kept so they can be redrawn together with the squares
            // the new word fills.
            IEnumerable<Square> squaresToUpdate = TakeBackAllLetters(null, TrainingManager.UpdateWordType.NONE, true);

            AssertTool.AssertNotNull(chosenWord);
            // InitFromWord places the word and returns the letters it used, which are removed from
            // HandLetters below so the same tiles are not both on the board and in the hand.
            var letters = TrainingManager.InitFromWord(Board, HandLetters.LettersNumber, -1, chosenWord, HandLetters, StoredGameSettings, StoredOdsNum, TrainingManager.UpdateWordType.SPEC_SEND_UPDATE, false);
            // Both sets of squares are redrawn, so tiles from the old word do not stay visible
            // where the new word does not overlap.
            squaresToUpdate = squaresToUpdate.Concat(TrainingManager.UpdatedSquares);
            
            // Must follow InitFromWord, because it removes exactly the letters that call reports
            // as used.
            HandLetters.RemoveLetters(letters);
            
            UpdateBoardUi(squaresToUpdate);
            UpdateWordBoardScore();
            UpdateHandUi();
            UpdateSpecTopWordsSelectedIndex(itemClickedIndex);
            UpdateHandLettersControlButtons();
        }

        /// <summary>
        /// Clears the word placed from the top-words list and passes -1 as the selected index after
        /// redrawing the freed squares.
        /// </summary>
        public void TryUnselectSpecTopWord()
        {
            if (!TryEnterOnlineModeWord()) {
                return;
            }

            IEnumerable<Square> squaresToUpdate = TakeBackAllLetters(null, TrainingManager.UpdateWordType.NONE, true);
            UpdateBoardUi(squaresToUpdate);
            UpdateWordBoardScore();
            UpdateHandUi();
            UpdateSpecTopWordsSelectedIndex(-1);
            UpdateHandLettersControlButtons();
        }

        private void UpdateSpecTopWordsSelectedIndex(int newIndex)
        {
            TopWordsListManager.UpdateSelectedItemIndex(newIndex);
        }

#endregion

        /// <summary>
        /// Dragging needs all of these: a session, no pause, a running round, a client that can see
        /// its own letters, and not being in replay.
        /// </summary>
        public bool CanDragLetter()
        {
            return CanInteractWithGameSession && !IsGameInPause &&
                   TrainingManager.IsRoundRunning && CurrentClient != null &&
                   CurrentClient.CanISeeMyLetters && !IsInReplay;
        }

        /// <summary>
        /// The tile leaves HandLetters as soon as a drag starts. TryPutBackDraggedLetterInHand is
        /// the path that returns it to the hand.
        /// </summary>
        public void PickLetterFromHand(int handTileIndex)
        {
            HandLetters.RemoveAt(handTileIndex);
            UpdateHandUi();
        }

        public bool TryPutBackDraggedLetterInHand(int handTileIndex, char letter, bool isJoker)
        {
            // A joker goes back into the hand as a blank space, whatever letter it was playing on
            // the board.
            char letterToInsert = isJoker ? ' ' : letter;
            bool putBack = TrainingManager.TryPutBackLetterInHand(HandLetters, letterToInsert, handTileIndex, "un glisser-deposer Windows");

            // The hand is redrawn only when TrainingManager accepted the letter back; on false the
            // caller keeps the tile.
            if (putBack)
            {
                UpdateHandUi();
            }

            return putBack;
        }

        /// <summary>
        /// A null square means undo the most recently entered letter. A given square means remove
        /// that particular dropped letter.
        /// </summary>
        public void TakeBackLetter(Board.Square boardSquareToTakeBack = null, bool updateHand = true)
        {
            // Any manual change means the board no longer matches a selected top word, so the list
            // selection is cleared first.
            ResetSpecTopWordsSelectedIndex();
            // Also decides below whether this counts as a drop, which controls whether the
            // malformed-word toast may appear.
            bool takeBackLastLetter = boardSquareToTakeBack == null;
            //Update the word ui with the taken back letter
            var squaresToUpdate = takeBackLastLetter
                ? TrainingManager.TakeBackLastLetter(Board, HandLetters, StoredGameSettings, StoredOdsNum, optimizeFirstRoundScore: false)
                : TrainingManager.RemoveDroppedLetter(Board, updateHand ? HandLetters : null, boardSquareToTakeBack, StoredGameSettings, StoredOdsNum, optimizeFirstRoundScore: false);
            
            // Redraw order: validate button, hand, the squares returned by TrainingManager, hand
            // control buttons, then the word score.
            UpdateValidateButtonState();
            UpdateHandUi();
            UpdateBoardUi(squaresToUpdate);
            UpdateHandLettersControlButtons();
            // droppingLetter is true only when a specific square was removed, not when undoing the
            // last letter.
            UpdateCurrentWordScoreUi(takingBackLetter : true, droppingLetter: !takeBackLastLetter);
        }

        /// <summary>
        /// Dropping a letter straight onto the board is offered only on desktop; elsewhere letters
        /// are entered from a chosen start tile.
        /// </summary>
        public static bool CanDropLetterOnBoard()
        {
            return PlatformTool.IsDesktop;
        }

        public void DropLetterOnBoard(char letterToDrop, bool joker, Square boardSquare)
        {
            // TrainingManager returns the squares touched by the drop, and only those are redrawn.
            var squaresToUpdate = TrainingManager.DropLetter(Board, boardSquare, letterToDrop, joker, StoredGameSettings, StoredOdsNum, optimizeFirstRoundScore: false);
            UiUpdateAfterLetterAdd(squaresToUpdate, true);
        }

        /// <summary>
        /// Shared refresh after a letter is added; droppingLetter is forwarded to the score update,
        /// where it allows the malformed-word toast.
        /// </summary>
        private void UiUpdateAfterLetterAdd(IEnumerable<Square> squaresToUpdate, bool droppingLetter)
        {
            ResetSpecTopWordsSelectedIndex();
            // Checked before the other refreshes so the warning appears as soon as the word grows
            // past the limit.
            TryShow8LettersInvalidMessage();
            UpdateHandLettersControlButtons();
            UpdateValidateButtonState();
            UpdateCurrentWordScoreUi(false, droppingLetter);
            UpdateBoardUi(squaresToUpdate);
            UpdateHandUi();
            RefreshHandTouchPreview();
        }

        /// <summary>
        /// Shows the warning only when a current word exists and its letter count is invalid for
        /// the game's MaxPlayedLettersNumber.
        /// </summary>
        private void TryShow8LettersInvalidMessage()
        {
            if (TrainingManager.CurrentWord != null && TrainingManager.IsLettersNumberInvalid(StoredGameSettings.MaxPlayedLettersNumber, TrainingManager.CurrentWord))
            {
                ShowTooManyLettersInsertedMessage(StoredGameSettings);
            }
        }

        protected void ShowTooManyLettersInsertedMessage(GameSettings gameSettings)
        {
            ModalsManager.DisplayAskModal("Mot invalide", 
                "Les mots de plus de " + gameSettings.MaxPlayedLettersNumber + " lettres ne sont pas valides en partie " + gameSettings.GetDisplayName() + ".");
        }

        /// <summary>
        /// Reads the current word from TrainingManager, updates the word display, then the board
        /// score. When no word is formed the overload below receives null.
        /// </summary>
        private void UpdateCurrentWordScoreUi(bool takingBackLetter = false, bool droppingLetter = false)
        {
            NewWord userWord = TrainingManager.CurrentWord;
            UpdateCurrentWordScoreUi(userWord, takingBackLetter, droppingLetter);
            UpdateWordBoardScore();
        }

        /// <summary>
        /// On mobile the word-info button is refreshed and any malformed-word toast is hidden
        /// whatever the flags say. On desktop a formed word is shown and the toast hidden. A null
        /// word after a take-back or drop resets the layout, and only a drop raises the
        /// malformed-word toast. A null word with both flags false changes nothing.
        /// </summary>
        private void UpdateCurrentWordScoreUi(NewWord userWord, bool takingBackLetter, bool droppingLetter)
        {
            if (PlatformTool.IsMobile)
            {
                UpdateMobileWordInfoLayout(userWord);
                TryHideMalformedWordToast();
                return;
            }
            
            if (userWord != null)
            {
                lastEnteredWordLayout.UpdateEnteredWord(userWord, ShouldShowWordInfoIcon, CurrentClient.IsSpectatingOrWaitingForNewGame);
                TryHideMalformedWordToast();
            }
            else if (takingBackLetter || droppingLetter)
            {
                ResetLastEnteredWordLayout();
                if (droppingLetter)
                {
                    TryShowMalformedWordToast();
                }
            }
        }
        
        /// <summary>
        /// At initialisation there is no previous round result, so null is passed.
        /// </summary>
        private void InitMobileWordInfoLayout()
        {
            UpdateMobileWordInfoLayout(previousRoundResult: null);
        }
        
        /// <summary>
        /// This method only updates the button state (enabled or not) and the task (dico info if game ended, dico otherwise).
        /// It does not update the trimmed word info.
        /// </summary>
        private void UpdateMobileWordInfoLayout(ClassicRoundResult previousRoundResult)
        {
            // Returns early without a session, because GameSessionClient is read right after.
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            // No word is passed here. The last argument is true only once the game has ended and
            // the view is not a replay.
            mobileWordAndDictLayout.mobileWordInfoButton.UpdateWord(client, null, previousRoundResult, client.Id, client.IsGameEnded && !IsInReplay);
        }

        /// <summary>
        /// Same as the overload above, but shows the given word and takes the previous round result
        /// from the client's LastRoundResult.
        /// </summary>
        private void UpdateMobileWordInfoLayout(NewWord word)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            ClassicClient client = GameSessionClient;
            ClassicRoundResult previousRoundResult = client.LastRoundResult;
            mobileWordAndDictLayout.mobileWordInfoButton.UpdateWord(client, word, previousRoundResult, client.Id, client.IsGameEnded && !IsInReplay);
        }

        /// <summary>
        /// Uses the fixed MalformedWordToastId so TryHideMalformedWordToast can remove this toast
        /// once a valid word forms.
        /// </summary>
        private void TryShowMalformedWordToast()
        {
            ShowToast(MalformedWordToastMessage, PlatformTool.IsDesktop, false, false, MalformedWordToastId);
        }

        private void TryHideMalformedWordToast()
        {
            toastManager.TryHideToast(MalformedWordToastId);
        }

        /// <summary>
        /// The joker modal receives the current word only when it has at least two letters. With no
        /// word, or a single letter, it receives null.
        /// </summary>
        public void ChooseJokerLetterFromDrag(Square boardSquare)
        {
            string word = TrainingManager.CurrentWord?.Word;
            ModalsManager.DisplayChooseJokerLetterModal(boardSquare, word == null || word.Length == 1 ? null : word);
        }

        /// <summary>
        /// Explains the mobile gesture for entering a word: press the start square, slide right or
        /// down until the arrow appears, release, then tap hand letters.
        /// </summary>
        public void DisplayTileDroppedOnBoardDialog()
        {
            ModalsManager.DisplayAskModal("Insertion de mot", 
                "Pour insérer un mot sur le plateau :\n" +
                   "    1. //Appuyez sur la case de départ// de votre mot\n" +
                   "    2. //En restant appuyé//, allez //vers la droite// (pour rentrer un mot horizontal) ou //vers le bas// (pour un mot vertical)\n" +
                   "    3. Lorsque une petite flèche noire apparaît, //relâchez le doigt//\n" +
                   "    4. //Cliquez sur les lettres de votre main// pour les insérer"
            );
        }

        /// <summary>
        /// Try to enter a word in online mode.
        /// * We should be in online mode
        /// * We should have drawn letters
        /// </summary>
        /// <returns> True if we are allowed to manually enter a word, false if not. </returns>
        public bool TryEnterOnlineModeWord()
        {
            // Without a session nothing can be entered, and no toast is shown in that case.
            if (!CanInteractWithGameSession)
            {
                return false;
            }

            ClassicClient client = GameSessionClient;
            // The opponent-out-of-letters reason applies only to a player who is not spectating or
            // waiting and whose game has not ended.
            string cantEnterWordReason = client.SomePlayerHasNoMoreLetters && !client.IsSpectatingOrWaitingForNewGame
                                         && !client.IsGameEnded
                                             ? "Vous ne pouvez pas entrer de mot car votre adversaire n'a plus de lettres"
                                             : null;
            // When that reason does not apply, the client's CanEnterWord supplies a reason string,
            // or null when entry is allowed.
            cantEnterWordReason ??= client.CanEnterWord;
            // Any non-null reason is shown as a toast, and the caller must stop.
            if (cantEnterWordReason != null)
            {
                ShowToast(cantEnterWordReason);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A tap that carries a direction selects a start tile in that direction. A tap without a
        /// direction only cancels the current insertion, or shows a hint on how to slide.
        /// </summary>
        public void BoardTileTapped(Square square, Direction? direction)
        {
            if (!TryEnterOnlineModeWord())
            {
                return;
            }

            if (direction != null)
            {
                //Only mobile can tap with direction
                SelectBoardStartTile(square, direction.Value);
                return;
            }

            // When there is no insertion to cancel, the tap is treated as an attempt to enter a
            // word without sliding, so the hint is shown.
            bool canCancelCurrentWordInsertion = TryCancelCurrentWordInsertion();
            if (!canCancelCurrentWordInsertion)
            {
                ShowToast("Déplacez votre doigt vers la droite ou vers le bas pour rentrer un mot");
            }
        }

        /// <summary>
        /// Mobile only: shows the arrow while the finger is still sliding, before the start tile is
        /// confirmed.
        /// </summary>
        public void ShowBoardDirectionPreview(Square square, Direction direction)
        {
            if (CanInteractWithGameSession && PlatformTool.IsMobile)
            {
                BoardLayers.arrowLayer.ShowAt(square, direction);
            }
        }

        /// <summary>
        /// Hides the arrow on mobile; other platforms never show it.
        /// </summary>
        public void HideBoardDirectionPreview()
        {
            if (PlatformTool.IsMobile)
            {
                BoardLayers.arrowLayer.Hide();
            }
        }

        /// <summary>
        /// Click-based selection. When the insertion point for the clicked square is where the
        /// current arrow already is, the direction is switched to the orthogonal one. Example:
        /// clicking again on the square that holds the horizontal arrow starts a vertical word
        /// there.
        /// </summary>
        public void BoardTileClicked(SquareMove square)
        {
            if (!TryEnterOnlineModeWord())
            {
                return;
            }
            
            // The search follows the direction carried by the SquareMove, starting at the clicked
            // square.
            SquareMove wordInsertionSquareMove = GetWordInsertionTile(square);

            //No empty tile found in the given direction
            if (wordInsertionSquareMove == null)
            {
                //Display a message error from that tap
                ShowCantInsertWordHereToast();
            }
            else if (wordInsertionSquareMove.Equals(TrainingManager.CurrentSquare))
            {
                //If the current square is directly before the direction of the arrow, insert the word in the other direction
                square = square.OrthogonalSquare;
            }

            // The start tile is selected with the possibly switched square; SelectBoardStartTile
            // looks up the insertion point again itself.
            SelectBoardStartTile(square);
        }

        private void SelectBoardStartTile(Square square, Direction direction)
        {
            // Packs the square and direction from a mobile slide into a SquareMove.
            SelectBoardStartTile(new SquareMove(square, direction));
        }

        private void SelectBoardStartTile(SquareMove square)
        {
            // The insertion square can differ from the tapped square when simplified entry skips
            // letters already on the board.
            SquareMove wordInsertionSquareMove = GetWordInsertionTile(square);
            if (wordInsertionSquareMove == null)
            {
                //No empty tile found in the given direction
                //Display a message error from that tap
                ShowCantInsertWordHereToast();
                return;
            }

            /* Clean the previous letters if any and set everything up before entering the letter */

            //Take back all the currently written letters (in the word insertion square)
            var squaresToUpdate = TakeBackAllLetters(wordInsertionSquareMove, TrainingManager.UpdateWordType.SPEC_SEND_UPDATE, true);

            // Both flags are false, so an empty word after the reset does not raise the
            // malformed-word toast.
            UpdateCurrentWordScoreUi(false, false);
            UpdateHandUi();
            UpdateBoardUi(squaresToUpdate);
            UpdateHandLettersControlButtons();
        }

        private void ShowCantInsertWordHereToast()
        {
            ShowToast("Vous ne pouvez pas insérer un mot ici", PlatformTool.IsDesktop, true);
        }

        /// <summary>
        /// Walks along the direction using a new SquareMove built from the argument and moved with
        /// GoNext. Returns it, or null once it leaves the board.
        /// </summary>
        private SquareMove GetWordInsertionTile(SquareMove square)
        {
            //Find the word insertion square, which is the first empty square in the direction of the square tapped
            SquareMove wordInsertionSquareMove = new SquareMove(square);
            // Squares are skipped only when simplified entry is on and the square holds a letter
            // not added by the user. With the option off the loop never runs and the tapped square
            // is returned even if occupied. Example: with it on, tapping a board letter whose next
            // square to the right is empty returns that empty square.
            while (wordInsertionSquareMove.IsValid && !Board.GetBoardLetter(wordInsertionSquareMove).IsEmpty && (IsSimplifiedEntryEnabled && !Board.GetBoardLetter(wordInsertionSquareMove).IsUserAdded))
            {
                wordInsertionSquareMove.GoNext();
            }

            //No empty tile found in the given direction
            return !wordInsertionSquareMove.IsValid ? null : wordInsertionSquareMove;
        }

        /// <summary>
        /// Read from the options on every access, so a change takes effect on the next tap.
        /// </summary>
        public static bool IsSimplifiedEntryEnabled => OptionsTool.IsOptionEnabled(OptionsMenuItem.SimplifiedEntry);

        public bool CanManuallyAddWord => CanInteractWithGameSession && TrainingManager.IsRoundRunning;

        /// <summary>
        /// On desktop, squares holding user-added letters are not highlighted. On other platforms
        /// any square is highlighted while manual entry is allowed.
        /// </summary>
        public bool CanHighlightBoardTile(BoardTile boardTile)
        {
            return CanManuallyAddWord && (!PlatformTool.IsDesktop || !Board.GetBoardLetter(boardTile.Square).IsUserAdded);
        }

        /// <summary>
        /// Click on the right mouse button will cancel the word insertion.
        /// </summary>
        public void CancelWordInsertionWithRightClick()
        {
            // Outside a running round a right click does nothing.
            if (TrainingManager.IsRoundRunning)
            {
                TryCancelCurrentWordInsertion();
            }
        }

        #region Contest time

        /// <summary>
        /// True from StartContestTimer until StopContestTimer; UpdateContestTimer does nothing
        /// while it is false.
        /// </summary>
        private bool IsContestTimerRunning { get; set; }
        /// <summary>
        /// Absolute end time on the StopwatchUtils tick clock, in milliseconds.
        /// </summary>
        private double ContestEndTimeMs { get; set; }
        /// <summary>
        /// Last whole-second value written to the button, so the text is only rewritten when the
        /// displayed second changes.
        /// </summary>
        private int LastContestDisplayedSeconds { get; set; }

        private void StartContestTimer()
        {
            IsContestTimerRunning = true;
            // With no current client the duration is 0, so the timer ends at its first update.
            ContestEndTimeMs = StopwatchUtils.CurrentTickTimeMillis() + (CurrentClient?.ContestTimeMs ?? 0);
            // No real countdown value can equal Int32.MinValue, since displayed seconds are at
            // least 0, so the first update always writes the button text.
            LastContestDisplayedSeconds = Int32.MinValue;
        }

        public void StopContestTimer()
        {
            IsContestTimerRunning = false;
            ResetContestButtonText();
        }

        private void ResetContestButtonText()
        {
            ContestButton.ResetTimer();
        }
        
        /// <summary>
        /// Meant to be called repeatedly. Stops the timer and notifies the client once the
        /// remaining time goes negative.
        /// </summary>
        private void UpdateContestTimer()
        {
            if (!IsContestTimerRunning)
            {
                return;
            }

            // While paused only the display is frozen. ContestEndTimeMs is not moved, so time
            // spent paused still counts toward the end.
            if (IsGameInPause)
            {
                return;
            }
            
            bool contestTimeEnded = UpdateContestTime();
            if (contestTimeEnded)
            {
                StopContestTimer();
                // Spectators and players waiting for a new game only see the countdown stop; they
                // do not report the end to the client.
                if (!CurrentClient.IsSpectatingOrWaitingForNewGame)
                {
                    CurrentClient.EndContestTime(false);
                }
            }
        }

        /// <summary>
        /// Shows the remaining whole seconds, rounded up, and returns true once the end time has
        /// passed.
        /// </summary>
        private bool UpdateContestTime()
        {
            // Despite its name, this value is in seconds, with a fractional part.
            double msUntilEnd = (ContestEndTimeMs - StopwatchUtils.CurrentTickTimeMillis()) / 1000.0;
            // Rounded up and clamped at 0. Example: 2300 ms left gives 2.3, shown as 3; 100 ms
            // past the end gives -0.1, shown as 0.
            int secondsUntilEnd = Mathf.Max(0, (int)Mathf.Ceil((float)msUntilEnd));
            if (secondsUntilEnd != LastContestDisplayedSeconds)
            {
                LastContestDisplayedSeconds = secondsUntilEnd;
                // The whole seconds are turned back into milliseconds for the formatter, e.g. 3
                // becomes 3000.
                ContestButton.SetTimer(TimeTool.FormatMsToSeconds(secondsUntilEnd * 1000), Colors.BoardTripleWordTileColor);
            }
            
            // At exactly zero the timer keeps running; it ends on the next update once the value
            // turns negative.
            return msUntilEnd < 0;
        }

        #endregion

        #region More and options menus

        #region Methods called from outside

        /// <summary>
        /// Public entry point for the menu button; the session gate is inside OpenMoreMenu.
        /// </summary>
        public void MenuButtonClicked()
        {
            OpenMoreMenu();
        }

        /// <summary>
        /// Public entry point for the options button, also reached from the OPTIONS item of the
        /// more menu.
        /// </summary>
        public void OptionsButtonClicked()
        {
            OpenOptionsMenu();
        }

        #endregion

        /// <summary>
        /// Without an interactive session the menu is not opened.
        /// </summary>
        private void OpenMoreMenu()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            menusManager.OpenMoreMenu(this);
        }

        /// <summary>
        /// Same session gate as the more menu.
        /// </summary>
        private void OpenOptionsMenu()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            menusManager.OpenOptionsMenu(this);
        }
        
        /// <summary>
        /// Besides the base layout closing, the menus manager is hidden so its open state is
        /// cleared too.
        /// </summary>
        public override void CloseMenuLayout()
        {
            base.CloseMenuLayout();
            
            //Close the menu state
            menusManager.Hide();
        }

        #region Boolean tests 

        /// <summary>
        /// Requires a finished game, a player who is not on the free tier, and not spectating.
        /// </summary>
        public bool CanRequestStartNewGame => CanInteractWithGameSession && !SecurityTool.IsFreePlayer &&
                                              !GameSessionClient.IsSpectating &&
                                              GameSessionClient.IsGameEnded;

        /// <summary>
        /// Adds to the above: the game must also report in progress, and the player must not be
        /// spectating or waiting.
        /// </summary>
        public bool CanStartNewGameFromMenu => CanRequestStartNewGame && GameSessionClient.IsGameInProgress &&
                                               !GameSessionClient.IsSpectatingOrWaitingForNewGame;

        public bool IsSpectatingForMenu => CanInteractWithGameSession && GameSessionClient.IsSpectating;
        
        /// <summary>
        /// Mobile always uses the short label. Elsewhere a delayed game is started directly, while
        /// other games are proposed to the opponent.
        /// </summary>
        public string StartNewGameMenuText => PlatformTool.IsMobile
            ? "Nouvelle partie"
            : CanInteractWithGameSession && GameSessionClient.IsDelayedGame
                ? "Commencer une nouvelle partie"
                : "Proposer une nouvelle partie";

        public bool ShouldShowSwitchToSpectateButton => CanInteractWithGameSession &&
                                                        GameSessionClient.ShouldShowSwitchToSpectateButton;

        /// <summary>
        /// Adjourning is limited to online, unranked, non-delayed games against a human that are
        /// running and not paused. The player must not be spectating, and the other player must
        /// already have drawn letters.
        /// </summary>
        public bool CanAdjournGame => CanInteractWithGameSession && !GameSessionClient.IsLocal && !GameSessionClient.IsAgainstBot &&
                                      !GameSessionClient.IsDelayedGame && !GameSessionClient.Settings.IsRanked &&
                                      GameSessionClient.IsGameInProgressAndNotEnded &&
                                      TrainingManager.State != State.GAME_ENDED && !IsGameInPause &&
                                      !GameSessionClient.IsSpectatingOrWaitingForNewGame && GameSessionClient.HasOtherPlayerDrawnLetters;

        /// <summary>
        /// Cancelling is allowed in local games or games not against a bot. It also needs a game
        /// that has not ended, no pause, and the client's own CanCancelGame.
        /// </summary>
        public bool CanCancelGame => CanInteractWithGameSession && !GameSessionClient.IsGameEnded &&
                                     (GameSessionClient.IsLocal || !GameSessionClient.IsAgainstBot) &&
                                     TrainingManager.State != State.GAME_ENDED && !IsGameInPause &&
                                     GameSessionClient.CanCancelGame;

        /// <summary>
        /// Abandoning is never offered in local games, and is also blocked after the game ended or
        /// while paused.
        /// </summary>
        public bool CanAbandonGame => CanInteractWithGameSession && !GameSessionClient.IsLocal &&
                                      TrainingManager.State != State.GAME_ENDED && !IsGameInPause &&
                                      GameSessionClient.CanAbandonGame;

        public bool CanMakeOpponentAbandonGame => CanInteractWithGameSession && GameSessionClient.CanMakeOpponentAbandonGame;

        public bool CanCancelPreviousRound => false;

        public bool ShouldAddDelayedGamesMenuItem => CanInteractWithGameSession && GameSessionClient.IsDelayedGame;

        /// <summary>
        /// On tablet, mobile is in network mode (an instance of the mobile apk running on another tablet). We add more and quit menu button there.
        /// </summary>
        public static bool ShouldAddOptionsInMoreMenu => PlatformTool.IsMobile;

        /// <summary>
        /// Delayed games return to the menu, while other games leave the room named by
        /// Connector.TheRoomString.
        /// </summary>
        public string LeaveRoomMoreMenuText =>
            CanInteractWithGameSession && GameSessionClient.IsDelayedGame
                ? "Retour au menu"
                : "Quitter " + Connector.TheRoomString;
        
        #endregion
        
        #region More menu buttons (callback functions)
        
        /// <summary>
        /// More button is available in public or online with friend mode (not training).
        /// 7 buttons (for logged user): Switch to spectator / Cancel game / Abandon game / Make opponent abandon / Start a new game / Back to Menu (if end of game) / Edit preview round
        /// </summary>
        public Action GetMoreMenuButtonClickEvent(ContextMenuItem contextMenuItem)
        {
            // The lambda captures the item, so each button built from it reports its own item when
            // pressed.
            return () => { MoreMenuButtonClicked(contextMenuItem); };
        }

        private void MoreMenuButtonClicked(ContextMenuItem contextMenuItem)
        {
            // Visibility is checked again at click time, so a button whose condition changed since
            // the menu was drawn does nothing.
            if (!CanInteractWithGameSession || !ContextMenuItemHelper.IsVisible(this, contextMenuItem))
            {
                return;
            }
            
            // Some cases close the menu themselves, either before showing a confirmation (adjourn,
            // cancel) or after acting (pause, spectate). The others leave the menu to the method
            // they call.
            switch (contextMenuItem)
            {
                case ContextMenuItem.PAUSE_RESUME_GAME:
                    PauseResumeGame(true);
                    CloseMenuLayout();
                    break;
                case ContextMenuItem.START_NEW_GAME:
                    TryStartNewGame();
                    break;
                case ContextMenuItem.SWITCH_TO_SPECTATOR:
                    GameSessionClient.TrySwitchSpectate(true);
                    CloseMenuLayout();
                    break;
                case ContextMenuItem.ADJOURN_GAME:
                    CloseMenuLayout();
                    TryAskAdjournGame();
                    break;
                case ContextMenuItem.CANCEL_GAME:
                    CloseMenuLayout();
                    TryAskCancelGame();
                    break;
                case ContextMenuItem.ABANDON_GAME:
                    TryAbandonGame();
                    break;
                case ContextMenuItem.MAKE_OPPONENT_ABANDON:
                    TryMakeOpponentAbandonGame();
                    break;
                case ContextMenuItem.CANCEL_PREVIOUS_ROUND:
                    TryCancelPreviousClassicRound();
                    break;
                case ContextMenuItem.DELAYED_GAMES:
                    TryDisplayDelayedGamesModal();
                    break;
                case ContextMenuItem.OPTIONS:
                    OptionsButtonClicked();
                    break;
                case ContextMenuItem.LEAVE_ROOM:
                    TryToQuit(false);
                    break;
                default:
                    // An item without a case here is reported as an assertion failure.
                    AssertTool.ShouldNotBeCalled();
                    break;
            }
        }
        
#endregion

        #region Roadmap

        /// <summary>
        /// Opens the roadmap or game summary for playerId, or for the local player when null.
        /// </summary>
        public void TryShowRoadMapDialog(string playerId = null)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            // A spectator or waiting player has no roadmap of their own, so without a playerId
            // they are told to pick a player instead.
            if (playerId == null && client.IsSpectatingOrWaitingForNewGame)
            {
                ShowToast("Cliquez sur les personnes en haut à droite pour ouvrir leur feuille de route");
                return;
            }
            
            TryShowGameSumupOrRoadMapModal(playerId);
        }
        #endregion
        #endregion

        #region Open DG game

        /// <summary>
        /// Before opening another game, the chat is collapsed (except on tablet, where it stays)
        /// and any replay is left.
        /// </summary>
        protected override void OpenDgGame(ClassicDgSimpleInfo dgInfo)
        {
            if (!PlatformTool.IsTablet)
            {
                TryCloseTchat();
            }

            if (IsInReplay)
            {
                QuitReplay();
            }
            
            base.OpenDgGame(dgInfo);
        }

        /// <summary>
        /// Collapses the chat by going through the normal toggle, so unread state and layouts are
        /// updated the same way.
        /// </summary>
        private void TryCloseTchat()
        {
            if (IsTchatExpanded)
            {
                TchatButtonClicked();
            }
        }

        /// <summary>
        /// After the base refresh, the delayed-games modal is updated only while it is on screen.
        /// </summary>
        protected override void UpdateDelayedGamesLayout()
        {
            base.UpdateDelayedGamesLayout();
            
            //Update delayed games modal if it is displayed
            if (ModalsManager.IsDelayedGamesModalDisplayed)
            {
                ModalsManager.DelayedGamesModal.UpdateDelayedGames();
            }
        }

        #endregion

        #region Tchat / Specs

        /// <summary>
        /// On mobile, opening the chat is refused for a player not identified as a licence holder,
        /// or when the opponent is not one. Closing is always allowed. On other platforms the
        /// stored expanded flag is toggled. Each accepted toggle clears the unread marker, stores
        /// the read time and refreshes the dependent layouts.
        /// </summary>
        public void TchatButtonClicked()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            bool canToggleChat = true;
            if (PlatformTool.IsMobile)
            {
                // Both refusals check !IsMobileTchatExpanded, so only opening can be refused.
                if (!IsMobileTchatExpanded && !Connector.IsMobileLicencieIdentified)
                {
                    canToggleChat = false;
                    ModalsManager.DisplayAskModal("Le tchat est réservé aux licencié(e)s à la Fédération Française de Scrabble ou à la Fédération Internationale de Scrabble Francophone.");
                }
                else if (!IsMobileTchatExpanded && client.IsAgainstNotLicencie)
                {
                    canToggleChat = false;
                    ModalsManager.DisplayAskModal("Vous ne pouvez pas tchater avec un(e) non-licencié(e).");
                }
                else
                {
                    IsMobileTchatExpanded = !IsMobileTchatExpanded;
                }
            }

            if (canToggleChat)
            {
                // Runs after the mobile flag has changed. On a phone, an expanded chat and the
                // top-words layout cannot both stay visible, so the top words are hidden.
                if (PlatformTool.IsPhone && IsTchatExpanded && IsMobileTopWordsLayoutDisplayed)
                {
                    HideMobileReplayTopWords(false);
                }
                
                if (!PlatformTool.IsMobile)
                {
                    // The desktop expanded state is read and written through StoredIsChatExpanded.
                    StoredIsChatExpanded = !StoredIsChatExpanded;
                }

                // Toggling the chat counts as reading it, so the unread marker is cleared and the
                // read timestamp is stored on the client.
                TchatLayout.SetUnreadMessage(false);
                client.StoreLastReadTchatTimestamp();

                if (PlatformTool.IsMobile)
                {
                    UpdateTchatUnreadMessageIndicator();
                }
                
                UpdateTchatVisibility();
                if (!PlatformTool.IsMobile)
                {
                    TchatLayout.OpenHideTchat(IsTchatExpanded);
                }

                // On tablet, the chat and the top words share space, so their container and list
                // are refreshed too.
                if (PlatformTool.IsTablet)
                {
                    UpdateTabletTopWordsContainerVisibility();
                    UpdateReplayTopWordsList();
                }
            }
        }

        protected void UpdateTchatUnreadMessageIndicator()
        {
            // Lights the chat button's indicator according to the chat layout's
            // UnreadTchatMessage.
            TchatButton.EnabledIndicator(TchatLayout.UnreadTchatMessage);
        }

        /// <summary>
        /// The mobile expanded flag must be set from the default before the visibility update and
        /// Init read IsTchatExpanded.
        /// </summary>
        protected void InitTchatLayout()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            IsMobileTchatExpanded = IsDefaultTchatExpanded;
            UpdateTchatVisibility();
            
            TchatLayout.Init(this, IsTchatExpanded);
        }

        /// <summary>
        /// Only mobile layouts depend on the chat state here. On a phone the expanded chat takes
        /// the place of the round buttons and action buttons; on tablet both kinds of buttons stay
        /// visible.
        /// </summary>
        protected void UpdateTchatVisibility()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            if (PlatformTool.IsMobile)
            {
                TchatLayout.UpdateUi(IsTchatExpanded);
                mobileRoundButtonsLayout.SetActive(PlatformTool.IsPhone && !IsTchatExpanded);
                mobileActionButtonsLayout.SetActive(!PlatformTool.IsPhone || !IsTchatExpanded);
                UpdateMobileHandLettersLayoutVisibility();
                UpdateMobilePreGameButtonsLayoutVisibility();

                if (PlatformTool.IsTablet)
                {
                    UpdateTabletTchatButtonColor();
                }
            }
        }
        
        /// <summary>
        /// Tablet and phone use separate button objects; these properties pick the one for the
        /// current platform.
        /// </summary>
        public MobileTchatButton TchatButton => !PlatformTool.IsTablet ? mobileTchatButton : tabletTchatButton;

        public Button SpecsButton => !PlatformTool.IsTablet ? mobileSpecsButton : tabletSpecsButton;

        public TMP_Text SpecsButtonText => !PlatformTool.IsTablet ? mobileSpecsButtonText : tabletSpecsButtonText;

        public GameObject RoundBagButtonLayout => !PlatformTool.IsTablet ? mobileRoundBagButtonLayout : tabletRoundBagButtonLayout;

        public TMP_Text ReliquateButtonText => !PlatformTool.IsTablet ? mobileReliquateButtonText : tabletReliquateButtonText;
        #endregion Tchat

        #region Mobile Layout Update

        /// <summary>
        /// The tablet layout is initialised only on the first init. Later calls just refresh
        /// buttons, word info and visibility.
        /// </summary>
        private void InitMobileLayout(bool isFirstInit)
        {
            tabletMainLayout.SetActive(PlatformTool.IsTablet);
            if (isFirstInit && PlatformTool.IsTablet)
            {
                InitTabletLayout();
            }

            InitMobileRoundButtons();
            InitMobileWordInfoLayout();
            UpdateMobileLayoutsVisibility();
        }
        
        /// <summary>
        /// In-game buttons show while the game runs and has not ended, and replay buttons once it
        /// has ended. The specs button and filler show when no game is in progress. The separator
        /// and bag button show while a game is in progress.
        /// </summary>
        private void InitMobileRoundButtons()
        {
            mobileRoundInGameButtonsLayout.SetActive(Client.IsGameInProgressAndNotEnded);
            mobileRoundReplayButtonsLayout.SetActive(Client.IsGameEnded);
            mobileRoundSpecsButtonLayout.SetActive(!Client.IsGameInProgress);
            mobileRoundButtonsFiller.SetActive(!Client.IsGameInProgress);
            mobileRoundButtonsSeparator.SetActive(Client.IsGameInProgress);
            RoundBagButtonLayout.SetActive(Client.IsGameInProgress);
            // The chat button stretches during a game and takes its natural width otherwise.
            mobileTchatButtonLayoutElement.flexibleWidth = Client.IsGameInProgress ? 1 : 0;

            // Hand-letter controls are refreshed for a running game. A game still in progress but
            // ended refreshes the replay buttons instead.
            if (Client.IsGameInProgressAndNotEnded)
            {
                UpdateHandLettersControlButtons();
            }
            else if (Client.IsGameInProgress)
            {
                UpdateReplayButtons();
            }
            UpdateTchatUnreadMessageIndicator();
            UpdateSpecsMobileButton();
        }

        private void UpdateSpecsMobileButton()
        {
            int specCount = Client.SpecsCount;
            // The specs button is clickable only when at least one spectator is present.
            SpecsButton.interactable = specCount > 0;
            // Writes the label matching the platform's specs button.
            SpecsButtonText.text = specCount.ToString();
        }

        /// <summary>
        /// Same refresh as the start-game one: round buttons, word info with no previous result,
        /// then visibility.
        /// </summary>
        private void UpdateNewGameMobileButtons()
        {
            InitMobileRoundButtons();
            InitMobileWordInfoLayout();
            UpdateMobileLayoutsVisibility();
        }

        private void UpdateStartGameMobileButtons()
        {
            InitMobileRoundButtons();
            InitMobileWordInfoLayout();
            UpdateMobileLayoutsVisibility();
        }

        /// <summary>
        /// Unlike the new-game and start-game refreshes, the word-info layout is not reset at the
        /// end of a game.
        /// </summary>
        private void UpdateEndGameMobileButtons()
        {
            InitMobileRoundButtons();
            UpdateMobileLayoutsVisibility();
        }
        
        /// <summary>
        /// After the base update, mobile rebuilds the right panel from the context menu.
        /// UpdateContextMenu runs first so the items are current, and only items visible for this
        /// manager get a button.
        /// </summary>
        protected override void TryUpdateRightMenuPanelButtonsLayout()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            base.TryUpdateRightMenuPanelButtonsLayout();
            if (PlatformTool.IsMobile)
            {
                menusManager.UpdateContextMenu(this);
                
                List<RightPanelButtonInfo> rightMenuPanelButtons = new List<RightPanelButtonInfo>();
                foreach ((ContextMenuItem contextMenuItem, ContextMenuViewItem contextMenuViewItem) in menusManager.contextMenuManager.Items)
                {
                    string leftIconImageSourceName = ContextMenuItemHelper.GetLeftIconImageSourceName(this, contextMenuItem);
                    string text = ContextMenuItemHelper.GetText(this, contextMenuItem);
                    if (ContextMenuItemHelper.IsVisible(this, contextMenuItem))
                    {
                        // Buttons reuse the more-menu click events, so the same visibility check
                        // runs again when pressed.
                        rightMenuPanelButtons.Add(new RightPanelButtonInfo(leftIconImageSourceName, text, GetMoreMenuButtonClickEvent(contextMenuItem), true));
                    }
                }
                rightMenuPanel.UpdateButtons(this, "Menu", "mobile_menu_icon", rightMenuPanelButtons);
            }
        }
        #endregion
        
        /// <summary>
        /// Maps the state to label and colours. A disabled button keeps its background but uses the
        /// disabled text colour. A state without a case throws.
        /// </summary>
        private void UpdateMobilePlayButtonState()
        {
            string text;
            UnityEngine.Color textColor;
            UnityEngine.Color backgroundColor;
            switch (GetMobilePlaySkipButtonState())
            {
                case MobilePlaySkipButtonState.Play:
                    text = "Jouer";
                    textColor = Colors.DefaultTextColor;
                    backgroundColor = Colors.BoardDoubleWordTileColor;
                    break;
                case MobilePlaySkipButtonState.Skip:
                    text = "Passer";
                    textColor = Colors.BoardNormalTileSmoothColor;
                    backgroundColor = Colors.BoardTripleLetterTileColor;
                    break;
                case MobilePlaySkipButtonState.Restart:
                    text = "Rejouer";
                    textColor = Colors.DefaultTextColor;
                    backgroundColor = Colors.BoardDoubleWordTileColor;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            mobilePlaySkipButton.UpdateButton(text, mobilePlaySkipButton.IsButtonEnabled ? textColor : Colors.DisabledTextColor, backgroundColor);
        }
        
        #region Mobile Layout Show or hide

        /// <summary>
        /// Refresh order: pre-game buttons, hand letters, then action buttons, which also updates
        /// the play button.
        /// </summary>
        private void UpdateMobileLayoutsVisibility()
        {
            UpdateMobilePreGameButtonsLayoutVisibility();
            UpdateMobileHandLettersLayoutVisibility();
            UpdateMobileActionButtonsVisibility();
        }

        private void UpdateMobileHandLettersLayoutVisibility()
        {
            // The hand shows only while a game is in progress, and on a phone also only while the
            // chat is collapsed.
            mobileHandLettersLayoutParent.SetActive(CurrentClient.IsGameInProgress && (PlatformTool.IsTablet || !IsTchatExpanded));
        }

        private void UpdateMobileActionButtonsVisibility()
        {
            // Without a client the button visibility is left as it is, but the play button label
            // and colours are still refreshed.
            if (Client != null)
            {
                // The contest button is hidden in delayed games and outside a running game.
                ContestButton.SetActive(!Client.IsDelayedGame && Client.IsGameInProgressAndNotEnded);
                SwitchLettersButton.SetActive(Client.IsGameInProgressAndNotEnded);
                goBackToMenuMobileButton.SetActive(Client.IsGameEnded);
                mobilePlaySkipButton.gameObject.SetActive(!ShouldHideMobileMainButton);
            }

            UpdateMobilePlayButtonState();
        }
        
        /// <summary>
        /// The ended state wins: the button offers to play again. Skip is offered only on the
        /// player's turn, while searching for a word, with no word on the board and a game in
        /// progress. Every other case shows Play.
        /// </summary>
        private MobilePlaySkipButtonState GetMobilePlaySkipButtonState()
        {
            MobilePlaySkipButtonState state;
            if (TrainingManager.State == State.GAME_ENDED)
            {
                state = MobilePlaySkipButtonState.Restart;
            }
            else if (Client != null && Client.IsGameInProgress &&
                       TrainingManager.State == State.SEARCHING_FOR_WORD &&
                       TrainingManager.CurrentWord == null && Client.IsMyTurnToPlay)
            {
                state = MobilePlaySkipButtonState.Skip;
            }
            else
            {
                state = MobilePlaySkipButtonState.Play;
            }

            return state;
        }
        #endregion
    }
}
