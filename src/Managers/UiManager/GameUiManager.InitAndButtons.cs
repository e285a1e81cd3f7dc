/*
 * Wires the game screen's hand, board, menus and action buttons to the game session, and turns
 * keys and clicks into game actions. Init rebuilds the hand, board, overlay layers and menus, then
 * restores the session state: it loads a game in progress or shows the start modal, and may start
 * a countdown. HandleKeyPressedWithModifiers lets the base class handle a key first, then maps the
 * remaining shortcuts onto the same Try… helpers that buttons use. Round actions that wait for a
 * modal (skip, switch letters) capture a validity check before the modal opens. They check it
 * again inside the callback, so a confirmation that arrives after the game has moved on does
 * nothing. A joker inside a multi-tile touch insertion continues the insertion chain from a
 * coroutine, guarded by HandTouchInsertionVersion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Board;
using ClientServer;
using Modal;
using Managers.Menus;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Managers.UiManager
{
    public partial class GameUiManager : CommonUiManager
    {
        // Only for Joker
        private IEnumerator AddJokerThenContinueTouchInsertion(
            IReadOnlyList<int> handTileIndices,
            int index,
            char jokerReplacement,
            int insertionVersion
        )
        {
            // Waits one frame, then stops the chain if the session can no longer be used or a
            // newer touch insertion has changed HandTouchInsertionVersion since this one started.
            yield return null;
            if (!CanInteractWithGameSession || insertionVersion != HandTouchInsertionVersion)
            {
                yield break;
            }

            // index must be within handTileIndices. The joker is placed only if that tile can
            // still be taken and still shows the blank ' '; otherwise the chain ends here without
            // inserting the remaining tiles.
            var handIndex = handTileIndices[index];
            if (CanAddLetterFromHand(handIndex) && HandLetters.GetLetterAt(handIndex) == ' ')
            {
                // Passes false as the last AddLetter argument, where the single-tile path in
                // TryAddJokerLetterFromHand passes true. The insertion then carries on at index +
                // 1 with the same version number.
                AddLetter(handIndex, jokerReplacement, true, true, false);
                InsertHandLettersFromTouch(handTileIndices, index + 1, insertionVersion);
            }
        }

        private void FinishHandTouchInsertion(int lettersNumber)
        {
            // A drag that inserted 4 or more letters at once stores true under the
            // contiguous-letters dialog key, so the hint about that gesture is recorded as
            // handled. With 3 letters nothing is stored.
            if (lettersNumber >= 4)
            {
                Tools.PlayerPrefsTool.SetBool(
                    ExplanationDialogHelper.GetKey(ExplanationDialogType.INSERT_CONTIGUOUS_LETTERS_DIALOG),
                    true);
            }

            // Clears the contiguous-letter tracking whatever the count, so the next insertion
            // starts from a clean state.
            TrainingManager.ResetContiguousLetters();
        }

        private void TryAddJokerLetterFromHand(int handTileIndex, char jokerReplacement)
        {
            // A blank tile is stored as ' ' in the hand, so this call does nothing if the tile
            // already holds a letter or cannot be taken.
            if (CanAddLetterFromHand(handTileIndex) && HandLetters.GetLetterAt(handTileIndex) == ' ')
            {
                AddLetter(handTileIndex, jokerReplacement, true, true, true);
            }
        }

        private void HandleAddLettersWordsLayouts(bool isFirstRound = false)
        {
            // On the first round there is no previous round word to show, so the layout is hidden
            // rather than left visible and empty.
            lastRoundWordLayout.SetLayoutVisibility(isFirstRound ? UiUtils.VisibilityType.INVISIBLE : UiUtils.VisibilityType.VISIBLE);
        }

        private void TryShowInsertContiguousLettersDialogHint()
        {
            // The tracking is reset before the modal opens, so the same insertion cannot trigger
            // the hint a second time.
            if (CanExplanationDialogBeShowed(ExplanationDialogType.INSERT_CONTIGUOUS_LETTERS_DIALOG) &&
                TrainingManager.HaveContiguousLettersBeenInserted)
            {
                TrainingManager.ResetContiguousLetters();
                ModalsManager.DisplayDontShowAgainAskModal(
                    "Vous pouvez //insérer plusieurs lettres contiguës d'un seul coup// au lieu de les ajouter une par une.\n\n" +
                    "Pour cela, appuyez sur la première lettre, puis //déplacez votre doigt vers la droite tout en restant appuyé// jusqu'à la dernière lettre du mot.",
                    ExplanationDialogType.INSERT_CONTIGUOUS_LETTERS_DIALOG);
            }
        }

        /// <summary>
        /// Returns true when the key was consumed. The base handler runs first; a key it consumed,
        /// or any key while the session cannot be used, skips every game shortcut. Only the first
        /// matching key in the else-if chain is handled per call.
        /// </summary>
        protected override bool HandleKeyPressedWithModifiers(bool isShiftKeyPressed, bool isCtrlKeyPressed)
        {
            var pressCorrespondingButton = base.HandleKeyPressedWithModifiers(isShiftKeyPressed, isCtrlKeyPressed);

            if (!pressCorrespondingButton && CanInteractWithGameSession)
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    // Ctrl+A sorts the hand and Ctrl+E shuffles it, both only when no menu is
                    // open. The result of the Try… call decides whether the key counts as
                    // consumed.
                    if (isCtrlKeyPressed && !IsSomeMenuDisplayed)
                    {
                        pressCorrespondingButton = TryClickOnSortLettersButton();
                    }
                }
                else if (Input.GetKeyDown(KeyCode.E))
                {
                    if (isCtrlKeyPressed && !IsSomeMenuDisplayed)
                    {
                        pressCorrespondingButton = TryClickOnShuffleLettersButton();
                    }
                }
                else if (Input.GetKeyDown(KeyCode.Backspace))
                {
                    // Backspace edits the word only while a word is being entered, with a current
                    // square and word, and no modal, pause, menu or chat input active.
                    if (!ModalsManager.IsSomeModalDisplayed && !IsGameInPause && !IsSomeMenuDisplayed &&
                        TrainingManager.IsEnteringWord && TrainingManager.CurrentSquare != null &&
                        TrainingManager.CurrentWord != null &&
                        !this.IsEnteringTchatMessage) // can occur with an event on the focus with the tablet
                    {
                        // Ctrl+Backspace returns every placed letter from the start square and
                        // refreshes the score. Plain Backspace removes only the last letter.
                        if (isCtrlKeyPressed)
                        {
                            ClickOnTakeBackAllLettersButton(TrainingManager.StartSquare,
                                global::Board.TrainingManager.UpdateWordType.SPEC_SEND_UPDATE);
                            UpdateCurrentWordScoreUi(true);
                        }
                        else
                        {
                            TakeBackLetter();
                        }

                        pressCorrespondingButton = true;
                    }
                }
                else if (Input.GetKeyDown(KeyCode.Space))
                {
                    // Space handling, including whether the key counts as consumed, is left to
                    // SpaceKeyPressed.
                    pressCorrespondingButton = SpaceKeyPressed();
                }
                else if (Input.GetKeyDown(KeyCode.Comma))
                {
                    // The comma key only reaches an open modal, which receives it as the
                    // interrogation-point key; with no modal it is not consumed.
                    if (ModalsManager.IsSomeModalDisplayed)
                    {
                        ModalsManager.KeyPressed(KeyPressedType.InterrogationPoint);
                        pressCorrespondingButton = true;
                    }
                }
                else if (Input.GetKeyDown(KeyCode.F6))
                {
                    if (!ModalsManager.IsSomeModalDisplayed)
                    {
                        ShowReliquateModal();
                        pressCorrespondingButton = true;
                    }
                }
                else if (Input.GetKeyDown(KeyCode.F7))
                {
                    if (!ModalsManager.IsSomeModalDisplayed && CanConsultDictionary)
                    {
                        ModalsManager.DisplayCheckWordModal(null, null);
                        pressCorrespondingButton = true;
                    }
                }
                else if (Input.GetKeyDown(KeyCode.F8))
                {
                    // F8 pauses or resumes with sendToServer set to true and also closes the menu
                    // layout. It works only when IsPauseAuthorized holds.
                    if (IsPauseAuthorized)
                    {
                        PauseResumeGame(true);
                        CloseMenuLayout();
                        pressCorrespondingButton = true;
                    }
                }
                else if (Input.GetKeyDown(KeyCode.F9))
                {
                    // F9 shows the current player's road map when no modal is open. Otherwise it
                    // closes the road map, but only the variant without the summary. The key is
                    // consumed even when nothing changes.
                    if (!ModalsManager.IsSomeModalDisplayed)
                    {
                        TryShowRoadMapModal();
                    }
                    else
                    {
                        TryHideRoadMapModal();
                    }

                    pressCorrespondingButton = true;
                }
                else if (Input.GetKeyDown(KeyCode.F10))
                {
                    // F10 works like F9 for the summary variant. It opens the summary when no
                    // modal is shown and otherwise closes only a road map that includes the
                    // summary.
                    if (!ModalsManager.IsSomeModalDisplayed)
                    {
                        TryShowGameSumupOrRoadMapModal();
                    }
                    else
                    {
                        TryHideGameSumupModal();
                    }

                    pressCorrespondingButton = true;
                }
                else if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    // Left arrow first tries to move the word start square. When no word is being
                    // entered, it falls back to replay navigation, and it may enter a replay
                    // through CanStartReplay. Ctrl jumps to the first round.
                    if (TryMoveSelectedStartSquare(0, -1))
                    {
                        pressCorrespondingButton = true;
                    }
                    else if (!ModalsManager.IsSomeModalDisplayed && !IsSomeMenuDisplayed && !IsEnteringTchatMessage)
                    {
                        if (IsInReplay || CanStartReplay())
                        {
                            if (isCtrlKeyPressed)
                            {
                                TryGoToFirstReplayRoundLeftArrow();
                            }
                            else
                            {
                                TryGoToPreviousReplayRoundLeftArrow();
                            }

                            pressCorrespondingButton = true;
                        }
                    }
                }
                else if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    if (TryMoveSelectedStartSquare(0, 1))
                    {
                        pressCorrespondingButton = true;
                    }
                    else if (!ModalsManager.IsSomeModalDisplayed && !IsSomeMenuDisplayed && !IsEnteringTchatMessage)
                    {
                        // Unlike the left arrow, right-arrow replay navigation needs a replay
                        // already running; Ctrl jumps to the last round.
                        if (IsInReplay)
                        {
                            if (isCtrlKeyPressed)
                            {
                                TryGoToLastReplayRoundRightArrow();
                            }
                            else
                            {
                                TryGoToNextReplayRoundRightArrow();
                            }

                            pressCorrespondingButton = true;
                        }
                    }
                }
                else if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    // Up and down arrows only move the start square by one line. They have no
                    // replay fallback and are consumed whenever a word is being entered.
                    pressCorrespondingButton = TryMoveSelectedStartSquare(-1, 0);
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    pressCorrespondingButton = TryMoveSelectedStartSquare(+1, 0);
                }
            }

            return pressCorrespondingButton;
        }

        public void GameSumupButtonClicked()
        {
            TryShowGameSumupOrRoadMapModal();
        }

        /// <summary>
        /// A null playerIdToDisplay comes from F10 and the summary button; a player id comes from
        /// TryShowRoadMapModal. Players are taken in turn order: the first is shown on the left,
        /// the second on the right, or null in a one-player game. An empty list shows nothing.
        /// </summary>
        private void TryShowGameSumupOrRoadMapModal(string playerIdToDisplay = null)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            if (client.IsGameInProgress)
            {
                var sortedPlayers = client.GamePlayersSortedByTurnToPlay.ToList();
                if (sortedPlayers.Count == 0)
                {
                    return;
                }

                var leftPlayer = sortedPlayers[0];
                var rightPlayer = sortedPlayers.Count > 1 ? sortedPlayers[1] : null;

                // Check the virtual bot in case of game against the Matching Mind (mainly for tournaments)
                if (!leftPlayer.Id.Equals("virtual_mm") && (rightPlayer == null || !rightPlayer.Id.Equals("virtual_mm")))
                {
                    // If either player carries the "virtual_mm" id, no modal and no message are
                    // shown.
                    DisplayRoadMapModal(leftPlayer, rightPlayer, playerIdToDisplay);
                }
            }
            else
            {
                // Before the game starts, only an information modal explains that the road map is
                // not yet available.
                ModalsManager.DisplayAskModal("Feuille de route",
                    "La feuille de route n'est pas disponible tant que la partie n'a pas démarré.");
            }
        }

        private void DisplayRoadMapModal(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer, string playerIdToDisplay)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            // The round results are copied into a new dictionary, so the modal keeps its own
            // dictionary object rather than the client's live one; the ClassicRoundResult entries
            // are not copied.
            ModalsManager.DisplayRoadMapModal(
                leftPlayer,
                rightPlayer,
                playerIdToDisplay,
                new Dictionary<int, ClassicRoundResult>(client.RoundsResults),
                client.Settings.IsRanked,
                TrainingManager.State == State.GAME_ENDED,
                client.IsDelayedGame);
        }

        private static void TryHideGameSumupModal()
        {
            // Dismisses only the road map that includes the summary. TryHideRoadMapModal dismisses
            // only the one without it, so F9 and F10 each close only what they opened.
            if (ModalsManager.IsRoadMapModalDisplayed && ModalsManager.RoadMapModal.IncludeSumup)
            {
                ModalsManager.RoadMapModal.Dismiss();
            }
        }

        /// <summary>
        /// Toggles between pause and resume, then refreshes the player's score, the spectator score
        /// and the more-menu items in every case.
        /// </summary>
        public void PauseResumeGame(bool sendToServer = false)
        {
            if (IsGameInPause)
            {
                ResumeGame(sendToServer);
            }
            else
            {
                PauseGame(sendToServer);
            }

            UpdateWordBoardScore();
            TryUpdateSpecWordBoardScore();
            UpdateMoreMenuItemsLayout();
        }

        /// <summary>
        /// Pause is allowed only in local games that are in progress, not ended, with a round
        /// running and a TrainingManager present.
        /// </summary>
        public bool IsPauseAuthorized => CanInteractWithGameSession && TrainingManager != null &&
                                         GameSessionClient.IsLocal &&
                                         GameSessionClient.IsGameInProgressAndNotEnded && TrainingManager.IsRoundRunning;

        private void TrySwitchWordDirection()
        {
            if (TrainingManager.IsEnteringWord && TrainingManager.StartSquare != null)
            {
                // Clicking the orthogonal square of the current start square switches the
                // direction of the word being entered.
                BoardTileClicked(TrainingManager.StartSquare.OrthogonalSquare);
            }
        }

        /// <summary>
        /// Returns true whenever the guard passes, even if the target square is not valid and
        /// nothing is clicked. At the board edge the arrow key is therefore still consumed and does
        /// not fall through to replay navigation. The word direction is kept.
        /// </summary>
        private bool TryMoveSelectedStartSquare(int lineOffset, int colOffset)
        {
            if (!ModalsManager.IsSomeModalDisplayed && !IsGameInPause && !IsSomeMenuDisplayed &&
                !IsEnteringTchatMessage && TrainingManager.IsEnteringWord && TrainingManager.StartSquare != null)
            {
                var startSquare = TrainingManager.StartSquare;
                var nextSquare =
                    new SquareMove(startSquare.LineIndex + lineOffset, startSquare.ColIndex + colOffset,
                        startSquare.Direction);
                if (nextSquare.IsValid)
                {
                    BoardTileClicked(nextSquare);
                }

                return true;
            }

            return false;
        }

        public bool TryClickOnSortLettersButton()
        {
            // Returns false when blocked, so the caller treats the shortcut as not consumed; the
            // button's interactable state is part of the check.
            if (!ModalsManager.IsSomeModalDisplayed && !IsGameInPause && SortLettersButton.interactable &&
                !IsEnteringTchatMessage)
            {
                SortLettersButtonClicked();
                return true;
            }

            return false;
        }

        public bool TryClickOnShuffleLettersButton()
        {
            if (!ModalsManager.IsSomeModalDisplayed && !IsGameInPause && ShuffleLettersButton.interactable &&
                !IsEnteringTchatMessage)
            {
                ShuffleLettersButtonClicked();
                return true;
            }

            return false;
        }

        public void SortLettersButtonClicked()
        {
            // Sorting and shuffling change the hand only while a round is running; otherwise the
            // click is ignored.
            if (TrainingManager.IsRoundRunning)
            {
                HandLetters.SortAlphabetically();
                UpdateHandUi();
            }
        }

        public void ShuffleLettersButtonClicked()
        {
            if (TrainingManager.IsRoundRunning)
            {
                HandLetters.Shuffle();
                UpdateHandUi();
            }
        }

        public void TakeBackLastLetterButtonClicked()
        {
            TakeBackLetter();
        }

        private static void ShowReliquateModal()
        {
            ModalsManager.DisplayReliquateModal();
        }

        /// <summary>
        /// The new letter is written to the board tile first. Then the current word is rebuilt from
        /// the dropped letters, so the score update that follows uses the new letter. Finally only
        /// that square is redrawn.
        /// </summary>
        public void UpdateBoardJokerLetter(Square boardSquare, char letter)
        {
            Board.GetBoardLetter(boardSquare).Letter = letter;
            TrainingManager.UpdateFromCurrentDroppedLetters(Board, StoredGameSettings, StoredOdsNum, false);
            UpdateCurrentWordScoreUi();
            UpdateBoardUi(boardSquare);
        }

        private void TryShowRoadMapModal(string playerId = null)
        {
            // With no id given, spectators and players waiting for a new game get a toast instead,
            // because they have no road map of their own. Players default to their own id.
            if (playerId == null)
            {
                if (CurrentClient.IsSpectatingOrWaitingForNewGame)
                {
                    ShowToast("Cliquez sur les personnes en haut à droite pour ouvrir leur feuille de route");
                    return;
                }

                playerId = CurrentClient.PlayerId;
            }

            TryShowGameSumupOrRoadMapModal(playerId);
        }

        private static void TryHideRoadMapModal()
        {
            if (ModalsManager.IsRoadMapModalDisplayed && !ModalsManager.RoadMapModal.IncludeSumup)
            {
                ModalsManager.RoadMapModal.Dismiss();
            }
        }

        /// <summary>
        /// Stops if the session cannot be used. It increments GameActionVersion first, then builds
        /// the hand, board, managers and layouts. Ending the game or loading a game in progress can
        /// end the session, so CanInteractWithGameSession is checked again after each.
        /// </summary>
        private void Init(bool isFirstInit)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            GameActionVersion++;
            DisableDesktopSortAndShuffleButtons();

            // The hand is created before its layout because the layout is sized from
            // MaxLettersNumber.
            HandLetters = CreateDefaultHandLetters();
            CreateHandLettersLayout(HandLetters.MaxLettersNumber);
            UpdateHandLettersLayout();
            SetLettersAboveBoard(Tools.OptionsTool.IsOptionEnabled(OptionsMenuItem.LettersAboveBoard));
            ResetBoard();
            StartupPerformanceTracker.Mark("game_ui_hand_and_board_initialized");

            InitHandReliquateLayout();
            UpdateBagLettersButton();

            // A new TrainingManager is created on every Init, after the hand and board reset and
            // before the menus and board layout get this manager.
            TrainingManager = new TrainingManager();
            menusManager.Init(this);
            // The board layout is initialized only on the first Init; later Inits reuse it with
            // the new board contents.
            if (isFirstInit)
            {
                BoardLayoutContainer.boardLayout.Init(this, dragLayout, Board);
            }

            // Every overlay layer starts hidden; later game events decide which ones to show.
            BoardLayers.wordScoreLayer.Hide();
            BoardLayers.countdownLayer.Hide();
            BoardLayers.highlightWordLayer.Hide();
            BoardLayers.pauseLayer.Hide();
            BoardLayers.flashLayer.Hide();
            BoardLayers.arrowLayer.Hide();

            TopWordsListManager.InitUi();
            InitGameEndedButton();
            InitTchatLayout();
            UpdateTabletTopWordsContainerVisibility();

            UpdateBoardLayout(false, true);
            StartupPerformanceTracker.Mark("game_ui_core_layout_initialized");
            if (isFirstInit)
            {
                // The first Init also schedules UpdateLayout for the next frame, registered under
                // a fixed name with NextFrameHelper.RunOnce.
                Tools.NextFrameHelper.RunOnce(this, "initial_late_layout_update", UpdateLayout);
            }

            InitRoomMasterMenuLayout();
            UpdateReplayButtons();
            UpdateHandReliquate();
            ClearAndTryUpdateTopWordsList();
            UpdateHandUi();
            InitHandLetterButtonState();

            if (Tools.PlatformTool.IsMobile)
            {
                InitMobileLayout(isFirstInit);
            }

            InitOnlineModeLayout();

            ResetPlayersLayout();
            InitActionsLayout();

            UpdateReplayLayoutVisibility();

            lastRoundWordLayout.Init(LastRoundWordInfoButtonClicked);
            lastEnteredWordLayout.Init(LastEnteredWordInfoButtonClicked);
            StartupPerformanceTracker.Mark("game_ui_secondary_layout_initialized");

            CheckEndGame(false, false);
            UpdateValidateButtonState();

            if (!CanInteractWithGameSession)
            {
                // Loading classic game aborted due to error
                return;
            }

            // On the first round, a game already running is loaded; otherwise non-mobile platforms
            // open the game start modal.
            if (IsFirstRound)
            {
                if (client.IsGameInProgress)
                {
                    LoadInProgressClassicGame();
                }
                else if (!Tools.PlatformTool.IsMobile)
                {
                    ShowGameStartModal();
                }
            }

            if (!CanInteractWithGameSession)
            {
                return;
            }

            // Before the game starts all actions are disabled, but the play button stays enabled
            // for players who are not spectating or waiting for a new game.
            if (!client.IsGameInProgress)
            {
                UpdateActionsButtons(false, !client.IsSpectatingOrWaitingForNewGame);
            }

            if (client.ShouldShowDgGameMode)
            {
                ShowDgGameSettingsInfoDialog();
            }

            TryHighlightOpponentLastWord();
            StartupPerformanceTracker.Mark("game_ui_game_state_initialized");
            // StartsDirectly is read once and cleared before the countdown starts, so a later Init
            // does not start a second countdown.
            if (Managers.Game.GameSceneParams.StartsDirectly)
            {
                Managers.Game.GameSceneParams.StartsDirectly = false;
                StartPlayerCountdown(client.PlayerTurn);
            }
        }

        private void InitOnlineModeLayout()
        {
            // The latency indicator is made fully transparent in local games and fully opaque
            // online.
            latencyCanvasGroup.alpha = CurrentClient.IsLocal ? 0 : 1;

            UpdateSpectateLayoutVisibility();
            if (CurrentClient.IsSpectatingOrWaitingForNewGame)
            {
                InitSpectateLayout();
            }
        }

        private void InitRoomMasterMenuLayout()
        {
            UpdateRoomMasterButtonsLayout();
        }

        /// <summary>
        /// The invite button is hidden in local games, games against a bot and delayed games.
        /// </summary>
        private static bool ShouldDisplayInvitePlayersButton =>
            !CurrentClient.IsLocal && !CurrentClient.IsAgainstBot && !CurrentClient.IsDelayedGame;

        private void UpdateRoomMasterButtonsLayout()
        {
            // The room master menu is shown only to the room master, and only before the game
            // starts.
            RoomMasterMenuLayout.SetActive(CurrentClient.IsRoomMaster && !CurrentClient.IsGameInProgress);
            InvitePlayersButtonLayout.gameObject.SetActive(ShouldDisplayInvitePlayersButton);
            if (Tools.PlatformTool.IsMobile)
            {
                UpdateMobilePreGameButtonsLayoutVisibility();
            }

            if (ModalsManager.IsGameStartModalDisplayed)
            {
                ModalsManager.GameStartModal.UpdateCustomTimeEntryEnablation();
            }
        }

        public void InvitePlayersButtonClicked()
        {
            if (CurrentClient != null)
            {
                // The modal opens with an empty list before this client subscribes to room player
                // info updates.
                ModalsManager.DisplayConnectedPlayersModal(new List<IRoomPlayerInfo>(), true);
                CurrentClient.SubscribeToRoomPlayerInfosListUpdate();
            }
        }

        public void MatchSettingsButtonClicked()
        {
            ShowGameStartModal();
        }

        private void UpdateMobilePreGameButtonsLayoutVisibility()
        {
            // Mobile pre-game buttons show before the game starts, on tablets or while the chat is
            // collapsed. For anyone who is not room master the layout stays active but
            // transparent, and the buttons cannot be pressed.
            var shouldShowButtons = !CurrentClient.IsGameInProgress &&
                                    (Tools.PlatformTool.IsTablet || !IsTchatExpanded);
            var isMenuAccessible = CurrentClient.IsRoomMaster;

            mobileRoomMasterMenuLayout.SetActive(shouldShowButtons);
            mobileRoomMasterMenuCanvasGroup.alpha = isMenuAccessible ? 1 : 0;
            mobileInvitePlayersButton.interactable = shouldShowButtons && isMenuAccessible;
            mobileRoomSettingsButton.interactable = shouldShowButtons && isMenuAccessible;
        }

        /// <summary>
        /// On desktop the expanded state is the stored preference, and it counts only while in a
        /// room. On mobile it is the in-memory flag below, which is not stored.
        /// </summary>
        public bool IsTchatExpanded => !Tools.PlatformTool.IsMobile
            ? CanInteractWithGameSession && GameSessionClient.IsInRoom && StoredIsChatExpanded
            : IsMobileTchatExpanded;

        // Flag only for mobile
        private bool IsMobileTchatExpanded { get; set; }

        private bool StoredIsChatExpanded
        {
            // When nothing is stored yet, IsDefaultTchatExpanded gives the default value.
            get => Tools.PlayerPrefsTool.GetBool("is_chat_expanded_key", IsDefaultTchatExpanded);
            set => Tools.PlayerPrefsTool.SetBool("is_chat_expanded_key", value);
        }

        /// <summary>
        /// The chat starts expanded only on desktop or tablet, with an identified licence holder,
        /// in a session that is not against an unlicensed opponent.
        /// </summary>
        private bool IsDefaultTchatExpanded => CanInteractWithGameSession &&
                                               (Tools.PlatformTool.IsDesktop || Tools.PlatformTool.IsTablet) &&
                                               Connector.IsLicencieIdentified &&
                                               !GameSessionClient.IsAgainstNotLicencie;

        private void LastRoundWordInfoButtonClicked(string word)
        {
            if (!string.IsNullOrWhiteSpace(word))
            {
                Tools.AssertTool.AssertIsTrue(IsInReplay || CurrentClient.IsSpectatingOrWaitingForNewGame);
                try
                {
                    // In replay, the round before ReplayRoundNumber is shown: replay round 5 shows
                    // the results of round 4. While spectating with round 7 played, round 7 is
                    // used if it has results, and round 6 otherwise.
                    var roundNum = IsInReplay ? ReplayRoundNumber : CurrentClient.CurrentPlayedRoundNum;
                    var actualRoundNum = IsInReplay ? roundNum - 1 :
                        CurrentClient.RoundsResults.ContainsKey(roundNum) ? roundNum : roundNum - 1;
                    // Blank tiles, stored as spaces, are replaced with '?' in the hand string
                    // passed to DisplayWordInfo. Any exception, such as a missing round key, is
                    // logged and the click does nothing.
                    DisplayWordInfo(CurrentClient.RoundsResults[actualRoundNum].HandLetters.ToString().Replace(" ", "?"), word);
                }
                catch (Exception e)
                {
                    Utils.Logger.Log("ClassicWordResultInfoButton_OnClicked error: " + e);
                }
            }
        }

        private void LastEnteredWordInfoButtonClicked(string word)
        {
            // The word is checked against the current TirageToCheck rather than a past round's
            // hand.
            DisplayWordInfo(TirageToCheck, word);
        }

        private void InitGameEndedButton()
        {
            // Mobile shows upper-case black text on a button that cannot be pressed; desktop shows
            // white text on an interactable button.
            GameEndedButtonText.font = Tools.TextTool.GetFontAsset(Tools.TextTool.FontType.ROBOTO, true);
            GameEndedButtonText.text = Tools.PlatformTool.IsMobile ? "Partie terminée".ToUpper() : "Partie terminée";
            GameEndedButtonText.color = Tools.PlatformTool.IsMobile ? Color.black : Color.white;
            GameEndedButton.interactable = !Tools.PlatformTool.IsMobile;
            UpdateGameEndedTextView();
        }

        private void InitHandLetterButtonState()
        {
            // All three hand buttons start disabled; later hand updates decide when they turn on.
            EnableTakeBackLastLetterButton(false);
            EnableSortLettersButton(false);
            EnableShuffleLettersButton(false);
        }

        /// <summary>
        /// On mobile, PlayButton and SkipButton both resolve to mobilePlaySkipButton, so one
        /// control serves both actions.
        /// </summary>
        private UiUtils.ActionButton SwitchLettersButton =>
            Tools.PlatformTool.IsMobile ? mobileSwitchLettersButton : switchLettersButton;

        private UiUtils.ActionButton PlayButton => Tools.PlatformTool.IsMobile ? mobilePlaySkipButton : playButton;
        private UiUtils.ActionButton ContestButton => Tools.PlatformTool.IsMobile ? mobileContestButton : contestButton;
        private UiUtils.ActionButton SkipButton => Tools.PlatformTool.IsMobile ? mobilePlaySkipButton : skipButton;
        private bool IsInClonedRoom { get; set; }
        private Button CheckWordButton => Tools.PlatformTool.IsMobile ? mobileCheckWordButton : checkWordButton;

        private void InitActionsLayout()
        {
            SwitchLettersButton.Init("Changer", SwitchLettersButtonClicked, true, Tools.PlatformTool.IsDesktop);
            // Tiny screens get a shortened contest label.
            ContestButton.Init(Tools.DeviceTool.IsTinyScreen ? "Contest." : "Contester", ContestButtonClicked, false,
                Tools.PlatformTool.IsDesktop);
            if (Tools.PlatformTool.IsMobile)
            {
                mobilePlaySkipButton.Init("Jouer", PlaySkipMobileButtonClicked, false);
                goBackToMenuMobileButton.Init("Retour menu", () => TryToQuit(), false, false);
                UpdateMobileActionButtonsVisibility();
            }
            else
            {
                PlayButton.Init("Jouer", PlayButtonClicked);
                SkipButton.Init("Passer", SkipButtonClicked);
            }
        }

        private void SwitchLettersButtonClicked()
        {
            // Switching needs an interactive session, the word-search state, no pause and no
            // replay. If it is not this player's turn, a dialog says so.
            if (CanInteractWithGameSession && TrainingManager.State == State.SEARCHING_FOR_WORD && !IsGameInPause &&
                !IsInReplay)
            {
                var client = GameSessionClient;
                if (client.IsMyTurnToPlay)
                {
                    // Any word being entered is cancelled before the switch checks run.
                    TryCancelCurrentWordInsertion();

                    // The checks run in order: first the client's rule message, then a full-hand
                    // requirement. The full-hand check reports that the bag is too low whenever
                    // the hand holds fewer letters than MaxLettersNumber. Last comes the
                    // maintenance check, which must return true before the modal opens.
                    var argErrorMsg = client.CanSwitchLetters(client.GameSettings);
                    if (argErrorMsg != null)
                    {
                        ModalsManager.DisplayAskModal(argErrorMsg, true);
                    }
                    else if (HandLetters.LettersNumber != HandLetters.MaxLettersNumber)
                    {
                        ModalsManager.DisplayAskModal("Il ne reste plus assez de lettres dans le sac pour en échanger.",
                            true);
                    }
                    else if (TryDisplayMaintenanceMessage(client.Settings.IsRanked, GlobalMatchAction.CONTINUE,
                                 client.IsDelayedGame))
                    {
                        ShowSwitchLettersModal();
                    }
                }
                else
                {
                    ShowNotYourTurnToPlayDialog();
                }
            }
        }

        private static void ShowNotYourTurnToPlayDialog()
        {
            ModalsManager.DisplayAskModal("Ce n'est pas à votre tour de jouer.", true);
        }

        private void ShowSwitchLettersModal()
        {
            if (!CanSubmitRoundAction)
            {
                return;
            }

            var client = GameSessionClient;
            // The validity check is captured before the modal opens, and the modal works on a copy
            // of the hand. The confirm callback checks validity, submission rights and the switch
            // rule again before calling SkipRound with the chosen letters.
            var isCurrentAction = CaptureGameActionValidity(true);
            var handSnapshot = new HandLetters(HandLetters);
            ModalsManager.DisplaySwitchLettersModal(
                handSnapshot,
                () => isCurrentAction() && CanSubmitRoundAction,
                lettersToSwitch =>
                {
                    if (isCurrentAction() && CanSubmitRoundAction && client.CanSwitchLetters(client.GameSettings) == null)
                    {
                        SkipRound(lettersToSwitch);
                    }
                });
        }

        private void PlayButtonClicked()
        {
            ClickOnMainButton(false);
        }

        private void SkipButtonClicked()
        {
            if (!CanSubmitRoundAction)
            {
                return;
            }

            var client = GameSessionClient;
            // The skip confirmation re-checks both the captured validity and CanSubmitRoundAction
            // when confirmed, so a late click after the round changed is ignored.
            var isCurrentAction = CaptureGameActionValidity(true);
            if (TryDisplayMaintenanceMessage(client.Settings.IsRanked, GlobalMatchAction.CONTINUE,
                    client.IsDelayedGame))
            {
                ModalsManager.DisplayAskModal("Passer le tour", "Voulez-vous passer votre tour ?",
                    positiveText: "Passer le tour", positiveAction: () =>
                    {
                        if (isCurrentAction() && CanSubmitRoundAction)
                        {
                            SkipRound();
                        }
                    }, displayCrossToQuit: true, modalId: AskSkipRoundModalId);
            }
        }

        private void ContestButtonClicked()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            if (!client.CanPlayerContest)
            {
                return;
            }

            // The contest action is wrapped by GuardGameAction with CanPlayerContest as its
            // condition and run at once. It ends the contest time, then disables the play and
            // contest buttons.
            var safeContestAction = GuardGameAction(() =>
            {
                client.EndContestTime(true);
                EnableActionButton(PlayButton, false);
                EnableActionButton(ContestButton, false);
                UpdateMobileActionButtonsVisibility();
            }, () => client.CanPlayerContest, true);
            safeContestAction();
        }

        /// <summary>
        /// Serves both skipping and switching letters. It does nothing unless it is this player's
        /// turn in a game that has not ended.
        /// </summary>
        public void SkipRound(IEnumerable<char> lettersToSwitch = null, bool switchingToSpectate = false)
        {
            if (!CanInteractWithGameSession || !GameSessionClient.IsMyTurnToPlay || GameSessionClient.IsGameEnded)
            {
                return;
            }

            var client = GameSessionClient;
            // EndMyRound supplies the round number sent to the server. The buttons are disabled
            // before the server is told, so the player cannot send a second action.
            var roundNum = EndMyRound();
            EnableMainActionButton(false);
            EnableSwitchLettersButton(false);

            // Inform server.
            if (lettersToSwitch != null)
            {
                client.SwitchLetters(lettersToSwitch, roundNum);
            }
            else
            {
                client.SkipRound(roundNum, switchingToSpectate);
            }
        }

        private void UpdateActionsButtons(bool enable, bool? enablePlayButton = null)
        {
            // When enablePlayButton is omitted it follows enable; the skip button always follows
            // enable.
            enablePlayButton ??= enable;
            EnableSwitchLettersButton(enable);
            EnablePlaySkipButtons((bool)enablePlayButton, enable);
            UpdateSwitchLettersButtonLettersNumber();
            UpdateCheckWordActionButton();
            UpdateContestButton();

            if (Tools.PlatformTool.IsMobile)
            {
                UpdateMobileActionButtonsVisibility();
            }
        }

        private void UpdateStartRoundActionButtons()
        {
            // Switch and play are enabled only on this player's turn, while nobody is out of
            // letters and this player's time has not expired. Skip needs only the turn.
            var myTurnToPlay = CurrentClient.IsMyTurnToPlay && !CurrentClient.SomePlayerHasNoMoreLetters &&
                               !CurrentClient.HasMyTimeExpired;
            EnableSwitchLettersButton(myTurnToPlay);
            EnablePlaySkipButtons(myTurnToPlay, CurrentClient.IsMyTurnToPlay);
            UpdateSwitchLettersButtonLettersNumber();
            UpdateCheckWordActionButton();
            UpdateContestButton();

            if (Tools.PlatformTool.IsMobile)
            {
                UpdateMobileActionButtonsVisibility();
            }
        }

        private void EnableMainActionButton(in bool enable)
        {
            EnablePlaySkipButtons(enable, false);
        }

        private void EnableSwitchLettersButton(in bool enable)
        {
            EnableActionButton(SwitchLettersButton, enable);
        }

        /// <summary>
        /// Desktop enables play and skip separately; other platforms enable the shared button if
        /// either action is allowed.
        /// </summary>
        private void EnablePlaySkipButtons(in bool enablePlayButton, in bool enableSkipButton)
        {
            if (Tools.PlatformTool.IsDesktop)
            {
                EnableActionButton(PlayButton, enablePlayButton);
                EnableActionButton(SkipButton, enableSkipButton);
            }
            else
            {
                EnableActionButton(mobilePlaySkipButton, enablePlayButton || enableSkipButton, true);
            }
        }

        private void UpdateSwitchLettersButtonLettersNumber()
        {
            // During a game the button shows how many letters remain in the bag; before one, the
            // full base letter count.
            var lettersNumber =
                CurrentClient != null && CurrentClient.IsGameInProgress
                    ? CurrentClient.InBagLettersNumbers
                    : BaseLettersPull.GetBase.Count;
            SwitchLettersButton.SetLeftNum(lettersNumber);
        }

        private void UpdateContestButton()
        {
            // Delayed games hide the contest button. Otherwise it is enabled when the client
            // allows it and the game is not paused, and its text is reset whenever contesting is
            // not possible.
            if (CurrentClient.IsDelayedGame)
            {
                ContestButton.gameObject.SetActive(false);
            }
            else
            {
                EnableActionButton(ContestButton, CurrentClient.ShouldEnableContestButton && !IsGameInPause);

                if (!CurrentClient.CanPlayerContest)
                {
                    ResetContestButtonText();
                }
            }
        }
    }
}
