/*
 * Drives the game screen through a game's lifecycle: it reacts to server events (new game, round
 * start, player joins and leaves, settings, forfeits, invitations), asks the player to confirm
 * actions such as cancel, adjourn, abandon or undo, and resets the board and timers for each new
 * game. Player-initiated actions follow a three-step pattern. A Try method checks an availability
 * flag and shows an ask modal, the confirm callback is wrapped by GuardGameAction with a re-check
 * lambda, and the action method checks the flag once more before calling the client.
 * GameActionVersion is bumped on each new game and each new round. The TemporarySaved fields hold
 * a spectator's in-progress entry: SaveCurrentEntry fills them, and TryReloadSavedWord and
 * GetRoundEndSquaresToUpdate read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Board;
using ClientServer;
using Firebase.Analytics;
using Game;
using JetBrains.Annotations;
using Modal;
using Newtonsoft.Json.Linq;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Logger = Utils.Logger;

namespace Managers.UiManager {
    public partial class GameUiManager : CommonUiManager {
        /// <summary>
        /// Builds the French invalid-words message, using plural forms of both words when there are
        /// two or more entries. Words are joined with ", " except the last, which gets " et ". When
        /// bold is set, each word is wrapped in "//" markers. For example, ["ZA","QI","XU"] gives
        /// "Mots invalides : ZA, QI et XU", and ["ZA"] gives "Mot invalide : ZA". An empty list
        /// returns only the singular prefix.
        /// </summary>
        private static string GetInvalidWordsText(IReadOnlyList<string> invalidWords, bool bold) {
            bool moreThanOneWord = invalidWords.Count > 1;

            string invalidWordsText = "Mot" + (moreThanOneWord ? "s" : "") + " invalide" + (moreThanOneWord ? "s" : "") + " : ";
            for (int i = 0; i < invalidWords.Count; ++i) {
                // The first word gets no separator. Only the last of several words is preceded by
                // " et ", so with two words the result is "A et B".
                if (i != 0) {
                    if (i == invalidWords.Count - 1) {
                        invalidWordsText += " et ";
                    }
                    else {
                        invalidWordsText += ", ";
                    }
                }

                invalidWordsText += (bold ? "//" : "") + invalidWords[i] + (bold ? "//" : "");
            }

            return invalidWordsText;
        }
        
        /// <summary>
        /// Replay navigation is enabled only once the game has ended. Backward works whenever
        /// replay is not active yet, or while the target round is above 1. Forward works only
        /// inside replay while the target round is at most the current played round. For example,
        /// with the game ended, replay on, target 1 and current 5, backward is off and forward is
        /// on. Without replay, forward is always off.
        /// </summary>
        private void UpdateReplayButtons() {
            static bool CanNavigateBackward(bool gameEnded, bool replay, int targetReplayRoundNum) {
                return gameEnded && (!replay || targetReplayRoundNum > 1);
            }
            
            static bool CanNavigateForward(bool gameEnded, bool replay, int currentRoundNum, int targetReplayRoundNum) {
                return gameEnded && replay && targetReplayRoundNum <= currentRoundNum;
            }

            bool gameEnded = CurrentClient.IsGameEnded;
            bool replay = IsInReplay;
            int currentRoundNum = CurrentClient.CurrentPlayedRoundNum;
            int targetReplayRoundNum = ReplayRoundNumber;
            
            FastBackwardReplayButton.interactable = CanNavigateBackward(gameEnded, replay, targetReplayRoundNum);
            BackwardReplayButton.interactable = CanNavigateBackward(gameEnded, replay, targetReplayRoundNum);
            ForwardReplayButton.interactable = CanNavigateForward(gameEnded, replay, currentRoundNum, targetReplayRoundNum);
            FastForwardReplayButton.interactable = CanNavigateForward(gameEnded, replay, currentRoundNum, targetReplayRoundNum);
            
            // On mobile the top-words button shares the forward rule, so it is usable only while
            // replaying a round not past the current one.
            if (PlatformTool.IsMobile) {
                mobileTopWordsButton.interactable = CanNavigateForward(gameEnded, replay, currentRoundNum, targetReplayRoundNum);
            }
        }

        /// <summary>
        /// The toast subject is "Vous avez" when the minute went to the local player, otherwise the
        /// other player's truncated name followed by " a".
        /// </summary>
        public override void AdditionalMinuteInfoMessageReceived(string playerId) {
            base.AdditionalMinuteInfoMessageReceived(playerId);

            string playerIdentifier = CurrentClient.PlayerId.Equals(playerId) ? "Vous avez" : GetOnlinePlayerFromId(playerId).TruncatedName + " a";
            ShowToast(playerIdentifier + " reçu une minute additionnelle");
            // The players layout is refreshed so the extra minute appears in that player's time
            // display.
            UpdatePlayersLayout(false);
        }

        /// <summary>
        /// This may only arrive after the game ended, which the assertion enforces.
        /// </summary>
        public override void AskNewGameMessageReceived(string playerId) {
            AssertTool.AssertIsTrue(CurrentClient.IsGameEnded);
            
            // Dismiss if default answer was received
            ModalsManager.FindDialogById(AskNewGameConfirmationModalId)?.Dismiss();
            
            // The modal uses AskNewGameModalId, so PlayerLeftRoomUiUpdate can find and close it if
            // the proposer leaves. Its decline and accept buttons call the client directly, with
            // no guard.
            string popUpContent = GetOnlinePlayerFromId(playerId).CompleteName + " vous propose de jouer une nouvelle partie.\nSi vous déclinez, vous pourrez proposer une nouvelle partie plus tard.";
            ModalsManager.DisplayAskModal("Nouvelle partie", popUpContent, "Décliner", "Accepter", CurrentClient.DeclineNewGame, CurrentClient.AcceptNewGame, true, false, false, AskNewGameModalId);
        }

        /// <summary>
        /// The progress modal is dismissed for every player. The toast appears only when someone
        /// other than the local player declined.
        /// </summary>
        public override void DeclineNewGameMessageReceived(string playerId) {
            ModalsManager.ProgressModal.Dismiss(true);

            if (!CurrentClient.PlayerId.Equals(playerId)) {
                ShowToast(GetOnlinePlayerFromId(playerId).TruncatedName + " a refusé la nouvelle partie");
            }
        }

        /// <summary>
        /// Without an interactive session the request is ignored. The game is paused only for live
        /// games; delayed games stay as they are. Any local cancel confirmation still open is
        /// dismissed first so it does not stack under the incoming request dialog.
        /// </summary>
        public override void AskCancelGameMessageReceived(string opponentName) {
            if (!CanInteractWithGameSession) {
                return;
            }

            AssertTool.AssertIsTrue(!IsGameInPause);
            if (!GameSessionClient.IsDelayedGame) {
                PauseGame();
            }
            
            ModalsManager.FindDialogById(AskCancelGameConfirmationModalId)?.Dismiss();
            ShowAskCancelGameDialog(opponentName);
        }

        /// <summary>
        /// The request is blocked when cancelling is unavailable or when
        /// TryDisplayMaintenanceMessage returns false. In free-games mode the wording is a direct
        /// cancellation, otherwise a proposal that names no winner. The confirm action re-checks
        /// CanCancelGame through GuardGameAction, because state can change while the modal is open.
        /// </summary>
        private void TryAskCancelGame() {
            if (!CanCancelGame) {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            if (!TryDisplayMaintenanceMessage(client.Settings.IsRanked, Utils.GlobalMatchAction.CONTINUE, client.IsDelayedGame)) {
                return;
            }

            string message;
            if (Connector.IsPlayingFreeGames) {
                message = "Voulez-vous annuler la partie ?\n\n" + FreeGamesQuitOrCancelText;
            }
            else {
                message = "Voulez-vous proposer l'annulation de la partie ?\nAucun vainqueur ne sera déclaré.";
            }

            ModalsManager.DisplayAskModal("Annuler la partie", message, null, Connector.IsPlayingFreeGames ? "Annuler la partie" : "Proposer", null, GuardGameAction(() => { AskCancelGame(); }, () => CanCancelGame), true, true, false, AskCancelGameConfirmationModalId);
        }
        
        /// <summary>
        /// The flag is checked again here because the modal can be confirmed after the situation
        /// has changed. Live games are paused before the request is sent; delayed games are not
        /// paused.
        /// </summary>
        private void AskCancelGame() {
            if (!CanCancelGame) {
                return;
            }

            ClassicClient client = GameSessionClient;
            if (!client.IsDelayedGame) {
                PauseGame();
            }
            
            client.AskCancelGame();
        }

        /// <summary>
        /// The 72-hour value is used only in the message text; it sets no timer here.
        /// </summary>
        private void TryAskAdjournGame() {
            if (!CanAdjournGame) {
                return;
            }
            
            const int adjournmentDurationHours = 72;
            
            ModalsManager.DisplayAskModal("Ajourner la partie", "Voulez-vous proposer l'ajournement de la partie ?\nLa partie sera ainsi mise en pause, et vous pourrez la reprendre sous " + adjournmentDurationHours.ToString() + "h.", "Annnuler", "Proposer", null, GuardGameAction(() => { AskAdjournGame(); }, () => CanAdjournGame), true, false, false, AskAdjournGameConfirmationModalId);
        }

        /// <summary>
        /// Unlike cancelling, adjournment always pauses, even for delayed games. A tenacious
        /// progress modal is shown before the request is sent and stays up while waiting for the
        /// opponent's answer.
        /// </summary>
        private void AskAdjournGame() {
            if (!CanAdjournGame) {
                return;
            }

            ClassicClient client = GameSessionClient;
            PauseGame();

            ModalsManager.ProgressModal.InitAndDisplayTenacious("Demande d'ajournement", "La proposition d'ajournement a été envoyée, en attente de la réponse de l'adversaire...");
            client.AskAdjournGame();
        }

        /// <summary>
        /// The same maintenance gate as for cancelling applies before the abandon confirmation is
        /// shown.
        /// </summary>
        private void TryAbandonGame() {
            if (!CanAbandonGame) {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            if (!TryDisplayMaintenanceMessage(client.Settings.IsRanked, Utils.GlobalMatchAction.CONTINUE, client.IsDelayedGame)) {
                return;
            }
            
            ModalsManager.DisplayAskModal("Abandonner", "Voulez-vous abandonner ?\nVotre adversaire gagnera la partie.", null, "Abandonner", null, GuardGameAction(() => {
                // The round time is measured when the player confirms, not when the modal opens.
                // For example, RoundStartTimeMs 100000 and a tick of 112500 give 12500 ms,
                // truncated to int.
                var roundTimeMs = (int)(Utils.StopwatchUtils.CurrentTickTimeMillis() - RoundStartTimeMs);
                AbandonGame(roundTimeMs);
            }, () => CanAbandonGame), true, true, false, AbandonGameModalId);
        }

        /// <summary>
        /// The flag is re-checked and the menu closed before the client is asked to abandon on
        /// behalf of the local player.
        /// </summary>
        private void AbandonGame(int roundTimeMs) {
            if (!CanAbandonGame) {
                return;
            }

            ClassicClient client = GameSessionClient;
            CloseMenuLayout();

            client.TryAbandonGame(client.PlayerId, roundTimeMs, false);
        }

        /// <summary>
        /// Both the session and the client's own permission must allow forcing the opponent's
        /// abandonment before the confirmation is shown.
        /// </summary>
        private void TryMakeOpponentAbandonGame() {
            if (!CanInteractWithGameSession || !GameSessionClient.CanMakeOpponentAbandonGame) {
                return;
            }
            
            ModalsManager.DisplayAskModal("Forcer l'abandon", "Voulez-vous forcer l'abandon de votre adversaire ?\nVous gagnerez par forfait.", null, "Forcer l'abandon", null, GuardGameAction(MakeOpponentAbandonGame, () => GameSessionClient.CanMakeOpponentAbandonGame), true, true, false, ForceAbandonGameModalId);
        }

        /// <summary>
        /// The guard lambda above re-checks only the client flag, so this method checks the session
        /// condition again as well.
        /// </summary>
        private void MakeOpponentAbandonGame() {
            if (!CanInteractWithGameSession || !GameSessionClient.CanMakeOpponentAbandonGame) {
                return;
            }
            
            CloseMenuLayout();
            GameSessionClient.MakeOpponentAbandonGame();
        }

        /// <summary>
        /// The undo confirmation is shown only while CanCancelPreviousRound holds. The flag is
        /// re-checked on confirm and again inside CancelPreviousClassicRound.
        /// </summary>
        private void TryCancelPreviousClassicRound() {
            if (!CanCancelPreviousRound) {
                return;
            }
            
            ModalsManager.DisplayAskModal("Annuler le coup", "Voulez-vous annuler le coup précédent ?", null, "Annuler le coup préc.", null, GuardGameAction(CancelPreviousClassicRound, () => CanCancelPreviousRound), true, true, false, CancelPreviousRoundModalId);
        }

        /// <summary>
        /// The menu is closed before the client undoes the round.
        /// </summary>
        private void CancelPreviousClassicRound() {
            if (!CanCancelPreviousRound) {
                return;
            }
            
            CloseMenuLayout();
            GameSessionClient.CancelPreviousRound();
        }

        private static void TryDisplayDelayedGamesModal() {
            ModalsManager.DisplayDelayedGamesModal();
        }
        
        /// <summary>
        /// The Connector flag is set before ClosePage runs, so it is already set while the page
        /// closes.
        /// </summary>
        public override void TryUnlockAppAfterFreeGames() {
            Connector.IsTryingToUnlockApp = true;
            ClosePage();
        }

        /// <summary>
        /// The base handler runs first; the modal's only action then sends the player back by
        /// closing the page.
        /// </summary>
        public override void RoomErrorMessageReceived(string errorMessage) {
            base.RoomErrorMessageReceived(errorMessage);
            
            // Ask to go to the main menu
            ModalsManager.DisplayAskModal("Erreur", errorMessage + "\nVous allez être renvoyé vers le menu principal.", ClosePage);
        }

        /// <summary>
        /// Resets the whole screen for a server-announced new game. GameActionVersion is bumped,
        /// the start countdown is cancelled, the chat is closed on phones, replay is left, and
        /// leftover dialogs are dismissed. StartNewGame(true) then does the board and timer reset
        /// with the default ShowStartDialog. The remaining calls rebuild players, spectate, replay,
        /// score and board layouts.
        /// </summary>
        public override void NewGameStartingReceived() {
            GameActionVersion++;
            CancelOnlineGameCountdown();
            
            if (PlatformTool.IsPhone) {
                TryCloseTchat();
            }
            
            if (IsInReplay) {
                QuitReplay();
            }
            
            // Dismiss if default answer was received
            ModalsManager.FindDialogById(AskCancelGameSpecModalId)?.Dismiss();
            // Closes any progress modal still open, such as a pending new-game request.
            ModalsManager.ProgressModal.Dismiss(true);
            
            TryHideRoadMapModal();
            TryHideGameSumupModal();

            // Restart a new game locally
            StartNewGame(true);
            
            // LaunchStartNewGame sets interactive instead of force action
            UpdateActionsButtons(false, true);
            
            // These run after StartNewGame, so they read the freshly reset hand and a new
            // TrainingManager.
            UpdateHandLettersControlButtons();
            UpdateSpectateLayoutVisibility();
            TryResetSpectatePlayersLayout();

            CancelSearchTopWords();
            ClearHistoryList();
            
            UpdatePlayersLayout(false);
            UpdateRoomMasterButtonsLayout();
            ResetPlayersLayout();

            UpdateReplayLayoutVisibility();
            
            // Reset visual scores left
            UpdateWordBoardScore();
            UpdateWindowTitle();
            
            // Force update so that letters sets correctly
            UpdateBoardLayout(true);
            
            // Mobile has its own new-game buttons to refresh.
            if (PlatformTool.IsMobile) {
                UpdateNewGameMobileButtons();
            }
        }

        /// <summary>
        /// Resets controls, timers, board, highlight layers and hand for a fresh game, then starts
        /// it according to startNewGameActionType. StartDirectly begins immediately with the
        /// current container. ShowStartDialog opens the start modal, but only on desktop. Any other
        /// value, or ShowStartDialog on mobile, leaves the game waiting with nothing begun here.
        /// NewGameStartingReceived calls this with closeMenu true and the default type.
        /// </summary>
        protected void StartNewGame(bool closeMenu, StartNewGameActionType startNewGameActionType = StartNewGameActionType.ShowStartDialog) {
            // Reset control buttons
            DisableDesktopSortAndShuffleButtons();
            // Action buttons are set non-interactive here; callers may override this afterwards,
            // as NewGameStartingReceived does.
            UpdateActionsButtons(false);
            HandleStartNewGameWordsLayouts();

            // Stop playing Contest Timer
            StopContestTimer();
            
            // Update replay buttons
            UpdateReplayButtons();

            // Restore resume button text just in case we were paused (in case we quickly skipped previous game progress)
            if (IsGameInPause) {
                // No countdown to reset as the game was finished
                // No need to highlight hand letters as there won't be any (even if possible move)
                PauseResumeGame();
            }

            // Reset board
            ResetBoard();
            // And timer countdown and board letters moves highlights
            ResetTimer();
            
            // Hide highlight layer
            BoardLayers.highlightWordLayer.Hide();
            // Hide board timer layer cause board is reset
            BoardLayers.countdownLayer.Hide();
            // Hide precedent words scores layer
            BoardLayers.wordScoreLayer.Hide();

            // Create a new Training Manager
            TrainingManager = new TrainingManager();
            
            // Don't forget to reset basehandletters
            BaseHandLetters = null;
            
            // A the end, reset the displayed hand letters
            ResetHandLettersLayout();
            // The validate button and hand remainder are refreshed only after the hand layout
            // reset, so they reflect an empty hand.
            UpdateValidateButtonState();
            UpdateHandReliquate();

            // Passing null clears the display of the previous game's last move.
            UpdateNewMoveUi(null);
            
            if (closeMenu) {
                CloseMenuLayout();
            }

            // The early return keeps the start modal from showing when the game begins directly.
            if (startNewGameActionType == StartNewGameActionType.StartDirectly) {
                BeginGame();
                return;
            }
            
            // On mobile the ShowStartDialog case shows nothing here.
            if (PlatformTool.IsDesktop && startNewGameActionType == StartNewGameActionType.ShowStartDialog) {
                ShowGameStartModal();
            }
        }
        
        /// <summary>
        /// GONE hides both the last-round word and the last-entered word layouts at every game
        /// start.
        /// </summary>
        private void HandleStartNewGameWordsLayouts(){
            lastRoundWordLayout.SetLayoutVisibility(UiUtils.VisibilityType.GONE);
            lastEnteredWordLayout.SetLayoutVisibility(UiUtils.VisibilityType.GONE);
        }

        /// <summary>
        /// Chrono options are saved to prefs only when a chrono is used. The container, quiet flag
        /// and chosen hand letters pass straight to BeginGame.
        /// </summary>
        public void BeginGameFromStartDialog(Utils.ClassicContainer gameContainer, ChronoOptions chronoOptions, bool quietly = false, bool useChrono = true, HandLetters handLetters = null) {
            if (useChrono) {
                StoreChronoOptionsInPrefs(chronoOptions);
            }
            
            BeginGame(gameContainer, quietly, handLetters);
        }

        /// <summary>
        /// Begins with the client's current container, not quietly and with no chosen hand letters;
        /// this is the StartDirectly path of StartNewGame.
        /// </summary>
        private void BeginGame() {
            BeginGame(CurrentClient.CurrentContainer, false, null);
        }

        /// <summary>
        /// A null container skips every prefs write. When the client uses a chrono, the container
        /// must be a ClassicContainer, or the cast throws InvalidCastException. IsJokerGame must be
        /// non-null, as asserted, before its Value is read. After storing the settings, the title
        /// and action buttons are refreshed from whose turn it is, and BeginOnlineGame sends
        /// readiness.
        /// </summary>
        private void BeginGame(Utils.IGameContainer gameContainer, bool quietly = false, HandLetters chosenHandLetters = null) {
            if (gameContainer != null && CurrentClient.UseChrono) {
                StoreTimeSettingsInPrefs(((Utils.ClassicContainer) gameContainer).TimeSettings);
            }

            if (gameContainer != null) {
                AssertTool.AssertNotNull(gameContainer.IsJokerGame);
                StoreGameSettingsInPrefs(gameContainer.GameSettings);
                PlayerPrefsTool.SetBool("classic_is_joker_game_key", gameContainer.IsJokerGame.Value);
                PlayerPrefsTool.SetInt(Utils.ClassicKeys.ClassicOdsNumKey, gameContainer.OdsNum);
            }

            UpdateWindowTitle();

            bool isMyTurn = CurrentClient.IsMyTurnToPlay;
            UpdateActionsButtons(isMyTurn);
            
            BeginOnlineGame(quietly, chosenHandLetters);
        }

        /// <summary>
        /// Nothing is sent when quietly is set or the client is spectating. StartGameReceived
        /// begins spectators this way, so they never send readiness.
        /// </summary>
        private static void BeginOnlineGame(bool quietly, HandLetters chosenHandLetters = null) {
            if (!quietly && !CurrentClient.IsSpectating) {
                // We should not begin the game if the game is already started on client side
                if (CurrentClient.IsGameInProgress) {
                    // A game already running on the client is logged and left as is, with no
                    // second ready message.
                    Logger.LogError("CLASSICERROR | Game is started yet");
                    return;
                }
            
                // Send player is ready
                CurrentClient.SendReadyToStartGame(chosenHandLetters);

                // The waiting modal uses WaitForOnlinePlayersModalId. PlayerLeftRoomUiUpdate
                // rewrites its text, and StartGameReceived dismisses it. Its button lets the
                // player take back readiness through TrySendNotReadyToStartGame.
                ModalsManager.ProgressModal.InitAndDisplay("Démarrage de la partie", GetWaitForOnlinePlayersMessage(CurrentClient.IsEveryoneReadyToStart(false)), "Je ne suis pas prêt(e)", CurrentClient.TrySendNotReadyToStartGame, null, false, false, WaitForOnlinePlayersModalId);
            }
        }

        /// <summary>
        /// Runs only when there is no client or the client is not local; local clients ignore
        /// listening errors here. The session ends and timers are stopped and reset before the base
        /// handler runs.
        /// </summary>
        public override void ClientErrorWhileListeningMessages() {
            if (Client == null || !Client.IsLocal) {
                EndGameSession();
                
                // Only for Mobile devices that may have socket timeout, Reconnect to Online Server if needed
                if (PlatformTool.IsMobile) {
                    // The flag asks the menu to reconnect to the online server once it is ready;
                    // this is set only on mobile.
                    Connector.ShouldReconnectToOnlineServerWhenMenuIsReady = true;
                }
            
                // Stop and reset chrono while disconnected
                StopContestTimer();
                ResetTimer();
            
                base.ClientErrorWhileListeningMessages();
            }
        }

        /// <summary>
        /// When the start modal is open, its selections are refreshed in place; otherwise the
        /// player only gets a toast.
        /// </summary>
        public override void OnlineSettingsRetrieved() {
            base.OnlineSettingsRetrieved();
            
            if (ModalsManager.IsGameStartModalDisplayed) {
                ModalsManager.GameStartModal.UpdateSelectedSettings();
            }
            else {
                ShowToast("Les paramètres de jeu ont été mis à jour");
            }
            
            TryUpdateSpectatePlayersLayout();
            
            UpdatePlayersLayout(false);
        }

        /// <summary>
        /// Only non-master players have their open start modal's time settings overwritten; the
        /// room master's modal is left untouched.
        /// </summary>
        public override void TimeSettingsRetrieved() {
            base.TimeSettingsRetrieved();
            
            if (!CurrentClient.IsRoomMaster && ModalsManager.IsGameStartModalDisplayed) {
                ModalsManager.GameStartModal.UpdateSelectedTimeSettings(CurrentClient.TimeSettings, CurrentClient.ChronoOptions);
            }
        }

        /// <summary>
        /// A non-null forfeitedPlayerId names who forfeited. If it is the local player, the current
        /// word is marked validated, any insertion is cancelled and the hand is refilled. Otherwise
        /// a toast announces it. resetScores passes through to the players layout.
        /// </summary>
        public override void PersistentGamePlayersInfosMessageReceived([CanBeNull] string forfeitedPlayerId, bool resetScores) {
            base.PersistentGamePlayersInfosMessageReceived(forfeitedPlayerId, resetScores);
            
            if (forfeitedPlayerId != null) {
                if (forfeitedPlayerId.Equals(CurrentClient.PlayerId)) {
                    TrainingManager.SetWordValidatedState();
                    TryCancelCurrentWordInsertion();
                    FillHand();
                }
                else {
                    ShowToast(GetOnlinePlayerFromId(forfeitedPlayerId).TruncatedName + " a déclaré forfait");
                }
            }
            
            UpdatePlayersLayout(resetScores);
            
            TryUpdateCurrentRoadMapModal();
            
            // If the game is paused but no player is disconnected any more, the game is resumed
            // through AllPlayersAreConnectedAgain.
            if (CurrentClient.IsGameInProgress && IsGameInPause && !CurrentClient.AreThereDisconnectedPlayers) {
                // This can happen when we finally see that players were present when we reconnect faster than the server finding out player is gone
                AllPlayersAreConnectedAgain();
            }
        }

        public override void NewGameStartsSoonMessageReceived() {
            base.NewGameStartsSoonMessageReceived();

            // The announced delay is always 10000 ms, formatted in seconds.
            ShowToast("Nouvelle partie dans " + TimeTool.FormatMsToSeconds(10000) + "...", true, true, true);
        }

        public override void PlayerCountdownUpdated(string playerId) {
            base.PlayerCountdownUpdated(playerId);

            UpdateClassicPlayerLayoutTime(playerId);
        }

        /// <summary>
        /// Refreshes one player's time in the players layout. It does nothing without an
        /// interactive session, with a null or empty player id, or when the game uses no chrono.
        /// The second argument is true when the game is not in progress.
        /// </summary>
        private void UpdateClassicPlayerLayoutTime(string playerId) {
            if (!CanInteractWithGameSession) {
                return;
            }

            ClassicClient client = GameSessionClient;
            if (string.IsNullOrEmpty(playerId) || !client.UseChrono) {
                return;
            }
            
            ClassicPlayersLayout.UpdateTime(client.IsDelayedGame, !client.IsGameInProgress, playerId, GetScoresLayoutCountdownValueToDisplay(playerId), client.HasAdditionalMinuteBeenTriggered(playerId), client.IsMyTurnToPlay, client.CurrentPlayedRoundNum);
        }

        private int GetScoresLayoutCountdownValueToDisplay(string playerId) {
            return ComputeLeftTimeForPlayerToDisplay(playerId);
        }

        /// <summary>
        /// On mobile the local client's highlight is kept; on desktop null is passed so all
        /// highlights reset.
        /// </summary>
        private void ResetScoresLayoutHighlight() {
            if (!CanInteractWithGameSession) {
                return;
            }
            
            ClassicClient client = GameSessionClient;
            string idNotToReset = PlatformTool.IsMobile ? client.Id : null;
            ClassicPlayersLayout.ResetHighlights(idNotToReset);
        }
        
        /// <summary>
        /// Counts down live only when the game is in progress and not ended, the round is running
        /// or the local player is forfeit, and it is that player's turn. Otherwise the stored
        /// remaining time is shown. Live value = RoundStartTimeMs + left − now, plus the time since
        /// RoundStartPauseTimeMs while paused, which freezes it. Example: start 10000, left 60000,
        /// now 25000 gives 45000. If paused at 20000, the value stays at 50000 at any now.
        /// </summary>
        private int ComputeLeftTimeForPlayerToDisplay(string playerId) {
            ClassicClient client = GameSessionClient;
            bool compute = client.IsGameInProgressAndNotEnded && (TrainingManager.IsRoundRunning || client.AmIForfeit) && client.IsTurnToPlay(playerId);
            
            int allLeftTimeMs;
            int leftTimeMsInRound = client.LeftTimeMsForPlayer(playerId);
            if (compute) {
                long nowMs = Utils.StopwatchUtils.CurrentTickTimeMillis();

                allLeftTimeMs = (int)(RoundStartTimeMs + leftTimeMsInRound + (IsGameInPause ? nowMs - RoundStartPauseTimeMs : 0L) - nowMs);
            }
            else {
                allLeftTimeMs = leftTimeMsInRound;
            }
            
            // Positive values gain 1000 ms; zero or negative values become 0. The result is
            // clamped to [0, max]. Example: 45000 becomes 46000, and −300 becomes 0.
            return Math.Clamp(allLeftTimeMs + (allLeftTimeMs <= 0 ? 0 : 1000), 0, GetMaxPossibleTimeMs(client, playerId));
        }

        /// <summary>
        /// The ceiling on a player's displayed time. It is 0 with no client. With
        /// includingContestTime set during contest time, it is the contest duration. Otherwise it
        /// is PlayerTime seconds ×1000 when the chrono is on, plus 60000 if that player's extra
        /// minute was triggered. Example: PlayerTime 120 gives 120000, or 180000 with the extra
        /// minute.
        /// </summary>
        private static int GetMaxPossibleTimeMs(ClassicClient client, string playerId, bool includingContestTime = false) {
            if (client == null) {
                return 0;
            }
            
            if (includingContestTime && client.IsContestTime) {
                return client.ContestTimeMs;
            }
            
            return (client.UseChrono ? client.TimeSettings.PlayerTime * 1000 : 0) + (client.HasAdditionalMinuteBeenTriggered(playerId) ? 60 * 1000 : 0);
        }

        /// <summary>
        /// After the base handler, chat colours are refreshed on desktop and the players layout
        /// updated. Any choose-start-player modal is dismissed because the player set changed. A
        /// new spectator on mobile refreshes the spectators button and popup.
        /// </summary>
        public override void NewRoomPlayerAddedUiUpdate(OnlinePlayer player) {
            base.NewRoomPlayerAddedUiUpdate(player);

            if (!PlatformTool.IsMobile) {    
                TchatLayout.UpdateMessagesSenderColor();
            }

            UpdatePlayersLayout(false);
            
            if (ModalsManager.IsChooseStartPlayerModalDisplayed) {
                ModalsManager.ChooseStartPlayerModal.Dismiss();
            }
            ResetPlayersLayout();

            if (PlatformTool.IsMobile && CurrentClient.IsPlayerSpectating(player.Id)) {
                UpdateMobileSpecsButtonAndPopup();
            }
        }
        
        /// <summary>
        /// Game dialogs are touched only when the leaver was a playing participant and the game is
        /// not adjourned. During a game, pending confirmations are closed. If already paused, the
        /// pause-related request dialogs and progress modal are closed; otherwise the game is
        /// paused and the menu closed. A reconnection wait modal follows. After the game ended, the
        /// new-game proposal and progress modal close.
        /// </summary>
        public override void PlayerLeftRoomUiUpdate(OnlinePlayer player, bool amINewRoomMaster) {
            if (CurrentClient.IsPlayerPlaying(player.Id) && !CurrentClient.IsGameAdjourned) {
                if (CurrentClient.IsGameInProgressAndNotEnded) {
                    // Always dismiss the following modal dialogs if ones is displayed and another player left
                    ModalsManager.FindDialogById(AskNewGameConfirmationModalId)?.Dismiss();
                    ModalsManager.FindDialogById(AskAdjournGameConfirmationModalId)?.Dismiss();
                    ModalsManager.FindDialogById(AskCancelGameConfirmationModalId)?.Dismiss();
                            
                    if (IsGameInPause) {
                        // Spectators and players see the cancel and adjourn requests under
                        // different dialog ids, so the matching id is chosen.
                        string askCancelGameDialogId = CurrentClient.IsSpectating ? AskCancelGameSpecModalId : AskCancelGameModalId;
                        string askAdjournGameDialogId = CurrentClient.IsSpectating ? AskAdjournGameSpecModalId : AskAdjournGameModalId;

                        ModalsManager.FindDialogById(askCancelGameDialogId)?.Dismiss();
                        ModalsManager.FindDialogById(askAdjournGameDialogId)?.Dismiss();
                        ModalsManager.ProgressModal.Dismiss(true);
                    }
                    else {
                        PauseGame();
                        CloseMenuLayout();
                    }
                            
                    DisplayWaitForOtherPlayerReconnectionModal();
                }
                else if (CurrentClient.IsGameEnded) {
                    ModalsManager.FindDialogById(AskNewGameModalId)?.Dismiss();
                    ModalsManager.ProgressModal.Dismiss(true);
                }
            }

            if (PlatformTool.IsMobile && CurrentClient.IsPlayerSpectating(player.Id)) {
                UpdateMobileSpecsButtonAndPopup();
            }
            
            SomePlayerCantStartGameAnymore();

            if (ModalsManager.IsChooseStartPlayerModalDisplayed) {
                ModalsManager.ChooseStartPlayerModal.Dismiss();
            }

            // The base handler runs after the dialog cleanup above and before the room-master and
            // layout updates below.
            base.PlayerLeftRoomUiUpdate(player, amINewRoomMaster);

            if (!PlatformTool.IsMobile) {    
                TchatLayout.UpdateMessagesSenderColor();
            }

            // If am new room master, show and restart new game modal if already displayed
            if (amINewRoomMaster) {
                // A new room master gets the start modal reopened by dismissing it and showing it
                // again, but only if it was already open.
                if (ModalsManager.IsGameStartModalDisplayed) {
                    ModalsManager.GameStartModal.Dismiss();
                    ShowGameStartModal();
                }
                
                UpdateRoomMasterButtonsLayout();
            }
            
            TryResetSpectatePlayersLayout();

            TryShowOnlySpectatorsMessage(true);
            
            // The waiting text is recomputed because the set of players expected to be ready has
            // shrunk.
            if (ModalsManager.IsProgressModalDisplayed(WaitForOnlinePlayersModalId)) {
                ModalsManager.ProgressModal.UpdateText(GetWaitForOnlinePlayersMessage(CurrentClient.IsEveryoneReadyToStart(false)));
            }
            
            UpdatePlayersLayout(true);
        }

        /// <summary>
        /// IsInClonedRoom is assigned before Init(false) reinitialises the screen. The toast names
        /// the new room only when the player was moved to a clone room.
        /// </summary>
        public override void PlayerEnteredInGameRoom(string gameRoomName, bool startsDirectly, bool movedToCloneRoom) {
            base.PlayerEnteredInGameRoom(gameRoomName, startsDirectly, true);
            JoinBackupGameSuccessedMessageReceived();

            // Change room player count
            IsInClonedRoom = movedToCloneRoom;
            Init(false);
            
            if (movedToCloneRoom) {
                ShowToast("Vous avez été déplacé dans " + Connector.TheRoomString + " " + gameRoomName);
            }
        }

        /// <summary>
        /// The spectate list is always refreshed; the board is redrawn only when the message
        /// concerns the player being followed.
        /// </summary>
        public override void SpecCurrentWordMessageReceived(string playerId) {
            base.SpecCurrentWordMessageReceived(playerId);

            TryUpdateSpectatePlayersLayout();
            
            // Display if followed player
            if (CurrentClient.IsSpecFollowedPlayer(playerId)) {
                UpdateSpectateBoard();
            }
        }

        /// <summary>
        /// Runs when the server starts the game for everyone. The waiting modal is dismissed and
        /// the board is force-updated. Spectators then start through the open start modal, or
        /// directly through BeginGameFromStartDialog, which sends nothing for them. Players only
        /// close the start and choose-start-player modals. The start countdown is GameStartAfterSec
        /// × 1000 ms.
        /// </summary>
        public override void StartGameReceived() {
            UpdateRoomMasterButtonsLayout();
            UpdateSpectateLayoutVisibility();
            TryResetSpectatePlayersLayout();
            
            if (ModalsManager.IsProgressModalDisplayed(WaitForOnlinePlayersModalId)) {
                ModalsManager.ProgressModal.Dismiss();
            }
            
            UpdateCheckWordActionButton();

            // Force update so that letters sets correctly
            UpdateBoardLayout(true);
            ResetPlayersLayout();

            // We may or may not receive a choose start player
            if (CurrentClient.IsSpectating) {
                if (ModalsManager.IsGameStartModalDisplayed) {
                    ModalsManager.GameStartModal.StartGame();
                }
                else {
                    BeginGameFromStartDialog(CurrentClient.CurrentContainer, CurrentClient.ChronoOptions);
                }
            }
            else {
                // Make sure modals are closed on both side
                if (ModalsManager.IsGameStartModalDisplayed) {
                    ModalsManager.GameStartModal.Dismiss();
                }
                if (ModalsManager.IsChooseStartPlayerModalDisplayed) {
                    ModalsManager.ChooseStartPlayerModal.Dismiss();
                }
            }

            // Now that we are sure the game has started for everybody, start countdown
            StartOnlineGameCountDown(GameStartAfterSec * 1000);
        }
        
        /// <summary>
        /// When the decline happens inside the match, a modal offers only to leave, and its action
        /// closes the page. Outside a match the base handler takes over. The opponent name is
        /// looked up with the client id, which is null if there is no client.
        /// </summary>
        public override void InvitationDgDeclinedMessageReceived(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool toInviter) {
            if (isInMatch) {
                string opponentName = dgInfo.OpponentName(CurrentClient?.Id);
                ModalsManager.DisplayAskModal("Invitation déclinée", "//" + opponentName + "// a décliné votre invitation pour cette partie en différé.", "Quitter le match", ClosePage, false, false, false, null);
            }
            else {
                base.InvitationDgDeclinedMessageReceived(dgInfo, isInMatch, toInviter);
            }
        }
        
        /// <summary>
        /// Acceptances inside the match are ignored here; only those outside reach the base
        /// handler.
        /// </summary>
        public override void InvitationDgAcceptedMessageReceived(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool didIAccept) {
            if (isInMatch) {
                return;
            }

            base.InvitationDgAcceptedMessageReceived(dgInfo, isInMatch, didIAccept);
        }

        /// <summary>
        /// Applies a new round. GameActionVersion is bumped first. During in-game replay only the
        /// replay buttons change. Otherwise the order matters. A spectator's entry is saved before
        /// its letters are taken back, and the round advances only when the server is not waiting
        /// for readiness. The saved word is reloaded after that advance, so it is checked against
        /// the new board. Readiness is confirmed to the server after the round UI is set up.
        /// </summary>
        public override void StartNextRoundReceived(int fromTimeMs = -1, bool isServerWaitingForUsToBeReady = false, bool canPlaySound = true) {
            GameActionVersion++;
            
            if (IsInInGameReplay) {
                // Just update buttons, we may have to enable/disable next button !
                UpdateReplayButtons();
                return;
            }
            
            UpdateLastRoundResult();

            // The turn sound is skipped while the server waits for this client to be ready, even
            // when sound is allowed.
            if (canPlaySound && !isServerWaitingForUsToBeReady) {
                // Play my turn sound only if my turn and server does not wait us to be ready to do something
                TryPlayMyTurnSound();
            }

            // If I'm specing,
            if (CurrentClient.IsSpectatingOrWaitingForNewGame) {
                // SaveCurrentEntry reads TrainingManager and the user-added board letters, so it
                // must run before the take-back clears them.
                SaveCurrentEntry();
                ClickOnTakeBackAllLettersButton(null, global::Board.TrainingManager.UpdateWordType.SPEC_SEND_UPDATE);
            }

            TryUpdateSpectatePlayersLayout();
            
            UpdatePlayersLayout(false);

            TryUpdateCurrentRoadMapModal();

            // Update next round move only if not waiting
            if (!isServerWaitingForUsToBeReady) {
                GoToNextStep(fromTimeMs);
            }
            
            // Try reloading saved word (if word still places on board)
            TryReloadSavedWord();
            
            UpdateStartRoundActionButtons();
            
            // Let's start counting to contest time
            if (CurrentClient.CanPlayerContest || CurrentClient.CanPlayerContestAsSpec) {
                // The contest timer starts for players or spectators allowed to contest.
                StartContestTimer();
            }
            
            // Confirm Ready for Next round to server
            if (isServerWaitingForUsToBeReady) {
                CurrentClient.PlayerReadyForNextRound();
            }
            
            UpdateClassicPlayerAllLayoutsTimeAndHighlight();
            
            ClearAndTryUpdateTopWordsList();
            ClearAndTryUpdateHistoryList();
            
            // While replay is locked, InitReplay is not called for this round.
            if (!IsInGameReplayLocked) {
                // Init replay must be called when new letters are set, and must be hidden if we move to another round
                InitReplay(false);
            }
        }

        #region In Game Replay Saved Entry Management

        /// <summary>
        /// Skipped entirely when it is my turn while the other player has no letters left, or when
        /// my time has expired. A saved word is placed only if CanReloadSavedWord confirms it still
        /// fits. The letters TrainingManager reports as added are removed from the hand before the
        /// UI update. The cursor restore runs in every non-skipped case, told whether a word came
        /// back.
        /// </summary>
        private void TryReloadSavedWord() {
            if (!CurrentClient.MyTurnWhileOtherPlayerHasNoMoreLetter && !CurrentClient.HasMyTimeExpired) {
                bool wordReloaded = false;
                if (TemporarySavedWord != null && CanReloadSavedWord()) {
                    IEnumerable<char> addedLetters = TrainingManager.InitFromWord(Board, HandLetters.LettersNumber, -1, TemporarySavedWord, HandLetters, StoredGameSettings, StoredOdsNum, global::Board.TrainingManager.UpdateWordType.SPEC_SEND_UPDATE, false);
                    HandLetters.RemoveLetters(addedLetters);
                    UiUpdateAfterLetterAdd(TrainingManager.UpdatedSquares, false);

                    wordReloaded = true;
                }
                
                RestoreSavedEntryCursor(wordReloaded);
            }
        }

        /// <summary>
        /// Snapshots the in-progress entry into the TemporarySaved fields as new instances built
        /// from TrainingManager's word, start square and current square. The visual square set
        /// gathers the updated squares, the start and current squares, and every board square
        /// holding a user-added letter. Because it is a HashSet, a square found by several of these
        /// routes is stored once.
        /// </summary>
        private void SaveCurrentEntry() {
            TemporarySavedWord = TrainingManager.CurrentWord != null ? new NewWord(TrainingManager.CurrentWord) : null;
            TemporarySavedStartSquare = TrainingManager.StartSquare != null ? new SquareMove(TrainingManager.StartSquare) : null;
            TemporarySavedCurrentSquare = TrainingManager.CurrentSquare != null ? new SquareMove(TrainingManager.CurrentSquare) : null;
            TemporarySavedEntryVisualSquares = new HashSet<Square>(TrainingManager.UpdatedSquares.Select(square => new Square(square)));

            if (TemporarySavedStartSquare != null) {
                TemporarySavedEntryVisualSquares.Add(new Square(TemporarySavedStartSquare));
            }

            if (TemporarySavedCurrentSquare != null) {
                TemporarySavedEntryVisualSquares.Add(new Square(TemporarySavedCurrentSquare));
            }

            // Scans the full 15×15 board, so squares showing user letters are saved even if
            // TrainingManager did not report them as updated.
            for (int i = 0; i < 15; ++i) {
                for (int j = 0; j < 15; ++j) {
                    Square square = new Square(i, j);
                    if (Board.GetBoardLetter(square).IsUserAdded) {
                        TemporarySavedEntryVisualSquares.Add(square);
                    }
                }
            }
        }

        /// <summary>
        /// Nulls all four saved fields. After this, CanReloadSavedEntry returns false and
        /// GetRoundEndSquaresToUpdate returns its input unchanged.
        /// </summary>
        private void ClearSavedEntry() {
            TemporarySavedWord = null;
            TemporarySavedStartSquare = null;
            TemporarySavedCurrentSquare = null;
            TemporarySavedEntryVisualSquares = null;
        }
        
        /// <summary>
        /// Without a reloadable saved entry, the input is returned as is, including any invalid
        /// squares. Otherwise invalid squares are dropped, and so are saved-entry squares that are
        /// still free, so the entry's visuals are not redrawn over. Squares a new letter now
        /// occupies are kept. Example: saved square (7,7) still free is skipped; once occupied, it
        /// is updated.
        /// </summary>
        private IEnumerable<Square> GetRoundEndSquaresToUpdate(IEnumerable<Square> squaresToUpdate) {
            if (!CanReloadSavedEntry() || TemporarySavedEntryVisualSquares is null) {
                return squaresToUpdate;
            }

            return squaresToUpdate.Where(square => square.IsValid && (!TemporarySavedEntryVisualSquares.Contains(square) || !Board.IsFree(square)));
        }

        /// <summary>
        /// A saved start square is required, along with a client, and neither turn condition
        /// TryReloadSavedWord skips on may hold. With no saved word, the start square only has to
        /// be free. With a word, the full fit check decides.
        /// </summary>
        private bool CanReloadSavedEntry() {
            if (TemporarySavedStartSquare == null || CurrentClient == null || CurrentClient.MyTurnWhileOtherPlayerHasNoMoreLetter || CurrentClient.HasMyTimeExpired) {
                return false;
            }

            if (TemporarySavedWord == null) {
                return Board.IsFree(TemporarySavedStartSquare);
            }

            return CanReloadSavedWord();
        }

        /// <summary>
        /// Walks from the word's starting square with GoNext, one letter per square. Occupied
        /// squares must hold the same letter as the word at that index; free squares are accepted.
        /// It returns true only if the whole word was traversed before leaving the board. Example:
        /// "CHAT" fails if a square holds E where H is expected, or if the board ends after two
        /// squares (2 ≠ 4). TemporarySavedWord must be non-null; an empty word returns false (1 ≠
        /// 0).
        /// </summary>
        private bool CanReloadSavedWord() {
            SquareMove savedSquare = new SquareMove(TemporarySavedWord.StartingSquare);
            int index = 0;
            do {
                if (!Board.IsFree(savedSquare) && index < TemporarySavedWord.Word.Length && Board.GetBoardLetter(savedSquare).Letter != TemporarySavedWord.Word[index]) {
                    return false;
                }
                
                savedSquare.GoNext();
                ++index;
            } while (savedSquare.IsValid && index < TemporarySavedWord.Word.Length);

            return index == TemporarySavedWord.Word.Length;
        }

        #endregion
    }
}
