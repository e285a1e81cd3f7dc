/*
 * Reacts to server game-room events by refreshing the in-game UI: player and spectator state
 * changes, latency, maintenance, game end, settings, round end, round cancellation and contest
 * results. Several handlers call the CommonUiManager base handler and then redraw the board, hand,
 * players layout, modals and toasts from CurrentClient or GameSessionClient. Round end and round
 * cancellation share one path. They cancel any gesture in progress, take the user's placed letters
 * back through TakeBackAllLetters and TryResetUserWordAndHand, and apply the board change. Then
 * they pass the collected set of changed squares to UpdateBoardUi. Many helpers return early when
 * CanInteractWithGameSession is false, so they are safe to call outside a live session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Board;
using ClientServer;
using Game.Tile;
using Modal;
using Tools;
using UiUtils;

namespace Managers.UiManager
{
    public partial class GameUiManager: CommonUiManager
    {
        /// <summary>
        /// Runs on any change in who is playing, ready or spectating; the flags say which kinds of
        /// change happened, and several can be true at once.
        /// </summary>
        public override void PlayersStateUpdated(SpectateUpdateType spectateUpdateType, bool switchedToNotReady, bool somePlayerStoppedPlay, bool somePlayerEndedGame, bool somePlayerSwitchedFromOrToSpec)
        {
            if (somePlayerSwitchedFromOrToSpec)
            {
                // A switch between player and spectator changes the set of players, so a pending
                // start is withdrawn and the start-player choice made for the old set is closed.
                SomePlayerCantStartGameAnymore();
                if (ModalsManager.IsChooseStartPlayerModalDisplayed)
                {
                    ModalsManager.ChooseStartPlayerModal.Dismiss();
                }
            }
            
            UpdateReplayLayoutVisibility();

            if (PlatformTool.IsMobile)  
            {
                UpdateMobileSpecsButtonAndPopup();
            }
            
            base.PlayersStateUpdated(spectateUpdateType, switchedToNotReady, somePlayerStoppedPlay, somePlayerEndedGame, somePlayerSwitchedFromOrToSpec);

            // The players layout is rebuilt after the base handler, and fully reset only when
            // someone switched between playing and spectating.
            UpdatePlayersLayout(somePlayerSwitchedFromOrToSpec);

            if (spectateUpdateType == SpectateUpdateType.SWITCH_TO_SPECTATOR ||
                spectateUpdateType == SpectateUpdateType.SWITCH_TO_WAITING_FOR_NEW_GAME)
            {
                // On becoming a spectator or a waiter, any letters this client had placed are
                // returned to the hand without sending a word update, then the spectate view is
                // prepared.
                ClickOnTakeBackAllLettersButton(null, TrainingManager.UpdateWordType.NONE);
                InitSpectateLayout();
            }
            else if (somePlayerStoppedPlay || somePlayerEndedGame)
            {
                TryResetSpectatePlayersLayout();
            }

            UpdateSpectateLayoutVisibility();
            
            // The main action button is disabled while this client watches or waits during a
            // running game, and re-enabled on becoming a player or after a switch to not-ready; in
            // any other case it keeps its current state.
            if (CurrentClient.IsSpectatingOrWaitingForNewGame && CurrentClient.IsGameInProgress)
            {
                EnableMainActionButton(false);
            }
            else if (spectateUpdateType == SpectateUpdateType.SWITCH_TO_PLAYER || switchedToNotReady)
            {
                EnableMainActionButton(true);
            }

            // While the wait-for-players progress modal is open, a switch to not-ready replaces it
            // with the game start modal; otherwise only its text is refreshed with the current
            // ready and waiting lists.
            if (ModalsManager.IsProgressModalDisplayed(WaitForOnlinePlayersModalId))
            {
                if (switchedToNotReady)
                {
                    ModalsManager.ProgressModal.Dismiss();
                    ShowGameStartModal();
                }
                else
                {
                    ModalsManager.ProgressModal.UpdateText(GetWaitForOnlinePlayersMessage(CurrentClient.IsEveryoneReadyToStart(false)));
                }
            }

            if (ModalsManager.IsGameStartModalDisplayed)
            {
                ModalsManager.GameStartModal.UpdateStartButton();
            }
            
            TryShowOnlySpectatorsMessage(true);
        }

        /// <summary>
        /// Delayed games and a fully ready room get the short wait text; otherwise the text lists
        /// ready players, then players who are neither ready nor spectating, each name preceded by
        /// a space. Example: A ready, B not ready, C spectating and not ready gives " A" in the
        /// ready section and " B" in the waiting section.
        /// </summary>
        private static string GetWaitForOnlinePlayersMessage(bool isEveryoneReady)
        {
            if (CurrentClient.IsDelayedGame || isEveryoneReady)
            {
                return "Veuillez patienter...";
            }

            string message = "Veuillez attendre que tout le monde soit prêt...\n\n";
            message += "Prêt(e)s ://";
            // The ready pass does not check IsSpectating, so only the waiting pass filters
            // spectators out; an empty section still gets its opening and closing markers.
            foreach (GameRoomPlayer player in CurrentClient.GameRoomPlayers.Values)
            {
                if (player.State == PlayerState.READY_TO_PLAY)
                {
                    message += " " + GetOnlinePlayerFromId(player.PlayerId).CompleteName;
                }
            }
            message += "//";
            message += "\nEn attente ://";
            foreach (GameRoomPlayer player in CurrentClient.GameRoomPlayers.Values)
            {
                if (player.State != PlayerState.READY_TO_PLAY && !player.IsSpectating)
                {
                    message += " " + GetOnlinePlayerFromId(player.PlayerId).CompleteName;
                }
            }
            message += "//";

            return message;
        }
        
        /// <summary>
        /// Hides the last entered word layout before resetting the spectate players layout.
        /// </summary>
        private void InitSpectateLayout()
        {
            lastEnteredWordLayout.SetLayoutVisibility(VisibilityType.GONE);
            TryResetSpectatePlayersLayout();
        }

        /// <summary>
        /// The spectate players layout is refreshed after the base handler has accepted the update.
        /// </summary>
        public override void AcceptSpectateUiUpdate()
        {
            base.AcceptSpectateUiUpdate();
            
            TryUpdateSpectatePlayersLayout();
        }

        public override void TeamsUpdated()
        {
            base.TeamsUpdated();
        }
        
        /// <summary>
        /// The font is reset on every update. Text is the raw value plus " ms". Colour is gray
        /// below 1000 and red from 1000 up, so 999 shows gray and 1000 shows red.
        /// </summary>
        public override void LatencyUpdated(int latencyMs)
        {
            base.LatencyUpdated(latencyMs);
            latencyText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            latencyText.text = latencyMs + " ms";
            latencyText.color = latencyMs < 1000 ? UnityEngine.Color.gray : UnityEngine.Color.red;
        }

        /// <summary>
        /// Only entering maintenance opens the dialog; leaving maintenance is handled by the base
        /// handler alone.
        /// </summary>
        public override void MaintenanceStateChangeMessageReceived(bool isRennetoServerInMaintenance)
        {
            base.MaintenanceStateChangeMessageReceived(isRennetoServerInMaintenance);
            if (isRennetoServerInMaintenance)
            {
                DisplayRennetoServerMaintenanceDialog();
            }
        }

        /// <summary>
        /// Reads as false when there is no current client.
        /// </summary>
        private static bool IsTheEndOfGame => CurrentClient?.IsGameEnded ?? false;
        private bool IsInInGameReplay => false;
        private bool IsInGameReplayLocked => true;
        
        /// <summary>
        /// On the normal path, it shows the last round result and runs the end-of-game check. It
        /// then refreshes the spectate view, players, road map and buttons for the finished game.
        /// </summary>
        public override void GameEndedReceived(bool endedJustNow)
        {
            bool isGameReplayUnlockedEvent = false;
            if (isGameReplayUnlockedEvent || !IsInGameReplayLocked)
            {
                if (!isGameReplayUnlockedEvent)
                {
                    ReplayRoundNumber = CurrentClient.CurrentPlayedRoundNum - 1;
                    if (PlatformTool.IsTablet)
                    {
                        TryCloseTchat();
                    }
                }
                UpdateReplayButtons();
                return;
            }
            
            UpdateLastRoundResult();
            
            CheckEndGame(true, true);
            
            UpdateSpectateLayoutVisibility();
            TryResetSpectatePlayersLayout();

            UpdatePlayersLayout();
            
            TryUpdateCurrentRoadMapModal();
            
            // Play and skip buttons stay active for an actual player who is not facing a bot, or
            // is facing one in a local game, and is not in a cloned room. They also stay active
            // whenever ShouldDisplayMenuMainButton is true. Example: a spectator with
            // ShouldDisplayMenuMainButton false gets them disabled.
            bool activateSkipButtonCondition = (!CurrentClient.IsSpectatingOrWaitingForNewGame
                                                && (!CurrentClient.IsAgainstBot || CurrentClient.IsLocal)
                                                && !IsInClonedRoom) || ShouldDisplayMenuMainButton;
            
            EnablePlaySkipButtons(activateSkipButtonCondition, false);

            if (PlatformTool.IsMobile)
            {
                UpdateMobileLayoutsVisibility();
            }
            
            // Time and highlight are redrawn after the mobile layouts so they reflect the final
            // state.
            UpdateClassicPlayerAllLayoutsTimeAndHighlight();

            if (PlatformTool.IsMobile)
            {
                UpdateEndGameMobileButtons();
            }
        }

        /// <summary>
        /// Returns before the base handler when there is no session to interact with. Otherwise, a
        /// player who is not room master sees the open start modal updated to the chosen settings.
        /// The modal is updated only when it belongs to this client. After that, the hand is
        /// rebuilt at the stored size and redrawn.
        /// </summary>
        public override void GameSettingsRetrieved()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            base.GameSettingsRetrieved();
            ClassicClient client = GameSessionClient;

            if (!client.IsRoomMaster)
            {
                GameStartModal gameStartModal = ModalsManager.GameStartModal;
                if (gameStartModal != null
                    && gameStartModal.Client == client)
                {
                    gameStartModal.UpdateSelectedGameSettings(client.GameSettings, client.IsJokerGame, client.OdsNum);
                }
            }
            
            ResetHandLettersLayout();
            UpdateHandUi();
        }

        /// <summary>
        /// Replaces HandLetters with a fresh instance sized to StoredPulledLettersNumber and
        /// rebuilds the tile layout at that same size, so model and layout agree on slot count.
        /// Callers still need UpdateHandUi to draw the tiles.
        /// </summary>
        private void ResetHandLettersLayout()
        {
            int pulledLettersNumber = StoredPulledLettersNumber;
            ClearHandLetters(pulledLettersNumber);
            CreateHandLettersLayout(pulledLettersNumber);
            UpdateGameEndedTextView();
        }

        /// <summary>
        /// Redraws every slot from 0 to HandLetters.MaxLettersNumber minus one from the current
        /// HandLetters model.
        /// </summary>
        public void UpdateHandUi()
        {
            List<int> rightlyContestedWordTilesIndices = new List<int>();
            for (var handTileIndex = 0; handTileIndex < HandLetters.MaxLettersNumber; handTileIndex++)
            {
                if(rightlyContestedWordTilesIndices.Contains(handTileIndex) 
                   && HandLetters.GetLetterAt(handTileIndex) is {} c)
                {
                    HandLettersLayout.GetHandTile(handTileIndex).SetIsTransparent(c);
                }
                else
                {
                    UpdateHandTile(handTileIndex);
                }
            }
        }

        /// <summary>
        /// Redraws only the given slots; each index must be a valid slot of HandLettersLayout, and
        /// a repeated index simply redraws the same tile again.
        /// </summary>
        public void UpdateHandUi(IEnumerable<int> tilesToUpdateIndices)
        {
            foreach (int handTileIndex in tilesToUpdateIndices)
            {
                UpdateHandTile(handTileIndex);
            }
        }
        
        /// <summary>
        /// A slot holding a letter is shown filled with it; a slot with no letter is shown empty.
        /// </summary>
        private void UpdateHandTile(int tileIndex)
        {
            HandTile handTile = HandLettersLayout.GetHandTile(tileIndex);
            if (HandLetters.GetLetterAt(tileIndex) is { } letter)
            {
                handTile.SetIsFilled(letter);
            }
            else
            {
                handTile.SetIsEmpty();
            }
        }
        
        private void ClearHandLetters(int handSize)
        {
            HandLetters = new HandLetters(handSize);
        }

        /// <summary>
        /// The progress modal is dismissed unconditionally once the backup game is joined; the
        /// delayed games list is dismissed only if it is open.
        /// </summary>
        public override void JoinBackupGameSuccessedMessageReceived()
        {
            base.JoinBackupGameSuccessedMessageReceived();
            ModalsManager.ProgressModal.Dismiss();

            if (ModalsManager.IsDelayedGamesModalDisplayed)
            {
                ModalsManager.DelayedGamesModal.Dismiss();
            }
        }
        
        /// <summary>
        /// The window title is refreshed after the base handler has processed the match id.
        /// </summary>
        public override void MatchIdMessageReceived()
        {
            base.MatchIdMessageReceived();
            UpdateWindowTitle();
        }

        /// <summary>
        /// Set by StartPlayerCountdown and cleared by ResetPlayerTime; while true,
        /// UpdatePlayerTimeCountdown forwards the current turn's player.
        /// </summary>
        private bool IsPlayerCountdownRunning { get; set; }

        public override void StartPlayerCountdown(string playerId)
        {
            IsPlayerCountdownRunning = true;
        }

        /// <summary>
        /// Does nothing when no countdown has been started or there is no current client.
        /// </summary>
        private void UpdatePlayerTimeCountdown()
        {
            if (IsPlayerCountdownRunning && CurrentClient != null)
            {
                PlayerCountdownUpdated(CurrentClient.PlayerTurn);
            }
        }

        public override void ResetPlayerTime()
        {
            IsPlayerCountdownRunning = false;
        }

        /// <summary>
        /// Subtracting the offset moves the round start earlier, so elapsed time grows by msOffset.
        /// Example: a start of 10000 with an offset of 2000 becomes 8000, and a negative offset
        /// moves the start later.
        /// </summary>
        public override void ModifyPlayerTimeReceived(int msOffset)
        {
            RoundStartTimeMs -= msOffset;
            UpdateClassicPlayerAllLayoutsTimeAndHighlight();
        }

        public override void EloUpdatedMessageReceived()
        {
            base.EloUpdatedMessageReceived();
            TryUpdateCurrentRoadMapModal();
        }
        
        private NewWord TemporarySavedWord { get; set; }
        private SquareMove TemporarySavedStartSquare { get; set; }
        private SquareMove TemporarySavedCurrentSquare { get; set; }
        private ISet<Square> TemporarySavedEntryVisualSquares { get; set; }

        /// <summary>
        /// On the normal path, it closes the local entry and applies the round's outcome to the
        /// board and hand. It shows a toast for another player's non-word round, redraws all
        /// dependent UI, and finally marks the UI ready for the next round.
        /// </summary>
        public override void RoundEndedMessageReceived(bool wasMyTurnToPlay, int endedRoundNum)
        {
            GameActionVersion++;
            if (IsInInGameReplay || !IsInGameReplayLocked)
            {
                if (!IsInInGameReplay)
                {
                    ReplayRoundNumber = endedRoundNum;
                    if (PlatformTool.IsTablet)
                    {
                        TryCloseTchat();
                    }
                }
                UpdateReplayButtons();
                CurrentClient.SetUiReadyForNextRound();
                return;
            }
            
            // When another player's round ends, the user's entry in progress is saved before the
            // gesture cancel and the take-back clear it from the board.
            UpdateActionsButtons(false);
            if (!wasMyTurnToPlay)
            {
                SaveCurrentEntry();
            }
            // The board direction gesture is kept only when the ended round was not ours, no word
            // is being built and a board selection handler is active. Example: a start square
            // picked with no letters placed survives the round end.
            bool shouldPreserveBoardDirectionGesture = !wasMyTurnToPlay &&
                                                       TrainingManager.CurrentWord == null &&
                                                       ActiveBoardTileSelectionHandler != null;

            CancelCurrentWordInsertionAction(shouldPreserveBoardDirectionGesture);

            ClassicRoundResult roundResult = CurrentClient.GetRoundResult(endedRoundNum);

            ISet<Square> roundEndUpdatedSquares;
            // For another player's round, the user's placed letters are taken back and their
            // squares collected. On our own round, the skip, validate and switch dialogs tied to
            // that round are closed, the saved entry is cleared, and the set starts empty.
            if (!wasMyTurnToPlay)
            {
                roundEndUpdatedSquares = TakeBackAllLetters(null, TrainingManager.UpdateWordType.NONE, true);
                GoToNextStep(-1);
            }
            else
            {
                ModalsManager.FindDialogById(AskSkipRoundModalId)?.Dismiss();
                ModalsManager.FindDialogById(SkipOrValidateModalId)?.Dismiss();
                ModalsManager.FindDialogById("switch_letters_confirmation")?.Dismiss();
                if (ModalsManager.IsSwitchLettersModalDisplayed)
                {
                    ModalsManager.SwitchLettersModal.Dismiss();
                }
                ClearSavedEntry();
                roundEndUpdatedSquares = new HashSet<Square>();
            }
            
            // The validated word is added using the hand held at that round, and the set of
            // squares collected so far is passed along with it.
            if (roundResult.HasWordBeenValidated)
            {
                HandLetters playedLetters = Board.AddClassicWord(roundResult.BuildNewWord,
                    CurrentClient.GetHandLettersAtRound(endedRoundNum),
                    StoredOdsNum, roundEndUpdatedSquares, Utils.VocLevel.ADULT);

                if (CurrentClient.IsSpectatingOrWaitingForNewGame
                    && CurrentClient.IsSpecFollowedPlayer(roundResult.PlayerId))
                {
                    BoardLayers.flashLayer.ShowGreenFlash();
                }

                // On our own round the new hand comes from the played letters; with alphabetical
                // sorting on, the remaining letters keep their slot positions instead.
                if (wasMyTurnToPlay)
                {
                    HandLetters = IsAlphabeticallySortingEnabled
                        ? HandLetters.GetRemainingLettersAtSamePositions(playedLetters)
                        : playedLetters;
                }
            }
            else if (!CurrentClient.PlayerId.Equals(roundResult.PlayerId))
            {
                string playerName = GetOnlinePlayerFromId(roundResult.PlayerId).TruncatedName;
                if (roundResult.ForfeitedDuringItsTurn)
                {
                    ShowToast(playerName + " a abandonné", false, false);
                    if (CurrentClient.IsSpectating)
                    {
                        ModalsManager.FindDialogById(AdjournOrEndGameSpecModalId)?.Dismiss();
                    }
                }
                else if (roundResult.HasLettersBeenSwitched)
                {
                    ShowToast(playerName + " a échangé " + TextTool.HandlePlural(roundResult.SwitchedLetters.Count(), new[] { "lettre" }), false, false);
                }
                else if (roundResult.HasTimeExpired)
                {
                    ShowToast("Le temps de " + playerName + " est écoulé", false, false);
                }
                else if (roundResult.HasRoundBeenSkipped)
                {
                    if (!roundResult.ForfeitPlayerIds.Any())
                    {
                        ShowToast(playerName + " a passé son tour", false, false);
                    }
                }
                else
                {
                    Tools.AssertTool.ShouldNotBeCalled();
                }
            }
            else if (CurrentClient.PlayerId.Equals(roundResult.PlayerId) && roundResult.HasTimeExpired)
            {
                ShowToast("Votre temps est écoulé", false, false);
            }

            toastManager.TryHideNotInvasiveToast();
            
            UpdateMoreMenuItemsLayout();
            UpdateHandReliquate();
            
            // Whether a saved entry can be reloaded is read before the board update; the hand is
            // redrawn here only when no saved entry can be reloaded.
            bool canReloadSavedEntry = CanReloadSavedEntry();
            
            UpdateBoardUi(GetRoundEndSquaresToUpdate(roundEndUpdatedSquares));
            if (!canReloadSavedEntry)
            {
                UpdateHandUi();
            }

            UpdateWordBoardScore();
            UpdateValidateButtonState();

            UpdateClassicPlayerAllLayoutsTimeAndHighlight();

            ClearAndTryUpdateTopWordsList();

            UpdateOnlineModeEndRoundUi(endedRoundNum);

            TryUpdateSpectatePlayersLayout();
            
            // Called last, after all UI updates, so the client moves on only once this round's UI
            // is done.
            CurrentClient.SetUiReadyForNextRound();
        }

        /// <summary>
        /// Ends any drag and cancels any board gesture unless asked to keep it. It then cancels
        /// each hand gesture, hides the hand preview and closes the joker letter picker.
        /// </summary>
        private void CancelCurrentWordInsertionAction(bool preserveBoardDirectionGesture = false)
        {
            dragLayout.EndDrag(true);
            if (!preserveBoardDirectionGesture)
            {
                ActiveBoardTileSelectionHandler?.CancelCurrentGesture();
                ActiveBoardTileSelectionHandler = null;
                HideBoardDirectionPreview();
            }
            
            // Iterates over a snapshot so a cancel that changes ActiveHandTileSelectionHandlers
            // does not break the loop; the collection is cleared afterwards.
            foreach (HandTileSelectionHandler activeHandTileSelectionHandler in ActiveHandTileSelectionHandlers.ToList())
            {
                activeHandTileSelectionHandler.CancelCurrentGesture();
            }
            ActiveHandTileSelectionHandlers.Clear();
            
            HideHandTouchPreview();
            // Incremented on every cancel, whether or not any hand gesture was active.
            HandTouchInsertionVersion++;
            
            if (ModalsManager.IsChooseJokerLetterModalDisplayed)
            {
                ModalsManager.ChooseJokerLetterModal.Dismiss();
            }
        }

        /// <summary>
        /// Uses the round before the current one, so with CurrentPlayedRoundNum at 7 the result of
        /// round 6 is shown.
        /// </summary>
        private void TryHighlightOpponentLastWord()
        {
            if (CurrentClient.CanHighlightLastOpponentWordWhenJoining)
            {
                UpdateOnlineModeEndRoundUi(CurrentClient.CurrentPlayedRoundNum - 1);
            }
        }

        /// <summary>
        /// The word highlight and last result are drawn only when a result exists for that round,
        /// highlighted in the colour of the player of that round. Players and road map are
        /// refreshed in every case.
        /// </summary>
        private void UpdateOnlineModeEndRoundUi(int endedRoundNum)
        {
            if (CurrentClient.RoundsResults.ContainsKey(endedRoundNum))
            {
                string playerId = CurrentClient.GetPlayerAtRound(endedRoundNum);
                var playerColor = CurrentClient.GetPlayerColor(playerId);

                OnlineWord latestWordInRound = CurrentClient.GetWordAtRound(endedRoundNum);
                if (latestWordInRound != null)
                {
                    BoardLayers.highlightWordLayer.HighlightWord(latestWordInRound, playerColor);
                }

                UpdateLastRoundResult();
            }

            UpdatePlayersLayout();
            
            TryUpdateCurrentRoadMapModal();
        }

        /// <summary>
        /// Does nothing when no round result exists yet.
        /// </summary>
        private void UpdateLastRoundResult()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            if (client.RoundsResults.Count > 0)
            {
                UpdateLastRoundResult(client.LastRoundResult);
            }
        }

        /// <summary>
        /// The road map receives a new dictionary holding the current round results, along with
        /// whether the game ended and whether it is delayed.
        /// </summary>
        private void TryUpdateCurrentRoadMapModal()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            ClassicClient client = GameSessionClient;
            if (ModalsManager.IsRoadMapModalDisplayed)
            {
                ModalsManager.RoadMapModal.UpdateRoadMap(new Dictionary<int, ClassicRoundResult>(client.RoundsResults),
                    TrainingManager.State == State.GAME_ENDED, client.IsDelayedGame);
            }
        }

        /// <summary>
        /// Redraws colour, state, score and name for each persistent player. Winners are computed
        /// only for an ended game, and pre-game readiness is drawn only when no game is in
        /// progress.
        /// </summary>
        private void UpdatePlayersLayout(bool reset = false)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            ClassicClient client = GameSessionClient;
            if (reset)
            {
                ResetPlayersLayout();
            }

            List<string> winnerPlayerIds = client.IsGameEnded ? client.GetWinnerPlayersIds() : null;
            foreach (PersistentPlayerInfo<ClassicOnlinePlayer> playerGameStateInfo in client.PersistentGamePlayersInfos.Values)
            {
                ClassicPlayersLayout.UpdateColor(playerGameStateInfo.Id, client.GetPlayerColor(playerGameStateInfo.Id));
                Utils.GameResultPlayerState gameResultPlayerState =
                    ClassicPlayersLayout.GetGameResultPlayerState(winnerPlayerIds, playerGameStateInfo.Id,
                        client.IsForfeit(playerGameStateInfo.Id));
                ClassicPlayersLayout.UpdatePlayerState(playerGameStateInfo.Id, playerGameStateInfo.PlayerGameState,
                    gameResultPlayerState);
                // In replay, the score shown is that of the round before the replayed one, for
                // example round 4 when replaying round 5; outside replay, -1 is passed.
                var relevantRoundNum = IsInReplay ? ReplayRoundNumber - 1 : -1;
                ClassicPlayersLayout.UpdateScore(playerGameStateInfo.Id, (int) client.GetScore(playerGameStateInfo.Id, relevantRoundNum));

                var playerInfo = client.GetGenericOnlinePlayerFromId(playerGameStateInfo.Id);
                // The name is updated only when player info is found for that id; colour, state
                // and score are set either way.
                if (playerInfo != null)
                {
                    ClassicPlayersLayout.UpdatePlayer(playerGameStateInfo.Id, playerInfo.TruncatedName);
                }
            }

            if (!client.IsGameInProgress)
            {
                foreach (GameRoomPlayer teamMemberState in client.GameRoomPlayers.Values)
                {
                    ClassicPlayersLayout.UpdatePreGameState(teamMemberState.PlayerId, teamMemberState.IsReadyToPlay);
                }
            }
        }
        
        private void ResetLastEnteredWordLayout()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            lastEnteredWordLayout.ResetLayout(client.IsSpectatingOrWaitingForNewGame);
        }

        /// <summary>
        /// Mobile shows the result in its word info layout instead. On desktop, a skipped round is
        /// shown only in a delayed game or when it took time. Example: a skip with TimeMs 0 in a
        /// live game leaves the layout unchanged.
        /// </summary>
        private void UpdateLastRoundResult(ClassicRoundResult roundResult)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            
            if (PlatformTool.IsMobile)
            {
                UpdateMobileWordInfoLayout(roundResult);
                return;
            }

            if (!roundResult.HasRoundBeenSkipped || client.IsDelayedGame || roundResult.TimeMs > 0)
            {
                string wordScoreText = GetLastClassicWordScoreResultText(client, roundResult);

                // The word is passed only for a validated round, and the last flag is true while
                // the game is running or being replayed.
                lastRoundWordLayout.UpdateLastRoundResult(wordScoreText, roundResult.HasWordBeenValidated ? roundResult.BuildNewWord : null, 
                    ShouldShowWordInfoIcon, !client.IsGameEnded || IsInReplay);
            }
        }

        /// <summary>
        /// The info icon is shown only in replay or to a client who is spectating or waiting.
        /// </summary>
        private bool ShouldShowWordInfoIcon => CanInteractWithGameSession
                                               && (IsInReplay || GameSessionClient.IsSpectatingOrWaitingForNewGame);

        /// <summary>
        /// Returns null when the round was neither a validated word, a letter switch nor a skip.
        /// The time suffix is empty when the client does not use the chrono, and a contested word
        /// gets a suffix.
        /// </summary>
        private static string GetLastClassicWordScoreResultText(ClassicClient client, ClassicRoundResult roundResult)
        {
            string wordScoreText = null;
            string playerName = client.GetOnlinePlayerFromId(roundResult.PlayerId).TruncatedName;
            var formattedTime = TimeTool.FormatMsToSecondsAndDs(roundResult.TimeMs);
            string timeText = !client.UseChrono ? "" : " en " + formattedTime;
            if (roundResult.HasWordBeenValidated)
            {
                wordScoreText = "Joué par " + playerName.WithBoldFont().WithColor(client.GetPlayerColor(roundResult.PlayerId)) +
                                timeText +
                                (roundResult.ContestState == Utils.ContestState.CONTESTED ? " //(contesté)//" : "");
            }
            else if (roundResult.HasLettersBeenSwitched)
            {
                // Plural endings are added only above one, so 1 gives "1 lettre échangée" and 3
                // gives "3 lettres échangées".
                int n = roundResult.SwitchedLetters.Count();
                wordScoreText = n + " lettre" + (n > 1 ? "s" : "") + " échangée" + (n > 1 ? "s" : "") + " par " + playerName + timeText;
            }
            else if (roundResult.HasRoundBeenSkipped)
            {
                wordScoreText = "Tour passé par " + playerName + timeText;
            }

            return wordScoreText;
        }

        private void UpdateNewMoveUi(IEnumerable<Square> squaresToUpdate = null)
        {
            UpdateBoardUi(squaresToUpdate);
            UpdateHandUi();
        }

        /// <summary>
        /// Returns every square changed by the take-back. These are the squares TrainingManager
        /// reports as updated, the squares the user had dropped, any leftover user tiles swept off
        /// the board, and the new start square if one was given.
        /// </summary>
        private ISet<Square> TakeBackAllLetters(SquareMove newStartSquare, TrainingManager.UpdateWordType updateWordType, bool updateHandUi = true)
        {
            ResetSpecTopWordsSelectedIndex();
            
            // Copies the dropped squares before the reset runs, since the reset removes those
            // tiles from the board.
            ISet<Square> previouslyLocallyPlayedSquares = TrainingManager.DroppedSquares != null
                ? new HashSet<Square>(TrainingManager.DroppedSquares.Select(square => new Square(square)))
                : new HashSet<Square>();
            
            ISet<Square> defensiveSweepUpdatedSquares =
                TryResetUserWordAndHand(runDefensiveBoardSweep: true, updateHandUi: updateHandUi);
            
            ISet<Square> updatedSquares = new HashSet<Square>(TrainingManager.UpdatedSquares);
            updatedSquares.UnionWith(previouslyLocallyPlayedSquares);
            updatedSquares.UnionWith(defensiveSweepUpdatedSquares);

            // Passing a new start square clears the previous selection; passing none resets it.
            var previouslySelectedSquareState =
                newStartSquare != null ? TrainingManager.PreviouslySelectedSquareState.CLEARED
                    : TrainingManager.PreviouslySelectedSquareState.RESET;
            TrainingManager.Init(false, newStartSquare, HandLetters, StoredMaxPlayedLettersNumber, updateWordType, previouslySelectedSquareState);
            
            if (newStartSquare != null)
            {
                updatedSquares.Add(new Square(newStartSquare));
            }

            return updatedSquares;
        }

        private void ResetSpecTopWordsSelectedIndex()
        {
            UpdateSpecTopWordsSelectedIndex(-1);
        }
        
        /// <summary>
        /// Returns each user-added letter tracked as dropped to the hand and removes its tile.
        /// Optionally, it also sweeps coordinates 0 to 14 on both axes for user-added tiles not
        /// tracked as dropped. Those tiles are removed and logged without going back to the hand.
        /// </summary>
        private ISet<Square> TryResetUserWordAndHand(bool runDefensiveBoardSweep = false, bool updateHandUi = true)
        {
            var updatedSquares = new HashSet<Square>();

            bool handTilesChanged = false;
            if (TrainingManager.IsDroppingLetters)
            {
                // Iterates a copy of the dropped squares, since returning letters to the hand and
                // removing tiles can change that collection.
                var squaresToRemove = TrainingManager.DroppedSquares.ToList();
                foreach (Square droppedSquare in squaresToRemove)
                {
                    // Squares whose board letter is not user-added are skipped, so tiles placed by
                    // earlier rounds are never moved to the hand.
                    if (!Board.GetBoardLetter(droppedSquare).IsUserAdded)
                    {
                        continue;
                    }

                    TrainingManager.PutBackLetterInHand(Board, HandLetters, droppedSquare);
                    Board.RemoveTile(droppedSquare);
                    updatedSquares.Add(new Square(droppedSquare));
                    handTilesChanged = true;
                }
            }

            if (runDefensiveBoardSweep)
            {
                for (var x = 0; x < 15; x++)
                {
                    for (var y = 0; y < 15; y++)
                    {
                        var square = new Square(x, y);
                        if (!Board.GetBoardLetter(square).IsUserAdded)
                        {
                            continue;
                        }

                        Board.RemoveTile(square);
                        updatedSquares.Add(square);

                        Utils.Logger.Log("Removed leftover user-added tile not tracked in DroppedSquares at " +
                                         $"{square}.");
                    }
                }
            }

            // The hand is redrawn only when at least one letter came back and the caller asked for
            // it.
            if (handTilesChanged && updateHandUi)
            {
                UpdateHandUi();
            }

            return updatedSquares;
        }

        /// <summary>
        /// On the normal path, it undoes the previous round on the board and hand. It then restarts
        /// the round timer and redraws every dependent view, calling the base handler last.
        /// </summary>
        public override void CancelPreviousRoundMessageReceived(BaseRoundResult cancelledRoundResult)
        {
            if (IsInInGameReplay)
            {
                if (ReplayRoundNumber == CurrentClient.CurrentPlayedRoundNum)
                {
                    ClickOnTakeBackAllLettersButton(null, TrainingManager.UpdateWordType.SPEC_SEND_UPDATE);
                    QuitReplay();
                }
                return;
            }
            
            CancelCurrentWordInsertionAction();
            
            ISet<Square> updatedSquares = TakeBackAllLetters(null, TrainingManager.UpdateWordType.NONE);

            var roundResult = (ClassicRoundResult) cancelledRoundResult;
            // The cancelled word is removed from the board only if it was validated and had not
            // been rightly contested; its squares join the update set.
            if (roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested)
            {
                foreach (Square removedWordSquare in Board.RemoveWord(roundResult.BuildNewWord, StoredOdsNum))
                {
                    updatedSquares.Add(removedWordSquare);
                }
            }

            // Only the player whose turn it is, or a client following that player, gets the hand
            // restored. The base and current hand each get their own instance built from the
            // cancelled round's letters.
            if (CurrentClient.IsMyTurnToPlay || CurrentClient.IsFollowingCurrentPlayer)
            {
                BaseHandLetters = new HandLetters(roundResult.HandLetters);
                HandLetters = new HandLetters(roundResult.HandLetters);
            }
            
            ShowToast("Le coup précédent a été annulé", false, false);
            // The round timer restarts from a fresh start time with no accumulated pause.
            ResetTimer();
            UpdateRoundStartTimeMs(-1);
            RoundStartPauseTimeMs = 0;
            StartTimer();
            UpdateMoreMenuItemsLayout();
            UpdateLastRoundResult();
            UpdateHandReliquate();
            UpdateNewMoveUi(updatedSquares);
            UpdateWordBoardScore();
            UpdateValidateButtonState();
            UpdateStartRoundActionButtons();
            UpdateClassicPlayerAllLayoutsTimeAndHighlight();
            ClearAndTryUpdateTopWordsList();
            ClearAndTryUpdateHistoryList();
            TryUpdateSpectatePlayersLayout();
            UpdatePlayersLayout();
            
            TryUpdateCurrentRoadMapModal();
            
            base.CancelPreviousRoundMessageReceived(cancelledRoundResult);
        }

        /// <summary>
        /// Stops the contest timer and, for a contested round, applies the verdict. An invalid word
        /// is removed and the contested hand refilled, while a valid word stays. Each role then
        /// gets its own message.
        /// </summary>
        public override void ContestResultMessageReceived(int previousRoundNum)
        {
            if (IsInInGameReplay)
            {
                UpdateReplayButtons();
                return;
            }
            
            StopContestTimer();

            if (CurrentClient.IsMyTurnToPlay)
            {
                UpdateStartRoundActionButtons();
            }
            
            ClassicRoundResult roundResult = CurrentClient.GetRoundResult(previousRoundNum);

            bool handHasBeenRefreshed = false;
            if (roundResult.ContestState == Utils.ContestState.CONTESTED)
            {
                // For an invalid word, the highlight is hidden and the word removed. The hand is
                // refilled only for the contested player or a spectator.
                if (roundResult.IsInvalid)
                {
                    BoardLayers.highlightWordLayer.Hide();
                    ISet<Square> updatedSquares = Board.RemoveWord(roundResult.BuildNewWord, CurrentClient.OdsNum);

                    if (roundResult.PlayerId.Equals(CurrentClient.PlayerId) || CurrentClient.IsSpectatingOrWaitingForNewGame)
                    {
                        FillHand(false);
                    }
                    
                    string invalidWordsText = GetInvalidWordsText(roundResult.InvalidWords, true) + ".";
                    if (CurrentClient.IsSpectatingOrWaitingForNewGame)
                    {
                        ShowToast(CurrentClient.CurrentTurnOnlinePlayer.TruncatedName + " a contesté " +
                            GetOnlinePlayerFromId(roundResult.PlayerId).TruncatedName + " à juste titre", false, false);
                    }
                    else if (CurrentClient.IsMyTurnToPlay)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("Vous avez contesté votre adversaire à juste titre.\n" + invalidWordsText,
                            true, false, false, null);
                    }
                    else if (roundResult.PlayerId.Equals(CurrentClient.PlayerId))
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("Vous avez été contesté à juste titre.\n" + invalidWordsText,
                            true, false, false, null);
                    }

                    UpdateNewMoveUi(updatedSquares);
                    
                    ClearAndTryUpdateTopWordsList();
                    UpdateSwitchLettersButtonLettersNumber();
                }
                else
                {
                    if (CurrentClient.IsSpectatingOrWaitingForNewGame)
                    {
                        ShowToast(CurrentClient.CurrentTurnOnlinePlayer.TruncatedName + " a contesté " +
                            GetOnlinePlayerFromId(roundResult.PlayerId).TruncatedName + " à tort", false, false);
                    }
                    else if (CurrentClient.IsMyTurnToPlay)
                    {
                        // A negative penalty is shown as its absolute value with plural handling,
                        // so -5 reads as 5 points; zero or more is shown as no penalty.
                        CommonUiManager.ModalsManager.DisplayAskModal("Vous avez contesté votre adversaire à tort" +
                                                                      (CurrentClient.ContestPenaltyPoints < 0
                                                                          ? " : vous recevez une pénalité de " + TextTool.HandlePlural(Math.Abs(CurrentClient.ContestPenaltyPoints), new[] { "point" }) + "."
                                                                          : " (aucun point de pénalité).")
                            , true, false, false, null);
                    }
                    else if (roundResult.PlayerId.Equals(CurrentClient.PlayerId))
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("Vous avez été contesté à tort.", true, false, false, null);
                    }

                    // A wrong contest marks the hand as refreshed, so the hand is redrawn below.
                    handHasBeenRefreshed = true;
                }

                toastManager.TryHideNotInvasiveToast();
                UpdateMoreMenuItemsLayout();
                UpdateHandReliquate();
                UpdateValidateButtonState();
                UpdatePlayersLayout();
                UpdateLastRoundResult();
                TryUpdateCurrentRoadMapModal();
            }
            
            // The && binds tighter than ||, so the hand is redrawn after a wrong contest or when
            // our own round was not contested.
            if (handHasBeenRefreshed 
                || roundResult.PlayerId.Equals(CurrentClient.PlayerId) 
                && roundResult.ContestState == Utils.ContestState.NOT_CONTESTED)
            {
                UpdateHandUi();
            }
            
            TryUpdateSpectatePlayersLayout();

            // When it is our turn, some player has no letters left, and the previous round was not
            // rightly contested, the round is skipped automatically.
            if (CurrentClient.IsMyTurnToPlay && CurrentClient.SomePlayerHasNoMoreLetters &&
                !roundResult.HasBeenRightlyContested)
            {
                SkipRound(null, false);
            }
        }
    }
}
