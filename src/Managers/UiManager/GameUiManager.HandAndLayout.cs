/*
 * Drives the in-game screen's reactions to adjourn and cancel proposals, the pre-game countdown,
 * pause and resume, hand letter changes, the touch preview of hand letters on the board, layout
 * refreshes and several server messages. Pausing records RoundStartPauseTimeMs, and resuming
 * shifts RoundStartTimeMs and OnlineGameStartTime by the paused duration; the countdown reads the
 * same pause start to freeze while paused. The hand-preview methods share HandTouchPreviewSquares
 * and the registered selection handlers, so every preview is rebuilt from scratch and undone tile
 * by tile. Most entry points first check CanInteractWithGameSession and return early when there is
 * no session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using ClientServer;
using Game.Tile;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Tools;
using Modal;
using Board;
using Managers.Menus;

namespace Managers.UiManager {
	public partial class GameUiManager : CommonUiManager {
		/// <summary>
		/// Spectators get a single return-to-menu button, while players get decline and accept
		/// buttons wired to the client. A null playerId produces a generic player label. Each
		/// action is passed to GuardGameAction with the condition !IsReturningToMenu.
		/// </summary>
		private void ShowAdjournGameDialog(string playerId = null) {
			if (!CanInteractWithGameSession) {
				return;
			}

			ClientServer.ClassicClient client = GameSessionClient;

			string opponentName = playerId != null
									  ? client.GetOnlinePlayerFromId(playerId).CompleteName
									  : "Un(e) joueur(se)";
			// The " vous" part is added only for players, because a spectator is not the one the
			// proposal is addressed to.
			string message = opponentName +
							 (client.IsSpectating ? "" : " vous") +
							 " propose d'ajourner la partie.\n" +
							 "La partie sera ainsi mise en pause, et pourra être reprise sous 72h.";
			// Separate modal ids let DeclineAdjournGameMessageReceived and
			// AdjournGameMessageReceived dismiss the spectator variant by id.
			string modalId = client.IsSpectating ? AskAdjournGameSpecModalId : AskAdjournGameModalId;

			if (client.IsSpectating) {
				ModalsManager.DisplayAskModal("Ajournement de la partie",
											  message,
											  "Retourner au menu",
											  GuardGameAction(ClosePage, () => !IsReturningToMenu),
											  false,
											  false,
											  false,
											  modalId);
			} else {
				ModalsManager.DisplayAskModal("Ajournement de la partie",
											  message,
											  "Décliner",
											  "Accepter",
											  GuardGameAction(client.DeclineAdjournGame, () => !IsReturningToMenu),
											  GuardGameAction(client.AcceptAdjournGame, () => !IsReturningToMenu),
											  true,
											  false,
											  false,
											  modalId);
			}
		}

		/// <summary>
		/// Tears the session down in order: end the session, stop the contest timer, run the base
		/// teardown, hide every board layer, cancel the countdown, leave the room, stop the
		/// top-word search and reset the timer.
		/// </summary>
		protected override void DoBeforeFinish(bool closeApp = false) {
			EndGameSession();
			StopContestTimer();

			base.DoBeforeFinish(closeApp);

			BoardLayers.wordScoreLayer.Hide();
			BoardLayers.countdownLayer.Hide();
			BoardLayers.highlightWordLayer.Hide();
			BoardLayers.pauseLayer.Hide();
			BoardLayers.flashLayer.Hide();
			BoardLayers.arrowLayer.Hide();

			// Passing -1 through the countdown hides its layer without calling StartOnlineGame,
			// because only a value of 0 starts the game.
			CancelOnlineGameCountdown();

			// The room is left only when the session client is still the current client.
			if (GameSessionClient == CurrentClient) {
				GameSessionClient?.LeaveGameRoom();
			}

			CancelSearchTopWords();
			ResetTimer();

			// The client is captured before the closeApp return, so closing the app skips the
			// delayed local disconnect.
			ClientServer.ClassicClient _localClient = GameSessionClient;
			if (closeApp) {
				return;
			}

			if (_localClient != null && _localClient.IsLocal) {
				// The disconnect waits 500 ms and is skipped if Connector.LocalClient no longer
				// refers to this client, so a local client created within that delay is not
				// disconnected.
				ThreadTool.DelayOnMainThread(500, () => {
					if (Connector.LocalClient != _localClient) {
						return;
					}

					Connector.DisconnectFromLocalServer();
				});
			}
		}

		/// <summary>
		/// Dictionary details are allowed offline, when no unfinished game is in progress, or while
		/// spectating or waiting for a new game.
		/// </summary>
		public override bool CanConsultAdditionalDictionaryInfo => !Connector.IsInOnlineMode || !Client.IsGameInProgressAndNotEnded ||
																   Client.IsSpectatingOrWaitingForNewGame;

		private static ClientServer.IOnlinePlayer GetOnlinePlayerFromId(string playerId) =>
			CurrentClient.GetOnlinePlayerFromId(playerId);

		/// <summary>
		/// Clears the adjourned flag and dismisses the three adjourn-related dialogs and the
		/// progress modal. It then resumes without notifying the server and refreshes the spectator
		/// layouts.
		/// </summary>
		private void AllPlayersAreConnectedAgain() {
			CurrentClient.IsGameAdjourned = false;

			ModalsManager.FindDialogById(AdjournOrEndGameModalId)?.Dismiss();
			ModalsManager.FindDialogById(AdjournOrEndGameSpecModalId)?.Dismiss();
			ModalsManager.FindDialogById(AdjournedGameWillContinueInfoModalId)?.Dismiss();
			ModalsManager.ProgressModal.Dismiss();

			ResumeGame(false);

			TryUpdateSpectatePlayersLayout();
		}

		/// <summary>
		/// Acts only on desktop while spectating or waiting. It refreshes each spectatable player's
		/// layout with the current replay state, then the remaining-letters display.
		/// </summary>
		private void TryUpdateSpectatePlayersLayout() {
			if (!CanInteractWithGameSession) {
				return;
			}

			ClientServer.ClassicClient client = GameSessionClient;
			if (PlatformTool.IsDesktop &&
				client.IsSpectatingOrWaitingForNewGame) {
				foreach (OnlinePlayer player in client.SpectatablePlayers) {
					specPlayersManager.UpdatePlayerLayout(client, player, IsInReplay, ReplayRoundNumber);
				}

				UpdateHandReliquate();
			}
		}

		/// <summary>
		/// Shown after a cancel proposal is sent. The quit button label and its action are both
		/// null unless canGoBackToMenu is set.
		/// </summary>
		public void ShowAskCancelGameProgressModal(bool canGoBackToMenu) {
			ModalsManager.ProgressModal.InitAndDisplay("Demande d'annulation",
													   "La proposition d'annulation a été envoyée, en attente de la réponse de l'adversaire...",
													   canGoBackToMenu
														   ? "Quitter la partie"
														   : null,
													   canGoBackToMenu
														   ? ClosePage
														   : null,
													   null,
													   false,
													   true);
		}

		/// <summary>
		/// Mirrors the adjourn dialog but takes the proposer's name directly; a null name falls
		/// back to the generic player label. Spectators are told to wait, and players are told that
		/// no winner will be declared.
		/// </summary>
		private void ShowAskCancelGameDialog(string opponentName = null) {
			if (!CanInteractWithGameSession) {
				return;
			}

			ClientServer.ClassicClient client = GameSessionClient;

			string msg = (opponentName ?? "Un(e) joueur(se)") +
						 (client.IsSpectating ? "" : " vous") +
						 " propose d'annuler la partie.\n" +
						 (client.IsSpectating
							  ? "En attente de la réponse de votre adversaire..."
							  : "Aucun vainqueur ne sera déclaré.");

			if (client.IsSpectating) {
				ModalsManager.DisplayAskModal("Annulation de la partie",
											  msg,
											  "Retourner au menu",
											  GuardGameAction(ClosePage, () => !IsReturningToMenu),
											  false,
											  false,
											  false,
											  AskCancelGameSpecModalId);
			} else {
				ModalsManager.DisplayAskModal("Annulation de la partie",
											  msg,
											  "Décliner",
											  "Accepter",
											  GuardGameAction(client.DeclineCancelGame, () => !IsReturningToMenu),
											  GuardGameAction(client.AcceptCancelGame, () => !IsReturningToMenu),
											  true,
											  false,
											  false,
											  AskCancelGameModalId);
			}
		}

		/// <summary>
		/// Stores an absolute target time, now plus the remaining milliseconds, instead of a
		/// decreasing counter. UpdateOnlineGameStartCountdown() derives the displayed seconds from
		/// this target on each call.
		/// </summary>
		private void StartOnlineGameCountDown(int countdownCurrentTimeMs) {
			EnablePlaySkipButtons(false, false);
			if (PlatformTool.IsMobile) {
				UpdateStartGameMobileButtons();
			}

			OnlineGameStartTime = StopwatchUtils.CurrentTickTimeMillis() + countdownCurrentTimeMs;
			IsCountdownRunning = true;
		}

		private void CancelOnlineGameCountdown() {
			IsCountdownRunning = false;
			UpdateOnlineGameStartCountdown(-1);
		}

		private void UpdateOnlineGameStartCountdown() {
			if (!IsCountdownRunning) {
				return;
			}

			long currentTimeMillis = StopwatchUtils.CurrentTickTimeMillis();
			// The time the game spent paused (now minus RoundStartPauseTimeMs) is added to the
			// target so the count freezes while paused. For example, 2500 ms left gives
			// floor(2.5)+1 = 3, and 999 ms left gives 0+1 = 1. At -1 ms the result is
			// floor(-0.001)+1 = 0, which triggers the start. The clamp keeps the value between 0
			// and GameStartAfterSec.
			int countdownSec = Math.Clamp((int)Math.Floor((
															  OnlineGameStartTime +
															  (IsGameInPause
																   ? currentTimeMillis - RoundStartPauseTimeMs
																   : 0) -
															  currentTimeMillis) /
														  1000.0) +
										  1, 0, GameStartAfterSec);
			// Stopping here makes later calls return early, so StartOnlineGame runs once for this
			// countdown.
			if (countdownSec <= 0) {
				IsCountdownRunning = false;
			}

			UpdateOnlineGameStartCountdown(countdownSec);
		}

		/// <summary>
		/// A positive value shows the count oriented to the current board side. Zero hides the
		/// layer and starts the game, and a negative value only hides the layer.
		/// </summary>
		private void UpdateOnlineGameStartCountdown(int countdownSec) {
			if (countdownSec > 0) {
				BoardLayers.countdownLayer.UpdateCountdown(countdownSec, BoardLayoutContainer.boardLayout.CurrentBoardSide);
			} else {
				BoardLayers.countdownLayer.Hide();
				if (countdownSec == 0) {
					StartOnlineGame();
				}
			}
		}

		private void StartOnlineGame() {
			GoToNextStep();
			UpdatePlayersLayout();
			TryPlayMyTurnSound();
		}

		/// <summary>
		/// The sound plays only when it is the local player's turn and their time has not expired.
		/// A different sound is used when the other player has no letters left.
		/// </summary>
		private void TryPlayMyTurnSound() {
			if (CurrentClient.IsMyTurnToPlay && !CurrentClient.HasMyTimeExpired) {
				if (CurrentClient.MyTurnWhileOtherPlayerHasNoMoreLetter) {
					audioManager.TryPlayNoMoreLettersSound();
				} else {
					audioManager.TryPlayMyTurnSound();
				}
			}
		}

		public static int GameStartAfterSec => CommonUiManager.Connector.GameStartAfterSec;

		private long OnlineGameStartTime { get; set; }

		private bool IsCountdownRunning { get; set; }

		/// <summary>
		/// GameActionVersion is bumped on every pause and resume. The pause start recorded here is
		/// what ResumeGame and the countdown subtract. The server is notified only when
		/// sendToServer is set and the connector is local.
		/// </summary>
		private void PauseGame(bool sendToServer = false) {
			GameActionVersion++;
			IsGameInPause = true;
			RoundStartPauseTimeMs = StopwatchUtils.CurrentTickTimeMillis();

			if (sendToServer && Connector.IsLocal) {
				CurrentClient.SendPauseGame();
			}

			BoardLayers.pauseLayer.Show();
			EnableMainActionButton(false);
			EnableSortLettersButton(false);
			EnableShuffleLettersButton(false);
			EnableTakeBackLastLetterButton(false);
			UpdateHandUi();
			UpdateActionsButtons(false, null);
		}

		/// <summary>
		/// Both RoundStartTimeMs and OnlineGameStartTime move forward by the paused duration, so
		/// neither the round timer nor the countdown counts paused time. For example, a pause at
		/// 10000 ms and a resume at 14000 ms shift both values by 4000.
		/// </summary>
		private void ResumeGame(bool sendToServer = false) {
			GameActionVersion++;
			IsGameInPause = false;

			if (sendToServer && Connector.IsLocal) {
				CurrentClient.SendResumeGame();
			}

			BoardLayers.pauseLayer.Hide();
			EnableMainActionButton(true);
			UpdateHandLettersControlButtons();
			CloseMenuLayout();
			UpdateHandUi();

			long currentTimeMillis = StopwatchUtils.CurrentTickTimeMillis();
			RoundStartTimeMs += currentTimeMillis - RoundStartPauseTimeMs;
			OnlineGameStartTime += currentTimeMillis - RoundStartPauseTimeMs;

			UpdateStartRoundActionButtons();
		}

		/// <summary>
		/// Requires a stored result for roundNum, which is asserted. It refills the hand without a
		/// UI update and snapshots a new BaseHandLetters from it. The word goes on the board only
		/// if it was validated and not rightly contested.
		/// </summary>
		private void HandleClassicEndedRoundQuietly(int roundNum) {
			AssertTool.AssertIsTrue(CurrentClient.RoundsResults.ContainsKey(roundNum));
			ClassicRoundResult roundResult = CurrentClient.RoundsResults[roundNum];

			FillHandQuietly(roundResult);
			BaseHandLetters = new HandLetters(HandLetters);

			if (roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested) {
				Board.AddClassicWord(roundResult.BuildNewWord, roundResult.HandLetters, StoredOdsNum, null, VocLevel.ADULT);
			}
		}

		/// <summary>
		/// When the result carries no hand letters, the current hand is kept as is.
		/// </summary>
		private void FillHandQuietly(ClassicRoundResult roundResult) {
			if (roundResult.HandLetters != null) {
				HandLettersChanged(new HandLetters(roundResult.HandLetters), true);
			}
		}

		/// <summary>
		/// Equal hands are ignored. Sorting mutates the passed object before it is copied, so
		/// callers hand in a fresh instance, as FillHandQuietly does, to leave the round result
		/// untouched.
		/// </summary>
		private void HandLettersChanged(HandLetters newHandLetters, bool quietly = false) {
			if (HandLetters.Equals(newHandLetters)) {
				return;
			}

			if (IsAlphabeticallySortingEnabled) {
				newHandLetters.SortAlphabetically();
			}

			SetHandLettersAndUpdateUi(new HandLetters(newHandLetters), !quietly);
		}

		/// <summary>
		/// With updateUi false the displayed hand stays stale until a later UpdateHandUi call.
		/// </summary>
		public void SetHandLettersAndUpdateUi(HandLetters handLetters, bool updateUi) {
			HandLetters = handLetters;
			if (updateUi) {
				UpdateHandUi();
			}
		}

		/// <summary>
		/// The preference is read on every access, so toggling it affects the next hand change.
		/// </summary>
		private static bool IsAlphabeticallySortingEnabled =>
			PlayerPrefsTool.GetBool(@"enable_letters_alphabetic_sorting_key");

		private void DisableDesktopSortAndShuffleButtons() {
			if (PlatformTool.IsDesktop) {
				EnableSortLettersButton(false);
				EnableShuffleLettersButton(false);
			}
		}

		protected void ResetBoard() {
			Board = new Board.Board();
		}

		/// <summary>
		/// The hand is sized by StoredPulledLettersNumber.
		/// </summary>
		private static HandLetters CreateDefaultHandLetters() {
			return new HandLetters(StoredPulledLettersNumber);
		}

		private void CreateHandLettersLayout(int lettersNumber) {
			HandLettersLayout.Init(dragLayout, lettersNumber);
		}

		public void UpdateHandLettersLayout() {
			HandLettersLayout.UpdateAllTilesLayout();
		}

		public HandTile GetHandTile(int tileIndex) {
			return HandLettersLayout.GetHandTile(tileIndex);
		}

		/// <summary>
		/// Only one board handler is active at a time. Registering a different one cancels the
		/// previous handler's gesture, while re-registering the same handler keeps its gesture.
		/// </summary>
		public void RegisterBoardTileSelectionHandler(BoardTileSelectionHandler handler) {
			if (ActiveBoardTileSelectionHandler != null && ActiveBoardTileSelectionHandler != handler) {
				ActiveBoardTileSelectionHandler.CancelCurrentGesture();
			}

			ActiveBoardTileSelectionHandler = handler;
		}

		/// <summary>
		/// The active handler is cleared only if it is the one being unregistered, so a stale
		/// unregister cannot drop a newer handler.
		/// </summary>
		public void UnregisterBoardTileSelectionHandler(BoardTileSelectionHandler handler) {
			if (ActiveBoardTileSelectionHandler == handler) {
				ActiveBoardTileSelectionHandler = null;
			}
		}

		/// <summary>
		/// Duplicates are rejected, and registration order decides the order in which
		/// UpdateHandTouchPreview lays out each handler's letters.
		/// </summary>
		public void RegisterHandTileSelectionHandler(HandTileSelectionHandler handler) {
			if (!ActiveHandTileSelectionHandlers.Contains(handler)) {
				ActiveHandTileSelectionHandlers.Add(handler);
			}
		}

		public void UnregisterHandTileSelectionHandler(HandTileSelectionHandler handler) {
			ActiveHandTileSelectionHandlers.Remove(handler);
		}

		/// <summary>
		/// Returns how many board squares were previewed for previewHandler alone.
		/// </summary>
		public int ShowHandTouchPreview(
			HandTileSelectionHandler previewHandler,
			IReadOnlyList<int> handTileIndices) {
			return UpdateHandTouchPreview(previewHandler, handTileIndices);
		}

		/// <summary>
		/// With a null handler, every active handler supplies its own SelectedHandTileIndices, so
		/// the preview is redrawn from the current selections.
		/// </summary>
		public void RefreshHandTouchPreview() {
			UpdateHandTouchPreview(null, null);
		}

		/// <summary>
		/// Starting at the word-entry square, each handler's indices are placed in order on the
		/// next empty squares, and occupied squares are skipped. A handler's list stops at an
		/// invalid square, an out-of-range index, an empty hand slot or a missing tile, and the
		/// next handler continues from where it stopped. For example, if the start square is free,
		/// the square after it is occupied, and the first handler selects [2, 0], then letter 2
		/// lands on the start square, one square is skipped, letter 0 lands on the next, and the
		/// second handler begins after that. The method returns 0 when no word is being entered.
		/// </summary>
		private int UpdateHandTouchPreview(
			HandTileSelectionHandler previewHandler,
			IReadOnlyList<int> handTileIndices) {
			if (!CanInteractWithGameSession) {
				return 0;
			}

			// Rebuild the complete preview from all active handlers so the last one still sees the others.
			HideHandTouchPreview();

			if (!TrainingManager.IsEnteringWord ||
				TrainingManager.CurrentSquare == null ||
				!TrainingManager.CurrentSquare.IsValid) {
				return 0;
			}

			var nextSquare = new SquareMove(TrainingManager.CurrentSquare);
			int displayedPreviewPositionsNumber = 0;
			foreach (HandTileSelectionHandler activeHandler in ActiveHandTileSelectionHandlers) {
				IReadOnlyList<int> selectedHandTileIndices =
					activeHandler == previewHandler ? handTileIndices : activeHandler.SelectedHandTileIndices;
				if (selectedHandTileIndices == null) {
					continue;
				}

				foreach (int handTileIndex in selectedHandTileIndices) {
					while (nextSquare.IsValid && !Board.GetBoardLetter(nextSquare).IsEmpty) {
						nextSquare.GoNext();
					}

					if (!nextSquare.IsValid || handTileIndex < 0) {
						break;
					}

					if (handTileIndex >= HandLetters.MaxLettersNumber) {
						break;
					}

					char? handLetter = HandLetters.GetLetterAt(handTileIndex);
					if (handLetter == null) {
						break;
					}

					BoardTile tileToPreview = BoardLayoutContainer.boardLayout.GetTileAt(nextSquare.LineIndex,
																						 nextSquare.ColIndex);
					if (tileToPreview == null) {
						break;
					}

					// A blank hand tile, stored as a space, is previewed as '?'.
					tileToPreview.SetTouchPreview(handLetter == ' '
													  ? '?'
													  : handLetter.Value);
					// Recorded so HideHandTouchPreview can restore exactly these tiles.
					HandTouchPreviewSquares.Add(new Square(nextSquare));
					if (activeHandler == previewHandler) {
						displayedPreviewPositionsNumber++;
					}

					nextSquare.GoNext();
				}
			}

			return displayedPreviewPositionsNumber;
		}

		/// <summary>
		/// Without a session the recorded squares are just forgotten. Otherwise each previewed tile
		/// is redrawn from the board state with the current entry square and any forced color, then
		/// the list is emptied.
		/// </summary>
		public void HideHandTouchPreview() {
			if (!CanInteractWithGameSession) {
				HandTouchPreviewSquares.Clear();
				return;
			}

			if (HandTouchPreviewSquares.Count == 0) {
				return;
			}

			foreach (Square previewedSquare in HandTouchPreviewSquares) {
				BoardLayoutContainer.boardLayout.UpdateTile(Board,
															previewedSquare.LineIndex,
															previewedSquare.ColIndex,
															GetDisplayedUserWordCurrentSquare(),
															GetForcedSquareTileColor(previewedSquare.LineIndex,
																					 previewedSquare.ColIndex));
			}

			HandTouchPreviewSquares.Clear();
		}

		private void UpdateSpecHandLettersLayout() {
			specPlayersManager.UpdateAllTilesLayout();
		}

		/// <summary>
		/// Builds "base - match text - game mode", adding " - chrono text" only when the client
		/// uses a chrono. The chrono part is the explanation when the chrono is enabled, and the
		/// no-chrono label otherwise.
		/// </summary>
		protected override string WindowTitle {
			get {
				if (!CanInteractWithGameSession) {
					return base.WindowTitle;
				}

				ClientServer.ClassicClient client = GameSessionClient;
				string gameModeText = GetWindowTitleGameModeText(client.GameSettings, client.IsJokerGame);

				var timeSettings =
					client.UseChrono
						? new ClassicTimeSettings(client.TimeSettings.PlayerTime, client.TimeSettings.IsChronoEnabled)
						: null;
				string chronoText = timeSettings == null
										? null
										: timeSettings.IsChronoEnabled ? timeSettings.DisplayExplanation : "Sans chrono";
				return base.WindowTitle + " - " +
					   client.WindowTitleMatchText + " - " +
					   gameModeText + (String.IsNullOrEmpty(chronoText) ? "" : " - " + chronoText);
			}
		}

		private static string GetWindowTitleGameModeText(GameSettings gameSettings, bool isJokerGame) {
			return
				"Partie " + GameSettings.GetGameModeCompleteDisplayText(gameSettings, isJokerGame);
		}

		/// <summary>
		/// Both this method and UpdateLayout return before the game-specific work when there is no
		/// session or no TrainingManager.
		/// </summary>
		public override void OnSizeUpdated() {
			base.OnSizeUpdated();

			if (!CanInteractWithGameSession || TrainingManager == null) {
				return;
			}

			UpdateTabletLeftLayoutWidth();
			separatorManager.OnSizeChanged();
		}

		/// <summary>
		/// The hand, spectator hands and board are laid out first, then the score bubble, highlight
		/// and menus run after the board update.
		/// </summary>
		public override void UpdateLayout() {
			base.UpdateLayout();

			if (!CanInteractWithGameSession || TrainingManager == null) {
				return;
			}

			UpdateHandLettersLayout();
			UpdateSpecHandLettersLayout();
			UpdateBoardLayout(true, true);

			UpdateWordBoardScore();
			TryUpdateSpecWordBoardScore();

			BoardLayers.highlightWordLayer.TryUpdateHighlightPositionAndSize();

			menusManager.OnSizeChanged();
		}

		/// <summary>
		/// The board is fully opaque only while the displayed game is in progress, and 0.7
		/// otherwise.
		/// </summary>
		private void UpdateBoardLayout(bool updateTiles, bool updateCellSize = false) {
			BoardLayoutContainer.SetOpacity(BoardOpacity);
			UpdateBoardBackgroundColor();
			BoardLayoutContainer.boardLayout.UpdateUi(updateTiles, updateCellSize);
			BoardLayoutContainer.boardLayout.UpdateBoardShadow();
		}

		/// <summary>
		/// Has an effect only on desktop, where it reverses the main left layout's arrangement.
		/// </summary>
		public void SetLettersAboveBoard(bool enable) {
			if (PlatformTool.IsDesktop) {
				mainLeftLayout.reverseArrangement = enable;
			}
		}

		public void UpdateBoardBackgroundColor() {
			BoardLayoutContainer.boardLayout.SetBackgroundColor(PlatformTool.IsDesktop
																? Colors.DesktopBoardBackgroundColor
																: Color.clear);
		}

		private float BoardOpacity => IsDisplayedGameInProgress
										  ? 1.0f
										  : 0.7f;

		#region Network service handling

		/// <summary>
		/// A cancellation of the delayed game matching this match id closes the page. Any other id
		/// goes to the base handling.
		/// </summary>
		public override void DgCanceledMessageReceived(int matchId) {
			if (!CanInteractWithGameSession) {
				return;
			}

			ClientServer.ClassicClient client = GameSessionClient;
			if (client.IsDelayedGame && matchId == client.MatchId) {
				ClosePage();
				return;
			}

			base.DgCanceledMessageReceived(matchId);
		}

		/// <summary>
		/// Only non-delayed games are expected to be paused at this point, which is asserted before
		/// resuming without notifying the server. The toast is shown only when the refusal came
		/// from another player.
		/// </summary>
		public override void DeclineCancelGameMessageReceived(string playerId) {
			ModalsManager.ProgressModal.Dismiss(true);
			ModalsManager.FindDialogById(AskCancelGameSpecModalId)?.Dismiss();
			if (!CurrentClient.IsDelayedGame) {
				AssertTool.AssertIsTrue(IsGameInPause);
				ResumeGame(false);
			}

			if (!CurrentClient.PlayerId.Equals(playerId)) {
				ShowToast(GetOnlinePlayerFromId(playerId).TruncatedName + " a refusé l'annulation de la partie");
			}
		}

		/// <summary>
		/// An in-match refusal is handled like a live one, and the base handling runs in both
		/// cases.
		/// </summary>
		public override void DeclineCancelDgMessageReceived(bool isInMatch, string playerId) {
			if (isInMatch) {
				DeclineCancelGameMessageReceived(playerId);
			}

			base.DeclineCancelDgMessageReceived(isInMatch, playerId);
		}

		/// <summary>
		/// Overlay messages are allowed for delayed games, when no game is in progress, or while
		/// spectating or waiting.
		/// </summary>
		protected override bool CanDisplayOverlayMessage => CanInteractWithGameSession &&
															(GameSessionClient.IsDelayedGame ||
															 !GameSessionClient.IsGameInProgress ||
															 GameSessionClient.IsSpectatingOrWaitingForNewGame);

		/// <summary>
		/// In a match, the opponent's name is resolved relative to the current client id, which may
		/// be passed as null.
		/// </summary>
		public override void AskCancelDgMessageReceived(ClassicDgSimpleInfo dgInfo, bool isInMatch) {
			if (isInMatch) {
				AskCancelGameMessageReceived(dgInfo.OpponentName(CurrentClient?.Id));
			} else {
				base.AskCancelDgMessageReceived(dgInfo, isInMatch);
			}
		}

		/// <summary>
		/// The game must not already be paused or delayed, which is asserted. It pauses locally
		/// without a server send, closes the player's own pending adjourn confirmation, and shows
		/// the proposal.
		/// </summary>
		public override void AskAdjournGameMessageReceived(string playerId) {
			if (!CanInteractWithGameSession) {
				return;
			}

			AssertTool.AssertIsTrue(!IsGameInPause);
			AssertTool.AssertIsTrue(!GameSessionClient.IsDelayedGame);

			PauseGame();
			ModalsManager.FindDialogById(AskAdjournGameConfirmationModalId)?.Dismiss();
			ShowAdjournGameDialog(playerId);
		}

		/// <summary>
		/// Assumes the pause set by AskAdjournGameMessageReceived is still active, and resumes
		/// without notifying the server.
		/// </summary>
		public override void DeclineAdjournGameMessageReceived(string playerId) {
			ModalsManager.ProgressModal.Dismiss(true);
			ModalsManager.FindDialogById(AskAdjournGameSpecModalId)?.Dismiss();
			AssertTool.AssertIsTrue(IsGameInPause);
			ResumeGame(false);

			if (!CurrentClient.PlayerId.Equals(playerId)) {
				ShowToast(GetOnlinePlayerFromId(playerId).TruncatedName + " a refusé l'ajournement de la partie");
			}
		}

		/// <summary>
		/// The deadline is now plus ADJOURN_TIME_HOURS, formatted as day/month and time. Spectators
		/// and players get different wording, and the pending dialogs are dismissed before the
		/// final modal, which only offers a return to the menu.
		/// </summary>
		public override void AdjournGameMessageReceived() {
			string msg;
			string date;
			date = (DateTime.Now + TimeSpan.FromHours(Classic.utils.ClassicConstants.ADJOURN_TIME_HOURS)).ToString("dd/MM à HH'h'mm");
			if (CurrentClient.IsSpectatingOrWaitingForNewGame) {
				msg =
					$@"La partie a été ajournée, elle pourra donc être reprise sous 72h, soit jusqu'au {date}.";
			} else {
				msg =
					$@"La partie est ajournée, vous pourrez donc la reprendre sous 72h, soit jusqu'au {date}.";
			}

			ModalsManager.ProgressModal.Dismiss(true);
			ModalsManager.FindDialogById(AdjournOrEndGameSpecModalId)?.Dismiss();
			ModalsManager.FindDialogById(AskAdjournGameSpecModalId)?.Dismiss();
			ModalsManager.DisplayAskModal("Partie ajournée",
										  msg,
										  "Retourner au menu",
										  ClosePage,
										  false,
										  false,
										  false,
										  null);
		}

		/// <summary>
		/// Uses bot level 0 and the current client's delayed flag.
		/// </summary>
		private void ShowGameStartModal() {
			ShowGameStartModal(CurrentClient, 0, CurrentClient.IsDelayedGame);
		}

		/// <summary>
		/// The extra dialogs are shown after the base modal so they appear over it.
		/// </summary>
		protected override void ShowGameStartModal(ClassicClient client,
												   int botLevel = 0,
												   bool isDelayedGame = false,
												   bool isMatchmakingGame = false,
												   params IOnlinePlayer[] playersToInvite) {
			base.ShowGameStartModal(client, botLevel, isDelayedGame, isMatchmakingGame, playersToInvite);
			TryDisplayStartGameDialogOverDialogs();
		}

		private void TryDisplayStartGameDialogOverDialogs() {
			TryShowOnlySpectatorsMessage(false);
			TryDisplayAskChooseTeamDialog();
		}

		/// <summary>
		/// Skipped for delayed games and whenever actual players are present. The message is shown
		/// either as a toast or as a modal with a trailing period.
		/// </summary>
		private void TryShowOnlySpectatorsMessage(bool toast) {
			if (CurrentClient.IsDelayedGame || !CurrentClient.AreOnlySpectators) {
				return;
			}

			string message = "Il n'y a que des personnes en observation dans " + Connector.TheRoomString;
			if (toast) {
				ShowToast(message);
			} else {
				ModalsManager.DisplayAskModal(message + ".", true);
			}
		}

		/// <summary>
		/// Team choice is asked only in team games, when the player has no team yet and is not
		/// spectating.
		/// </summary>
		private static void TryDisplayAskChooseTeamDialog() {
			if (CurrentClient.PlayInTeam && !CurrentClient.IsInTeam && !CurrentClient.IsSpectating) {
				AskChooseTeam();
			}
		}

		/// <summary>
		/// With no client or a local client, training can continue and the page stays open.
		/// Otherwise the consequence text is picked in order (delayed game, then bot game, then
		/// adjourned game, then the generic case) and ClosePage is passed as the modal action.
		/// </summary>
		protected override void DisplayRennetoServerMaintenanceDialog(string title, string text) {
			ClientServer.ClassicClient client = GameSessionClient;
			if (client == null || client.IsLocal) {
				ModalsManager.DisplayAskModal(title,
											  text + "\n\nVous pouvez continuer votre entraînement.",
											  null,
											  true);
				return;
			}

			string consequenceText;
			if (client.IsDelayedGame) {
				consequenceText = "La partie en différé va être fermée. Vous pourrez la rouvrir après la maintenance.";
			} else if (client.IsAgainstBot) {
				consequenceText = "La partie contre le robot est annulée.";
			} else if (client.IsGameAdjourned) {
				consequenceText = "La partie a été ajournée. Vous pourrez la reprendre après la maintenance.";
			} else {
				consequenceText = "La partie va être fermée. L’ajournement n’a pas pu être confirmé et la reprise n’est pas garantie.";
			}

			ModalsManager.DisplayAskModal(title, text + "\n\n" + consequenceText, ClosePage, false);
		}

		/// <summary>
		/// The server's error text is appended after a fixed warning.
		/// </summary>
		public override void BackupGameProblemMessageReceived(string errorMessage) {
			string msg =
				"Un problème est survenu lors de la sauvegarde du match.\n" +
				"Si le match est ajourné, il risque de ne pas pouvoir être continué.\n\n" +
				errorMessage;
			ModalsManager.DisplayAskModal(msg, true);
		}

		/// <summary>
		/// The hand is reset only for the local player's own id, and playerId must be non-null
		/// because Equals is called on it. The switch-letters count is refreshed for any player.
		/// </summary>
		public override void DrawnLettersReceived(string playerId) {
			if (playerId.Equals(CurrentClient.PlayerId)) {
				if (playerId.Equals(CurrentClient.PlayerId)) {
					TryUpdateSpectatePlayersLayout();
					UpdatePlayersLayout();

					TryUpdateCurrentRoadMapModal();
				}

				// Normal case, or spec following local player.
				if (!CurrentClient.IsSpectatingOrWaitingForNewGame ||
					CurrentClient.IsSpecFollowedPlayer(playerId)) {
					// Board letters are taken back before the hand is refilled, then the new hand
					// is snapshotted and the entry state is reinitialised with it.
					ClickOnTakeBackAllLettersButton(updateWordType: TrainingManager.UpdateWordType.SPEC_SEND_UPDATE);

					FillHand();
					BaseHandLetters = new HandLetters(HandLetters);
					TrainingManager.Init(true,
										 null,
										 HandLetters,
										 StoredMaxPlayedLettersNumber,
										 TrainingManager.UpdateWordType.NONE);
				}

				// Update spec letters even if not following player.
				UpdatePlayersLayout();
				UpdateStartRoundActionButtons();

				// The remaining-letters modal is refreshed only while it is displayed.
				if (ModalsManager.IsReliquateModalDisplayed) {
					ModalsManager.ReliquateModal.UpdateLetters(GetStillLetters());
				}

				UpdateHandLettersControlButtons();
				UpdateMoreMenuItemsLayout();
				UpdateHandReliquate();
				UpdateValidateButtonState();
			}

			UpdateSwitchLettersButtonLettersNumber();
		}

		/// <summary>
		/// Enabling simplified entry in the middle of a word takes back every placed letter.
		/// </summary>
		public void EnablingSimplifiedEntryOption() {
			if (TrainingManager.IsRoundRunning && TrainingManager.CurrentWord != null) {
				ClickOnTakeBackAllLettersButton();
			}
		}

		/// <summary>
		/// Only the squares returned by TakeBackAllLetters are redrawn on the board. The update
		/// type defaults to SPEC_SEND_UPDATE.
		/// </summary>
		private void ClickOnTakeBackAllLettersButton(SquareMove newStartSquare = null,
													 TrainingManager.UpdateWordType updateWordType = TrainingManager.UpdateWordType.SPEC_SEND_UPDATE) {
			IEnumerable<Square> squares = TakeBackAllLetters(newStartSquare, updateWordType);
			UpdateHandUi();
			UpdateBoardUi(squares);
			UpdateWordBoardScore();
			UpdateHandLettersControlButtons();
		}

		/// <summary>
		/// The score bubble is hidden while paused, when the option is off, or when there is no
		/// word. Otherwise it sits at the word's last square in the word's direction.
		/// </summary>
		public void UpdateWordBoardScore() {
			NewWord word = TrainingManager.CurrentWord;

			if (IsGameInPause || !OptionsTool.IsOptionEnabled(OptionsMenuItem.DisplayScoreOnBoard) || word == null) {
				BoardLayers.wordScoreLayer.Hide();
				return;
			}

			BoardLayers.wordScoreLayer.UpdateWordScore(word.Points,
													   word.LastSquare.LineIndex,
													   word.LastSquare.ColIndex,
													   word.Direction);
		}

		/// <summary>
		/// While spectating, the bubble follows the followed player's current word. A missing
		/// player info gives null, which hides it.
		/// </summary>
		private void TryUpdateSpecWordBoardScore() {
			if (CanInteractWithGameSession &&
				GameSessionClient.IsSpectatingOrWaitingForNewGame) {
				UpdateSpecWordBoardScore(GameSessionClient.SpecFollowedPlayerInfo?.CurrentWord);
			}
		}

		private void UpdateSpecWordBoardScore(IWord specWord) {
			if (specWord == null) {
				BoardLayers.wordScoreLayer.Hide();
				return;
			}

			BoardLayers.wordScoreLayer.UpdateWordScore(specWord.Points,
													   specWord.LastSquare.LineIndex,
													   specWord.LastSquare.ColIndex,
													   specWord.Direction);
		}

		#endregion Network service handling
	}
}
