using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Board;
using ClientServer;
using Game;
using Managers.Menus;
using Modal;
using Platforms;
using ServerBackup;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Managers.UiManager
{
    public partial class GameUiManager : CommonUiManager
    {
        /// <summary>
        /// Puts the entry cursor back after a board refresh. Without a reloaded word, the cursor is
        /// restored only if no word was saved and the start square is still free. With a reloaded
        /// word, the cursor is placed on the insertion tile, and the old, start and new squares are
        /// all redrawn.
        /// </summary>
        private void RestoreSavedEntryCursor(bool didReloadWord)
        {
            if (TemporarySavedStartSquare == null)
            {
                return;
            }

            if (!didReloadWord)
            {
                if (TemporarySavedWord != null || !Board.IsFree(TemporarySavedStartSquare))
                {
                    return;
                }

                TrainingManager.Init(false, TemporarySavedStartSquare, HandLetters, StoredMaxPlayedLettersNumber, TrainingManager.UpdateWordType.SPEC_SEND_UPDATE, TrainingManager.PreviouslySelectedSquareState.UPDATE);
                UpdateBoardUi(TrainingManager.UpdatedSquares);
                UpdateHandLettersControlButtons();
                return;
            }

            SquareMove insertionSquare = GetWordInsertionTile(TemporarySavedCurrentSquare ?? TemporarySavedStartSquare);
            if (insertionSquare == null)
            {
                return;
            }

            // Captured before RestoreEntryCursor so the tile that held the old cursor is redrawn
            // and loses its indicator.
            SquareMove previousCurrentSquare = TrainingManager.CurrentSquare;
            TrainingManager.RestoreEntryCursor(TemporarySavedStartSquare, insertionSquare);

            ISet<Square> updatedSquares = new HashSet<Square> { new Square(TemporarySavedStartSquare), new Square(insertionSquare) };
            if (previousCurrentSquare != null)
            {
                updatedSquares.Add(new Square(previousCurrentSquare));
            }

            UpdateBoardUi(updatedSquares);
        }

        private void InitReplay(bool fromStart)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            // Bumping GameActionVersion makes earlier pending game actions out of date before the
            // replay state changes.
            GameActionVersion++;
            TryResetFollowedPlayerAndCleanEnteredWord();
            ReplayRoundNumber = fromStart ? 1 : CurrentClient.CurrentPlayedRoundNum;

            if (fromStart)
            {
                ResetBoard();
                UpdateReplayWordAndLetters(ReplayRoundNumber, new HashSet<Square>(), false);
            }
        }

        public override void TchatBackupReceived()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            var client = GameSessionClient;
            base.TchatBackupReceived();

            TchatLayout.ClearTchat();
            if (Connector.IsLicencieIdentified)
            {
                TchatLayout.TchatMessageReceived(client.TchatMessages.ToArray());
                var messageArrived = false;
                if (!IsTchatExpanded)
                {
                    DateTime? lastReadTchatTimestamp = client.GetLastReadTchatTimestamp();
                    // Only messages displayable and sent by others count as unread. The first one
                    // newer than the stored last-read timestamp is enough; with no stored
                    // timestamp, any such message counts.
                    foreach (TchatMessage tchatMessage in client.TchatMessages)
                    {
                        if (tchatMessage.CanBeDisplayed && tchatMessage.Sender.Id != client.PlayerId)
                        {
                            if(lastReadTchatTimestamp!= null && tchatMessage.DateTime <= lastReadTchatTimestamp)
                            {
                                continue; // this message was already read on this device
                            }
                            messageArrived = true;
                            break;
                        }
                    }
                }
                
                // While the chat is open, every message counts as read, so the timestamp moves
                // forward.
                if (IsTchatExpanded)
                {
                    client.StoreLastReadTchatTimestamp();
                }

                TchatLayout.SetUnreadMessage(messageArrived);

                if (PlatformTool.IsMobile)
                {
                    UpdateTchatUnreadMessageIndicator();
                }
            }
        }

        // For regular games
        public override void TchatMessageReceived(TchatMessage message)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            
            var client = GameSessionClient;
            base.TchatMessageReceived(message);
            
            if (Connector.IsLicencieIdentified)
            {
                TchatLayout.TchatMessageReceived(new[] {message});
                if (message.CanBeDisplayed)
                {
                    if (!IsTchatExpanded)
                    {
                        if (!client.PlayerId.Equals(message.Sender.Id))
                        {
                            TchatLayout.SetUnreadMessage(true); 
                            audioManager.TryPlayNewMessageSound();
                        }

                        if (PlatformTool.IsMobile)
                        {
                            UpdateTchatUnreadMessageIndicator();
                        }
                    }
                    else
                    {
                        client?.StoreLastReadTchatTimestamp();
                    }
                }
            }
        }

        public override void ReconnectionTimeUpdated(int leftSeconds)
        {
            if (ModalsManager.ProgressModal.IsDisplayed)
            {
                var content = GetWaitForReconnectModalTimeText(leftSeconds);
                ModalsManager.ProgressModal.UpdateText(content);
            }
        }

        private static string GetWaitForReconnectModalTimeText(int seconds)
        {
            // isRanked is set to the negation of Settings.IsRanked, and it is this value that
            // decides whether the adjourn choice is offered.
            bool isRanked = !CurrentClient.Settings.IsRanked;
            string playerName = CurrentClient.DisconnectedPlayersId.Any() ? GetOnlinePlayerFromId(CurrentClient.DisconnectedPlayersId[0]).TruncatedName : "La personne";
            return playerName + " a //" + seconds + "// secondes pour se reconnecter." + "\n" +
                   "S'il ne se reconnecte pas dans le temps imparti, " + (CurrentClient.IsAgainstBot ? "le robot gagnera la partie par forfait." : (CurrentClient.IsSpectating ? "la personne restante pourra" : "vous pourrez") + " choisir de terminer " + ((isRanked ? "ou d'ajourner " : "")) +  "la partie.");
        }

        public override void ReconnectionTimeEnded(OnlinePlayer player)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }
            var client = GameSessionClient;
            ModalsManager.ProgressModal.Dismiss();

            string modalId = client.IsSpectating ? AdjournOrEndGameSpecModalId : AdjournOrEndGameModalId;
            string content = player.TruncatedName + " ne s'est pas reconnecté(e) à temps." + "\n";
            bool isRanked = !client.Settings.IsRanked;
            if (client.IsSpectating)
            {
                content += "La personne restante choisit si elle veut terminer " + ((isRanked? "ou ajourner ": "")) +  "la partie";
            }
            else
            {
                // The 72 hours is only display text here; it does not set a delay.
                content += "Voulez-vous terminer la partie (vous serez déclaré vainqueur) " + ((isRanked ? "ou l'ajourner (elle pourra être reprise sous " + 72 + "h) " : "")) + "?";
            }

            string mainActionButtonLabel = client.IsSpectating ? "Retourner au menu" : "Terminer";
            // Every action is guarded so that it does nothing if the game session can no longer be
            // used when the button is pressed.
            Action mainAction = client.IsSpectating ? GuardGameAction(ClosePage, () => CanInteractWithGameSession, true) : GuardGameAction(() => client.ForceEndGameAfterDisconnection(0), () => CanInteractWithGameSession, true); 
            
            // Spectators, and games where adjourning is not offered, get a single-button modal.
            string secondaryActionButtonLabel = client.IsSpectating || !isRanked ? null : "Ajourner";
            Action secondaryAction = client.IsSpectating || !isRanked ? null : GuardGameAction(client.AcceptAdjournGame, () => CanInteractWithGameSession, true);

            ModalsManager.DisplayAskModal("Déconnexion", content, mainActionButtonLabel, secondaryActionButtonLabel, mainAction, secondaryAction, true, false, false, modalId);
        }

        private static void SomePlayerCantStartGameAnymore()
        {
            Client.SomePlayerCantStartAnymore();
            if (ModalsManager.IsGameStartModalDisplayed)
            {
                ModalsManager.GameStartModal.UpdateStartingPlayer();
            }
        }
        
        public void StartingPlayerRetrieved()
        {
            if (ModalsManager.IsGameStartModalDisplayed)
            {
                ModalsManager.GameStartModal.UpdateStartingPlayer();
            }
            else
            {
                var startingPlayerId = Client.StartingPlayerId;
                // A null starting player means the server will pick one at random.
                var text = startingPlayerId == null ? "La première personne à jouer sera choisie aléatoirement" : ((Client.PlayerId.Equals(startingPlayerId) ? "Vous allez" : Client.GetOnlinePlayerFromId(startingPlayerId).TruncatedName + " va")) + " jouer en premier";

                ShowToast(text);
            }
        }
        
        public void StartingPlayerCantBeUpdated()
        {
            ModalsManager.DisplayAskModal("Le choix de la première personne à jouer ne peut pas être mis à jour car une partie est en cours.");
        }

        /// <summary>
        /// The end of the round is the start time plus the time allowed to the current player. With
        /// no client, the allowance is 0, so the end equals the start.
        /// </summary>
        public long ComputeEndRoundTimeMs => RoundStartTimeMs + (Client?.LeftTimeMsForCurrentPlayer ?? 0);

        public List<char> GetClassicLettersPull()
        {
            IEnumerable<char> playersLetters = Client.GetAllPlayersLetters(false);
            var stillLetters = BaseLettersPull.GetLettersPull(Board, playersLetters);
            return stillLetters;
        }
        public List<char> GetClassicLettersPull(HandLetters newHandLetters)
        {
            // With true, the caller adds the new hand itself, so the bag is computed against the
            // letters that will be held after the draw.
            var playersLetters = Client.GetAllPlayersLetters(true);
            playersLetters.AddRange(newHandLetters.GetEnumerableLetters);
            var stillLetters = BaseLettersPull.GetLettersPull(Board, playersLetters);
            return stillLetters;
        }

        /// <summary>
        /// timerJustReachedEnd tells apart a live timeout, reported as TimeExpired, from time found
        /// already expired when the round started, which is sent as a skip. Once the game has
        /// ended, nothing happens.
        /// </summary>
        public void TimeExpired(bool timerJustReachedEnd)
        {
            if (!Client.IsGameEnded)
            {
                EndMyRound();
                
                if (timerJustReachedEnd)
                {
                    Client.TimeExpired();
                }
                else
                {
                    Client.SkipRound(0, false);
                }
            }
        }

        // For regular games
        private int EndMyRound(bool keepPlacedWordVisibleUntilServerConfirmation = false)
        {
            GameActionVersion++;
            // Elapsed milliseconds since the round start are sent to the server and also returned.
            // The cast to int limits this to about 24 days of elapsed time.
            int endRoundTimeDiff = (int)(StopwatchUtils.CurrentTickTimeMillis() - RoundStartTimeMs);
            if (keepPlacedWordVisibleUntilServerConfirmation)
            {
                // The cursor square is read before the letters are taken back, because taking them
                // back can clear it.
                SquareMove currentDisplayedWordHandSquare = GetDisplayedUserWordCurrentSquare();
                // remove highlights
                TakeBackAllLetters(null, TrainingManager.UpdateWordType.NONE, false); 
                if (currentDisplayedWordHandSquare != null)
                {
                    BoardLayoutContainer.boardLayout.GetTileAt(currentDisplayedWordHandSquare.LineIndex, currentDisplayedWordHandSquare.ColIndex)?.HideInsertionIndicator(); // remove the cursor image
                }
                UpdateHandLettersControlButtons();
                UpdateCurrentWordScoreUi(false, false);
            }
            else
            {
                TryCancelCurrentWordInsertion();
            }
            
            GameSessionClient.EndMyRound(endRoundTimeDiff);

            GoToNextStep(-1);
            return endRoundTimeDiff;
        }
        
        private void GoToNextStep(int fromTimeMs = -1)
        {
            TrainingManager.GoToNextStep();

            switch (TrainingManager.State)
            {
                case State.IDLE:
                    AssertTool.ShouldNotBeCalled();
                    break;

                case State.SEARCHING_FOR_WORD:
                    StartUserPlay(fromTimeMs);
                    break;

                case State.WORD_VALIDATED:
                    StopUserPlay();
                    break;

                case State.GAME_ENDED:
                    break;
            }

            UpdateValidateButtonState();
        }

        // For regular games
        protected static int RoundsNumber => CurrentClient.TotalRoundsNumber;

        private void StartUserPlay(int fromTimeMs = -1)
        {
            // To start play, clean last input entered word
            ResetLastEnteredWordLayout();
            
            UpdatePlayersLayout(false);

            TrainingManager.ResetCurrentSquare();

            CancelSearchTopWords();

            // fill and display hand
            FillHand(false);
            // A copy of the hand as dealt is kept so later edits to HandLetters leave the round's
            // base hand unchanged.
            BaseHandLetters = new HandLetters(HandLetters);

            // update reliquate list if reliquate dialog is displayed
            if (ModalsManager.IsReliquateModalDisplayed)
            {
                ModalsManager.ReliquateModal.UpdateLetters(GetStillLetters());
            }

            TrainingManager.Init(true, null, HandLetters, StoredMaxPlayedLettersNumber, TrainingManager.UpdateWordType.NONE, TrainingManager.PreviouslySelectedSquareState.UPDATE);

            // update board UI
            UpdateBoardUi();

            UpdateWordBoardScore();

            // The timer start is reset before the chrono starts, so elapsed time counts from this
            // round, with any pause cleared.
            UpdateRoundStartTimeMs(fromTimeMs);
            RoundStartPauseTimeMs = 0;

            // Start timer UI
            if (StoredTimeSettings != null && StoredTimeSettings.IsChronoEnabled)
            {
                ResetAlertsAtRoundStart();

                StartTimer();
            }
            UpdateHandLettersControlButtons();
            UpdateMoreMenuItemsLayout();
            UpdateHandReliquate();
            UpdateStartRoundActionButtons();

            TryDisplayOpponentHasNoLettersMessage();
        }

        private void TryDisplayOpponentHasNoLettersMessage()
        {
            if (CurrentClient.MyTurnWhileOtherPlayerHasNoMoreLetter)
            {
                ShowToast("Votre adversaire n'a plus de lettres", true, true, true);
            }
        }

        private void UpdateRoundStartTimeMs(int fromTimeMs = -1)
        {
            RoundStartTimeMs = ComputeRoundStartTimeMs(fromTimeMs);
        }

        private static long ComputeRoundStartTimeMs(int fromTimeMs)
        {
            // Moves the start back so the timer resumes part-way through. With 60000 ms left for
            // the current player and fromTimeMs 45000, the start is set 15000 ms in the past, so
            // 45000 ms remain. -1, or a game without a chrono, means the round starts now.
            return StopwatchUtils.CurrentTickTimeMillis() - (CurrentClient.UseChrono && fromTimeMs!=-1 ? CurrentClient.LeftTimeMsForCurrentPlayer - fromTimeMs : 0);
        }

        private bool IsTimerStarted { get; set; }
        private bool IsLocalBotTimeSaveInProgress { get; set; }
        private string PendingLocalBotTimeSaveBotId { get; set; }
        private int? PendingLocalBotTimeSaveRoundSpentTimeMs { get; set; }

        private void StartTimer()
        {
            if (CurrentClient.UseChrono && CurrentClient.IsMyTurnToPlay)
            {
                // Out of contest time, a player whose time has already run out is skipped at once
                // with a zero-time skip. In contest time with expired time, the timer is simply
                // not started.
                if (!CurrentClient.IsContestTime && CurrentClient.HasMyTimeExpired)
                {
                    ShowToast("Votre tour a été passé automatiquement car votre temps est écoulé");
                    TimeExpired(false);
                }
                else if (!CurrentClient.HasMyTimeExpired)
                {
                    IsTimerStarted = true;
                    LastSavedTimeSec = -1;
                }
            }
        }

        private void UpdateTimer()
        {
            if (IsTimerStarted)
            {
                var isTimerEnded = UpdateTime();
                if (isTimerEnded)
                {
                    ResetTimer();
                    TimeEndReached();
                }
            }
        }

        private void ResetTimer()
        {
            IsTimerStarted = false;
            LastSavedTimeSec = -1;
            // Dropping the pending save here stops a queued time value from being written after
            // the round ends. A write that is already running still completes.
            PendingLocalBotTimeSaveBotId = null;
            PendingLocalBotTimeSaveRoundSpentTimeMs = null;
        }

        private void TimeEndReached()
        {
            if (CurrentClient != null)
            {
                // The extra minute takes priority: the alerts are reset and the timer restarts, so
                // the bell and the countdown can play again. In contest time, only the word being
                // entered is cancelled; otherwise the round ends as expired.
                if (CurrentClient.CanTriggerAdditionalMinute)
                {
                    CurrentClient.TriggerAdditionalMinute();
                    ResetAlertsAtRoundStart();
                    StartTimer();
                }
                else if (CurrentClient.IsContestTime)
                {
                    TryCancelCurrentWordInsertion();
                }
                else
                {
                    TimeExpired(true);
                }
            }
        }

        private void ResetAlertsAtRoundStart()
        {
            AlertPlayed = false;
            // 10 arms the first of the ten one-second countdown alerts.
            EndTimeAlertsPlayedNumber = 10;
        }

        private bool UpdateTime()
        {
            long endRoundTimeMs = ComputeEndRoundTimeMs;
            long currentTimeMs = StopwatchUtils.CurrentTickTimeMillis();
            long timeDiffMs = endRoundTimeMs - currentTimeMs;
            // Adding one second makes the displayed value round up. With 2300 ms really left, 3300
            // is passed on, so the 3-second alert plays while the display still shows 3, and the
            // timer ends only once timeDiffMs itself is negative.
            long rounded = timeDiffMs + 1000; // that allows to display the timer at rounded seconds

            HandleTimeEndAlerts(rounded);
            TryUpdateLocalBotGameTime();

            // A true result means the real remaining time (not the rounded one) went below zero.
            // UpdateTimer then resets the timer before TimeEndReached, so the end is handled once.
            return timeDiffMs < 0;
        }

        private void TryUpdateLocalBotGameTime()
        {
            // In local games against a bot, the time spent in the round is saved once per elapsed
            // second: a new save is queued only when the whole-second count changes, and never
            // while the game is paused.
            if (!IsGameInPause && CurrentClient != null && CurrentClient.IsLocal && CurrentClient.IsAgainstBot)
            {
                int roundSpentTimeMs = (int)(StopwatchUtils.CurrentTickTimeMillis() - RoundStartTimeMs);
                int roundSpentTimeSec = roundSpentTimeMs / 1000;
                if (LastSavedTimeSec == -1 || LastSavedTimeSec != roundSpentTimeSec)
                {
                    LastSavedTimeSec = roundSpentTimeSec;
                    QueueLocalBotGameTimeSave(CurrentClient.BotOpponent, roundSpentTimeMs);
                }
            }
        }

        /// <summary>
        /// Only the latest pending value is kept; a newer value replaces an older one that has not
        /// started yet. A save starts right away only when none is running, so at most one write
        /// runs at a time.
        /// </summary>
        private void QueueLocalBotGameTimeSave(string botId, int roundSpentTimeMs)
        {
            PendingLocalBotTimeSaveBotId = botId;
            PendingLocalBotTimeSaveRoundSpentTimeMs = roundSpentTimeMs;
            if (!IsLocalBotTimeSaveInProgress)
            {
                StartNextLocalBotTimeSave();
            }
        }

        /// <summary>
        /// The pending slot is cleared before the background write starts, so a value queued during
        /// the write is kept and picked up when the write completes.
        /// </summary>
        private void StartNextLocalBotTimeSave()
        {
            if (string.IsNullOrWhiteSpace(PendingLocalBotTimeSaveBotId) || !PendingLocalBotTimeSaveRoundSpentTimeMs.HasValue)
            {
                return;
            }

            string botId = PendingLocalBotTimeSaveBotId;
            int roundSpentTimeMs = PendingLocalBotTimeSaveRoundSpentTimeMs.Value;
            PendingLocalBotTimeSaveBotId = null;
            PendingLocalBotTimeSaveRoundSpentTimeMs = null;
            IsLocalBotTimeSaveInProgress = true;

            // The save runs off the main thread. A non-empty string returned by UpdateLiveTime is
            // treated as an error message, and faults and cancellations are turned into messages
            // too. The result is then handed back to the main thread, because UI and state are
            // updated there.
            Task.Run(() => LocalServerBackup.UpdateLiveTime(botId, roundSpentTimeMs)).ContinueWith(task =>
            {
                string errorMessage;
                if (task.IsFaulted)
                {
                    errorMessage = task.Exception?.GetBaseException().Message ?? "Erreur inconnue";
                }
                else if (task.IsCanceled)
                {
                    errorMessage = "Sauvegarde annulée";
                }
                else
                {
                    errorMessage = task.Result;
                }

                ThreadTool.RunOnMainThreadAsynchronously(() => OnLocalBotTimeSaveCompleted(errorMessage));
            });
        }

        private void OnLocalBotTimeSaveCompleted(string errorMessage)
        {
            // The in-progress flag is cleared before the next queued save is started, otherwise
            // that save would never run.
            IsLocalBotTimeSaveInProgress = false;

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                // Any error modal already shown is dismissed before a new one is displayed, so
                // repeated failures show a single dialog rather than a stack.
                ModalsManager.FindDialogById("time_backup_error_modal")?.Dismiss();
                ModalsManager.DisplayAskModal("Une erreur est survenue lors de la sauvegarde du temps restant actuel.", true, false, false, "time_backup_error_modal");
            }

            StartNextLocalBotTimeSave();
        }

        private int EndTimeAlertsPlayedNumber { get; set; } 
        private bool AlertPlayed { get; set; } = false;

        /// <summary>
        /// Counts down the ten final-second alerts: a round start sets the counter to 10, and each
        /// alert fires once when the displayed time drops under counter × 1000 ms and then lowers
        /// the counter. With 9400 ms displayed and the counter at 10, the alert plays and the
        /// counter becomes 9; the next one waits until the value is under 9000.
        /// </summary>
        private void HandleTimeEndAlerts(long displayedTimeDiffMs)
        {
            if (displayedTimeDiffMs < 1000 && EndTimeAlertsPlayedNumber == 1
                || displayedTimeDiffMs < 2000 && EndTimeAlertsPlayedNumber == 2
                || displayedTimeDiffMs < 3000 && EndTimeAlertsPlayedNumber == 3
                || displayedTimeDiffMs < 4000 && EndTimeAlertsPlayedNumber == 4
                || displayedTimeDiffMs < 5000 && EndTimeAlertsPlayedNumber == 5
                || displayedTimeDiffMs < 6000 && EndTimeAlertsPlayedNumber == 6
                || displayedTimeDiffMs < 7000 && EndTimeAlertsPlayedNumber == 7
                || displayedTimeDiffMs < 8000 && EndTimeAlertsPlayedNumber == 8
                || displayedTimeDiffMs < 9000 && EndTimeAlertsPlayedNumber == 9
                || displayedTimeDiffMs < 10000 && EndTimeAlertsPlayedNumber == 10)
            {
                PlayEndTimeAlert();
                --EndTimeAlertsPlayedNumber;
            }
            else if (displayedTimeDiffMs < GetAlertTimeMsFromEnd && !AlertPlayed)
            {
                PlayBell();
                Vibrate();
                AlertPlayed = true;
            }
        }
        
        private void PlayBell()
        {
            if (CanPlayBell)
            {
                audioManager.TryPlayBellSound();
            }
        }

        private static void Vibrate()
        {
            if (IsAlertVibrateEnabled)
            {
                PlatformDependant.Get().MakeVibrate();
            }
        }

        private static bool IsAlertVibrateEnabled => PlatformTool.IsMobile && OptionsTool.IsOptionEnabled(OptionsMenuItem.EnableAlertsVibration);

        private static bool CanPlayBell
        {
            get
            {
                return CurrentClient != null && CanPlayAlerts && CurrentClient.UseChrono && StoredIsFirstAlarmEnabled &&
                       CurrentClient.LeftTimeMsForCurrentPlayer > GetAlertTimeMsFromEnd - 1000;
            }
        }

        private static int GetAlertTimeMsFromEnd
        {
            get
            {
                TimeSettings currentTimeSettings = StoredTimeSettings;
                // Converts the alarm setting into milliseconds left before the end. With Time 120
                // and StoredAlarmTime 30, this gives (120 - 30 + 1) × 1000 = 91000 ms. Without
                // time settings it returns 0, and a value under 0 is never reached, so the bell
                // never rings.
                return currentTimeSettings != null ? (currentTimeSettings.Time - StoredAlarmTime + 1) * 1000 : 0;
            }
        }

        private void PlayEndTimeAlert()
        {
            if (CurrentClient != null && CanPlayAlerts && StoredIsSecondAlarmEnabled)
            {
                audioManager.TryPlayEndTimeAlertSound();
            }
        }
        
        public static bool CanPlayAlerts => true;
        

        private void StopUserPlay()
        {
            StopContestTimer();
            ResetTimer();
            
            // Also resets while letters are being dragged with no word yet, so no tile is left on
            // the board after validation.
            if (TrainingManager.CurrentWord != null || TrainingManager.IsDroppingLetters)
            {
                TryResetUserWordAndHand(false, true);
            }

            UpdateWordBoardScore();
        }

        // For regular games
        protected bool TryCancelCurrentWordInsertion()
        {
            bool cancel = false;
            // Returns true only when a word or drag was in progress and has been cancelled.
            if (TrainingManager.CurrentSquare != null || TrainingManager.IsDroppingLetters)
            {
                CancelCurrentWordInsertion();

                cancel = true;
            }

            return cancel;
        }

        // For regular games
        protected void CancelCurrentWordInsertion()
        {
            RemoveCurrentWordFromBoardAndList();
        }
        
        protected void RemoveCurrentWordFromBoardAndList()
        {
            ClickOnTakeBackAllLettersButton(null, TrainingManager.UpdateWordType.SPEC_SEND_UPDATE);
            UpdateCurrentWordScoreUi(false,false);
            UpdateValidateButtonState();
        }

        // For regular games
        public bool IsInReplay => ReplayRoundNumber > 0;

        protected int ReplayRoundNumber { get; set; }

        public static bool IsReliquateAlwaysDisplayed => OptionsTool.IsOptionEnabled(OptionsMenuItem.AlwaysDisplayReliquate);

        public static bool IsEndOfGame(Board.Board board, HandLetters handLetters, LettersPullMode lettersPullMode, NewWord word, bool isJokerGame)
        {
            var stillLettersPullRoundEnded = GetStillLettersPullRoundEnded(board, handLetters);
            return LettersHelper.IsTheEndOfGame(lettersPullMode, stillLettersPullRoundEnded, handLetters, word, isJokerGame);
        }

        // For regular games
        private static List<char> GetStillLettersPullRoundEnded(Board.Board board, HandLetters handLetters)
        {
            return BaseLettersPull.GetLettersPullSpecial(board, handLetters);
        }
        
        public void UpdateDisplayAlphanumericUi(bool enable)
        {
            OptionsTool.StoreOption(OptionsMenuItem.DisplayAlphanumeric, enable);

            BoardLayoutContainer.boardLayout.UpdateAlphanumericVisibility();
        }
        
        public SquareMove GetDisplayedUserWordCurrentSquare()
        {
            if (TrainingManager.IsEnteringWord && TrainingManager.CurrentSquare != null && TrainingManager.CurrentSquare.IsValid)
            {
                return TrainingManager.CurrentSquare;
            }

            return null;
        }
       
        public Color GetForcedSquareTileColor(int lineIndex, int colIndex)
        {
            return CurrentClient.GetSquareTileColor(lineIndex, colIndex, ReplayRoundNumber);
        }

        private void UpdateHandLettersControlButtons()
        {
            bool isEnteringWord = TrainingManager.CurrentWord != null;
            bool isRoundRunning = TrainingManager.IsRoundRunning;

            if (PlatformTool.IsMobile)
            {
                mobileTakeBackLastLetterButton.interactable = !CurrentClient.IsSpectatingOrWaitingForNewGame;
            }
            
            EnableTakeBackLastLetterButton(isEnteringWord);

            bool enableSortAndShuffle = !isEnteringWord && isRoundRunning;
            
            EnableSortLettersButton(enableSortAndShuffle);
            EnableShuffleLettersButton(enableSortAndShuffle);
        }

        private void EnableSortLettersButton(bool enable)
        {
            SortLettersButton.interactable = enable;
        }
        private void EnableShuffleLettersButton(bool enable)
        {
            ShuffleLettersButton.interactable = enable;
        }
        private void EnableTakeBackLastLetterButton(bool enable)
        {
            if (PlatformTool.IsMobile)
            {
                mobileTakeBackLastLetterButton.interactable = enable;
            }
        }

        public Button SortLettersButton => PlatformTool.IsMobile ? mobileSortLettersButton : sortLettersButton;
        
        public Button ShuffleLettersButton => PlatformTool.IsMobile ? mobileShuffleLettersButton : shuffleLettersButton;

        private void InitHandReliquateLayout()
        {
            UpdateHandReliquateVisibility();

            handLine1ReliquateText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            handLine2ReliquateText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            handLine3ReliquateText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            handLine1ReliquateText.fontSize = ReliquateLabelFontSize;
            handLine2ReliquateText.fontSize = ReliquateLabelFontSize;
            handLine3ReliquateText.fontSize = ReliquateLabelFontSize;
            handLine1ReliquateText.textWrappingMode = TextWrappingModes.NoWrap;
            handLine2ReliquateText.textWrappingMode = TextWrappingModes.NoWrap;
            handLine3ReliquateText.textWrappingMode = TextWrappingModes.NoWrap;
            handLine1ReliquateText.overflowMode = TextOverflowModes.Ellipsis;
            handLine2ReliquateText.overflowMode = TextOverflowModes.Ellipsis;
            handLine3ReliquateText.overflowMode = TextOverflowModes.Ellipsis;
        }
        
        private static float ReliquateLabelFontSize => 26f;

        private static bool IsHandReliquateExpanded { get => PlayerPrefsTool.GetBool("is_hand_reliquate_expanded_key", true); set => PlayerPrefsTool.SetBool("is_hand_reliquate_expanded_key", value); }
        
        private void UpdateHandReliquateVisibility()
        {
            handReliquateLayout.SetActive(IsReliquateAlwaysDisplayed);
        }

        public void HandReliquateButtonClicked()
        {
            IsHandReliquateExpanded = !IsHandReliquateExpanded;
            UpdateHandReliquate();
        }

        public void UpdateHandReliquate()
        {
            var displayableReliquate = this.DisplayableReliquate;

            // Only the first three lines are shown; missing lines get the placeholder text, and
            // extra lines are dropped.
            var lines = displayableReliquate.Split('\n');

            handLine1ReliquateText.text = lines.Length >0 ? lines[0]: TextTool.PlaceHolderEmptyText;
            handLine2ReliquateText.text = lines.Length >1 ? lines[1]: TextTool.PlaceHolderEmptyText;
            handLine3ReliquateText.text = lines.Length >2 ? lines[2]: TextTool.PlaceHolderEmptyText;
            
            UpdateHandReliquateVisibility();
            UpdateBagLettersButton();

            if (PlatformTool.IsMobile)
            {
                ReliquateButtonText.text = GetStillLetters().Count.ToString();

                reliquatePopup.UpdateReliquate(GetStillLetters());
                
                if (reliquatePopupLayout.activeInHierarchy)
                {
                    AdjustReliquatePopupLocation();
                }
            }
        }
        private void UpdateBagLettersButton()
        {
            displayBagLettersButtonLayout.SetActive(!IsReliquateAlwaysDisplayed);
        }

        public void BagLettersButtonClicked()
        {
            if (PlatformTool.IsMobile)
            {
                DisplayReliquatePopupLayout(true);
            }
            else
            {
                ShowReliquateModal();
            }
        }
        
        public void OutsideReliquatePopupClicked()
        {
            DisplayReliquatePopupLayout(false);
        }
        
        private void DisplayReliquatePopupLayout(bool display)
        {
            reliquatePopupLayout.SetActive(display);

            if (display)
            {
                // The canvas layout is forced first so the popup is placed from up-to-date sizes
                // of the button it anchors to.
                Canvas.ForceUpdateCanvases();
                AdjustReliquatePopupLocation();
            }
        }
        
        public void AdjustReliquatePopupLocation()
        {
            reliquatePopup.AdjustReliquatePopupLocation(RoundBagButtonLayout);
        }
        
        public void SpecsButtonClicked()
        {
            DisplaySpecsPopupLayout(true);
        }
    
        private void UpdateMobileSpecsButtonAndPopup()
        {
            UpdateSpecsMobileButton();

            // Update specs nicknames
            specsPopup.UpdatePlayers(Client.SpecsList.ToList());
            
            AdjustSpecsPopupLocation();

            // The popup closes itself when the last spectator leaves.
            if (Client.SpecsCount == 0)
            {
                DisplaySpecsPopupLayout(false);
            }
        }
        
        public void OutsideSpecsPopupClicked()
        {
            DisplaySpecsPopupLayout(false);
        }
        
        private void DisplaySpecsPopupLayout(bool display)
        {
            specsPopupLayout.SetActive(display);

            if (display)
            {
                Canvas.ForceUpdateCanvases();
                AdjustSpecsPopupLocation();
            }
        }
        
        public void AdjustSpecsPopupLocation()
        {
            specsPopup.AdjustReliquatePopupLocation(mobileRoundSpecsButtonLayout);
        }
    }
}
