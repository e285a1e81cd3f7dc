/*
 * Drives an automated opponent for classic games. It subscribes to the rooms list, joins or
 * creates its bot room, marks itself ready once every other non-spectating player is, and
 * schedules a delayed play on each of its turns. Pending plays and time-expiry checks live in
 * DelayedGameActions with their deadlines and are launched through ThreadTool.Delay under one of
 * two cancellation token sources. Pausing cancels both kinds and turns deadlines into remaining
 * time; resuming shifts the round start and reschedules them under fresh sources. Most UI update
 * hooks inherited from ClassicClient are overridden with empty bodies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TalreLia.connection.clientserver;
using Game;
using Managers.UiManager;
using Tools;
using UnityEngine;
using Utils;
using ThreadTool = Tools.ThreadTool;
using Logger = Utils.Logger;

namespace ClientServer
{
    /// <summary>
    /// Each play is chosen by FindBestWord and sent after a random think time from
    /// ComputeBotRoundTimeMs, or after 2001 ms when IsInstantPlay is set. Training bots use the
    /// local server and pause while a saved game is being restored.
    /// </summary>
    public class BotClassicClient : ClassicClient, IBotClient
    {
        /// <summary>
        /// Fixed at construction; it selects the server, the bot id, the room name and the time,
        /// game, vocabulary and word-level settings.
        /// </summary>
        private bool IsTrainingBot { get; }
        /// <summary>
        /// Created by StartExpireTimer and DelayPausedActions, so it can be null before the first
        /// expiry timer; hence the null-conditional calls on it.
        /// </summary>
        private CancellationTokenSource TimeBeforeExpireToken { get; set; }
        /// <summary>
        /// Guards ordinary delayed plays. CancelTokens cancels it and replaces it at once, so later
        /// DelayAndStoreAction calls always read a source that has not been cancelled.
        /// </summary>
        private CancellationTokenSource DelayActionToken { get; set; } = new CancellationTokenSource();
        /// <summary>
        /// Keyed by a random id from 1 to 1000. Entries stay in place across a pause so
        /// DelayPausedActions can reschedule them under the same key, and each is removed when its
        /// delay fires.
        /// </summary>
        private ConcurrentDictionary<int, DelayGameAction> DelayedGameActions { get; } = new ConcurrentDictionary<int, DelayGameAction>();

        /// <summary>
        /// Tick time at which the current pause began; null means not paused, which is exactly what
        /// IsGameInPause tests.
        /// </summary>
        private long? RoundStartPauseTimeMs { get; set; }
        /// <summary>
        /// Set when the bot first decides to join or create its room, so later rooms lists are
        /// ignored; nothing in this class resets it.
        /// </summary>
        private bool RoomCreationAsked { get; set; }

        /// <summary>
        /// The bot id passed to the base is built from the training flag and the level, and
        /// OnlineBotHelper.GetBotLevel(Id) later reads the level back from that id.
        /// </summary>
        public BotClassicClient(CommonUiManager onlineUiManager, int botLevel, bool isTrainingBot) : base(
            onlineUiManager, OnlineBotHelper.GetBotId(isTrainingBot, botLevel), true)
        {
            IsTrainingBot = isTrainingBot;
        }

        /// <summary>
        /// Hooks with empty bodies mean the bot ignores those events entirely.
        /// </summary>
        protected override void MatchIdMessageReceivedUiUpdate() { }

        protected override void BackupDgErrorMessageReceivedUiUpdate(string errorMessage) { }

        protected override void ModifyPlayerTimeReceivedUiUpdate(int msOffset) { }

        protected override void StartingPlayerRetrieved(Message message) { }

        protected override void HandleEndRoundContestStuffUiUpdate() { }

        protected override void RoomJoined(IJoinClassicRoomPayload joinRoomPayload)
        {
            base.RoomJoined(joinRoomPayload);
            if (IsTrainingBot && IsGameInProgressAndNotEnded)     // alors on pause le jeu en attendant que l'autre joueur restaure sa partie déjà en cours
            {
                TryPauseGame();
            }
        }

        protected override void StartGame(ClassicStartGamePayload startGamePayload)
        {
            // Clearing the pause marker at the start of a game or round drops any pause left from
            // before; pending actions are not touched here.
            RoundStartPauseTimeMs = null;
            base.StartGame(startGamePayload);
        }

        protected override void GameEndedReceived(
            GoToNextClassicRoundPayload gameEndedPayload, bool? wasTurnToPlay)
        {
            base.GameEndedReceived(gameEndedPayload, wasTurnToPlay);
            // Cancels pending plays and expiry timers so nothing scheduled fires after the game
            // has ended.
            CancelTokens();
        }

        protected override void GoToNextRoundReceived(
            GoToNextClassicRoundPayload goToNextRoundPayload, bool? wasTurnToPlay)
        {
            RoundStartPauseTimeMs = null;
            base.GoToNextRoundReceived(goToNextRoundPayload, wasTurnToPlay);
        }

        protected override void TryIncreaseFreeGamesNum() { }

        private void TryPauseGame()
        {
            // Without this check a second pause would overwrite the pause start and subtract the
            // current time again from values already turned into remaining time.
            if (!IsGameInPause)
            {
                RoundStartPauseTimeMs = StopwatchUtils.CurrentTickTimeMillis();
                PauseActions();
            }
        }

        private void ResumeGame()
        {
            // Shifts the round start forward by the paused duration: paused at 40000 and resumed
            // at 46000, StartRoundTimeMs gains 6000, so the time already spent in the round stays
            // the same.
            StartRoundTimeMs += StopwatchUtils.CurrentTickTimeMillis() - RoundStartPauseTimeMs;
            RoundStartPauseTimeMs = null;
            DelayPausedActions();
        }

        private void PauseActions()
        {
            // Actions are cancelled through the shared token source of their kind, so one Cancel
            // stops every action of that kind; calling Cancel again on the same source does
            // nothing more.
            foreach (var action in DelayedGameActions.Values)
            {
                if (action.IsForTimeExpire)
                {
                    TimeBeforeExpireToken?.Cancel();
                }
                else
                {
                    DelayActionToken?.Cancel();
                }
                // Turns the absolute deadline into remaining time: a deadline of 15000 with a
                // pause at 12000 leaves 3000, which DelayPausedActions later uses as the new
                // delay.
                action.TimeMs -= StopwatchUtils.CurrentTickTimeMillis();
            }
        }

        private void DelayPausedActions()
        {
            // At most one fresh source is created per kind, and only if some action of that kind
            // is waiting, because PauseActions cancelled the old ones.
            var createdNewExpireToken = false;
            var createdNewDelayToken = false;
            foreach (var item in DelayedGameActions)
            {
                var gameAction = item.Value;
                if (gameAction.IsForTimeExpire)
                {
                    if (!createdNewExpireToken)
                    {
                        createdNewExpireToken = true;
                        TimeBeforeExpireToken = new CancellationTokenSource();
                    }
                }
                else
                {
                    if (!createdNewDelayToken)
                    {
                        createdNewDelayToken = true;
                        DelayActionToken = new CancellationTokenSource();
                    }
                }
                // Passing the existing key makes DelayAndStoreAction update that entry's deadline
                // instead of adding a new entry. A remaining time that went negative, such as
                // -200, is clamped to 0 so the action fires at once.
                DelayAndStoreAction(Math.Max(0, (int)gameAction.TimeMs),
                    gameAction.Action, gameAction.IsForTimeExpire, item.Key);
            }
        }

        /// <summary>
        /// No countdown is started; the bot times itself through ComputeBotRoundTimeMs and its own
        /// expiry timer.
        /// </summary>
        protected override void StartPlayerCountdown(string playerId) { }

        protected override void RoomCreationFailedMessageReceivedUiUpdate(string errorMessage) { }

        protected override void OnlineSettingsMessageReceivedUiUpdate() { }

        protected override void TimeSettingsAndChronoMessageReceivedUiUpdate() { }

        protected override void GameSettingsMessageReceivedUiUpdate() { }

        protected override void InvitationReceivedMessageReceivedUiUpdate(
            OnlinePlayer inviterPlayer) { }

        protected override void RemindToPlayDgMessageReceivedUiUpdate(
            ClassicDgSimpleInfo dgInfo) { }

        protected override void CanMakeOpponentAbandonDgMessageReceivedUiUpdate(
            ClassicDgSimpleInfo dgInfo) { }

        protected override void InvitationDgReceivedMessageReceivedUiUpdate(
            ClassicDgSimpleInfo dgInfo, OnlinePlayer inviterPlayer) { }

        protected override void InvitationSentConfirmationMessageReceivedUiUpdate(
            string invitedPlayerName) { }

        protected override void InvitationFailedMessageReceivedUiUpdate(
            string invitedPlayerName, string errorMessage) { }

        protected override void InvitationCantBeAcceptedMessageReceivedUiUpdate(
            string inviterPlayerName, string errorMessage) { }

        protected override void InvitationDgDeclinedMessageReceivedUiUpdate(
            ClassicDgSimpleInfo dgInfo, bool isInMatch, bool toInviter) { }

        protected override void InvitationDgAcceptedMessageReceivedUiUpdate(
            ClassicDgSimpleInfo dgInfo, bool isInMatch, bool didIAccept) { }

        protected override void UpdateOutOfRoomNextRoundMessageReceivedUiUpdate(
            ClassicDgSimpleInfo dgInfo) { }

        protected override void InvitationDeclinedMessageReceivedUiUpdate(string invitedPlayerName) { }

        protected override void RoomPlayerInfosMessageReceivedUiUpdate(
            List<RoomPlayerInfo> roomPlayerInfos) { }

        protected override void RoomCantBeJoinedMessageReceivedUiUpdate(string errorMessage) { }

        protected override void GoToNextRoundMessageReceivedUiUpdate(bool? wasMyTurnToPlay,
            int currentPlayedRoundNum)
        {
            // When an abandon attempt is pending, the bot abandons instead of playing the new
            // round.
            if (PlayerAbandonTryInfo != null)
            {
                TryAbandonGameDelayed();
                return;
            }
            if (IsMyTurnToPlay)
            {
                StartBotRound();
            }
        }

        protected override void GameEndedMessageReceivedUiUpdate(bool? wasMyTurnToPlay,
            int currentPlayedRoundNum) { }

        protected override void DrawnLettersReceivedUiUpdate(string playerId) { }

        protected override void StartGameMessageReceivedUiUpdate()
        {
            if (IsMyTurnToPlay)
            {
                // The first round starts after GameStartAfterSec seconds (3 gives 3000 ms). It is
                // stored as an ordinary delayed action, so a pause holds it too.
                var timeMsBeforeSending = ConnectorManager.Connector.GameStartAfterSec * 1000;
                DelayAndStoreAction(timeMsBeforeSending, () => { StartBotRound(); }, false);
            }
        }

        private void DelayAndStoreAction(int timeMs, Action action, bool isForTimeExpire, int id = 0)
        {
            // An id of 0 asks for a new id: random values are drawn until one is not already a
            // key. Callers pass a non-zero id only to reschedule an existing entry.
            while (id == 0)
            {
                id = ThreadSafeRandom.GetInt(1, 1000);
                if (DelayedGameActions.ContainsKey(id))
                {
                    id = 0;
                }
            }

            // The token source is read now, before scheduling, so this delay is tied to the source
            // current at this moment, and later replacing the property does not change it.
            var savedToken = isForTimeExpire ? TimeBeforeExpireToken : DelayActionToken;

            // Stores an absolute deadline, now plus timeMs, which PauseActions turns back into
            // remaining time.
            var gameAction = new DelayGameAction(StopwatchUtils.CurrentTickTimeMillis() + timeMs, action, isForTimeExpire);
            // A rescheduled entry keeps its object and only receives the new deadline.
            if (DelayedGameActions.TryGetValue(id, out var delayGameAction))
            {
                delayGameAction.TimeMs = gameAction.TimeMs;
            }
            else if (!DelayedGameActions.TryAdd(id, gameAction))
            {
                Logger.Log("GameAction was not added to DelayedGameActions");
            }
            ThreadTool.Delay(timeMs, () =>
            {
                // The entry is removed before the action runs, so a pause that happens while the
                // action is running no longer converts or reschedules it.
                if (!DelayedGameActions.TryRemove(id, out _))
                {
                    Logger.Log("GameAction was not removed from DelayedGameActions");
                }
                action();
            }, savedToken);
        }

        protected override void UiThreadPlayerLeftRoom(OnlinePlayer player, bool amINewRoomMaster,
            bool startWaitingReconnection)
        {
            // Only the reconnection wait is handled; the bot otherwise does not react to a player
            // leaving.
            if (startWaitingReconnection)
            {
                Logger.Log("Start waiting for player reconnection...");
                StartWaitReconnectionTimeCountdown(player);
            }
        }

        protected override void ResetGame()
        {
            base.ResetGame();
            // Besides the base reset, this clears the pause marker, drops all pending entries and
            // cancels their delays.
            RoundStartPauseTimeMs = null;
            DelayedGameActions.Clear();
            CancelTokens();
        }

        private void CancelTokens()
        {
            // DelayActionToken is replaced at once so later scheduling never gets a cancelled
            // source. TimeBeforeExpireToken is only cancelled, because StartExpireTimer and
            // DelayPausedActions create a new one when needed.
            DelayActionToken.Cancel();
            DelayActionToken = new CancellationTokenSource();
            TimeBeforeExpireToken?.Cancel();
        }

        /// <summary>
        /// spentRoundTimeMs is -1 for a fresh turn, or the time already used in the round when
        /// resuming a saved game. The method schedules at most one play and, when the clock is
        /// short, an expiry timer.
        /// </summary>
        private void StartBotRound(int spentRoundTimeMs = -1)
        {
            // When some player's hand is empty, the bot waits ContestTimeMs and then skips its
            // round.
            if (SomePlayerHasNoMoreLetters)
            {
                DelayAndStoreAction(ContestTimeMs, () =>
                {
                    SkipBotRound(ContestTimeMs);
                }, false);
                return;
            }

            // With no time left, the round is ended at once through BotTimeExpired with 0 spent.
            if (HasMyTimeExpired)
            {
                BotTimeExpired(0);
                return;
            }

            var totalRoundTimeMs = ComputeBotRoundTimeMs;
            var roundTimeMs = totalRoundTimeMs;
            // On resume the wait shrinks by the time already spent but never drops below 500 ms: a
            // 12000 ms think time with 9000 spent waits 3000, and with 13000 spent it waits 500.
            if (spentRoundTimeMs != -1)
            {
                roundTimeMs -= spentRoundTimeMs;
                roundTimeMs = Math.Max(roundTimeMs, 500);
            }

            var chronoTimeMsLeft = LeftTimeMsForPlayer(PlayerId);
            // If the think time exceeds the bot's clock, an expiry timer is set for the time left.
            // The timer restarts after an extra minute only if one can be triggered and the
            // shortfall exceeds a minute: 90000 ms against 20000 left is 70000 short, so it
            // restarts.
            if (totalRoundTimeMs > chronoTimeMsLeft)
            {
                var restartExpireTimer = CanTriggerAdditionalMinute
                                         && totalRoundTimeMs - chronoTimeMsLeft > TimeTool.MinToMs(1);

                StartExpireTimer(restartExpireTimer);
            }

            // An extra minute that is still available counts toward the usable time: 20000 ms left
            // plus 60000 gives 80000, so a 30000 ms think time still leads to a play. Without the
            // extra minute the method returns and only the expiry timer remains.
            var totalChronoTimeMsLeft = chronoTimeMsLeft
                                        + (CanTriggerAdditionalMinute ? TimeTool.MinToMs(1) : 0);
            if (totalRoundTimeMs > totalChronoTimeMsLeft)     // alors le temps de tour expire avant la fin de la tentative de réponse
            {
                return;
            }

            // A null word comes from no solution, a sort failure, or an exception inside
            // FindBestWord.
            var wordToPlay = FindBestWord();
            Action playAction;
            if (wordToPlay == null)
            {
                // A non-null result from CanSwitchLetters leads to skipping the round; a null
                // result leads to switching the whole hand.
                playAction = CanSwitchLetters(GameSettings) != null
                    ? () => { SkipBotRound(totalRoundTimeMs); }
                    : () => { SwitchBotLetters(CurrentPersonalHandLetters.GetEnumerableLetters, totalRoundTimeMs); };
            }
            else
            {
                // The full think time is sent as the time spent, even when the wait was shortened
                // on resume.
                playAction = () => { ValidateBotWord(wordToPlay, totalRoundTimeMs); };
            }

            // Instant play waits a fixed 2001 ms instead of the think time.
            var timeMsBeforeAction = IsInstantPlay ? InstantPlayTimeMs : roundTimeMs;

            DelayAndStoreAction(timeMsBeforeAction, playAction, false);
        }

        /// <summary>
        /// Each play helper ends the bot's round locally and then sends its move with the given
        /// time spent.
        /// </summary>
        private void SkipBotRound(int spentTimeMs)
        {
            EndMyRound(spentTimeMs);
            SkipRound(spentTimeMs, false);
        }

        private void SwitchBotLetters(IEnumerable<char> lettersToSwitch, int spentTimeMs)
        {
            EndMyRound(spentTimeMs);
            SwitchLetters(lettersToSwitch, spentTimeMs);
        }

        private void ValidateBotWord(Board.NewWord word, int spentTimeMs)
        {
            EndMyRound(spentTimeMs);
            ValidateWord(word, spentTimeMs, null);
        }

        /// <summary>
        /// spentTimeMs is 0 when StartBotRound finds the clock already empty, or equals the time
        /// that was left when an expiry timer fires.
        /// </summary>
        private void BotTimeExpired(int spentTimeMs, bool restartExpireTimer = false)
        {
            // An available extra minute is used first. With restartExpireTimer set, a new timer
            // then covers the clock time that remains.
            if (CanTriggerAdditionalMinute)
            {
                TriggerAdditionalMinute();
                if (restartExpireTimer)
                {
                    StartExpireTimer(false);
                }
            }
            else
            {
                // Reaching this branch during contest time is reported through
                // AssertTool.ShouldNotBeCalled, and nothing else is done.
                if (IsContestTime)
                {
                    AssertTool.ShouldNotBeCalled();
                    return;
                }

                EndMyRound(spentTimeMs);
                // A timer that actually ran reports TimeExpired; a clock that was already empty is
                // handled by skipping the round with 0 spent.
                if (spentTimeMs != 0)
                {
                    TimeExpired();
                }
                else
                {
                    SkipRound(0, false);
                }
            }
        }

        private void StartExpireTimer(bool restartExpireTimer = false)
        {
            // A new token source each time keeps an earlier pause's cancellation from blocking
            // this timer. The time left, captured here, is passed on as the time spent when the
            // timer fires.
            var timeMsBeforeExpire = LeftTimeMsForPlayer(PlayerId);
            TimeBeforeExpireToken = new CancellationTokenSource();
            DelayAndStoreAction(timeMsBeforeExpire,
                () => { BotTimeExpired(timeMsBeforeExpire, restartExpireTimer); }, true);
        }

        private int ComputeBotRoundTimeMs
        {
            get
            {
                // The maximum is a twentieth of PlayerTime, capped at 60 and truncated. PlayerTime
                // 600 gives 30, so 30000 ms, and the result is a random value drawn between 10000
                // and 30000, plus 1.
                var roundMaxS = (int)Math.Min(60.0,
                    TimeSettings.PlayerTime / 20.0);
                var roundMaxMs = roundMaxS * 1000;
                return ThreadSafeRandom.GetInt((int)(roundMaxMs / 3.0), roundMaxMs) + 1;
            }
        }

        /// <summary>
        /// Fixed wait used instead of the think time when IsInstantPlay is set.
        /// </summary>
        private static int InstantPlayTimeMs => 2001;

        private void AskCreateBotRoom(int botLevel, string botRoomName)
        {
            // Time and game settings come from the training flag and the level. The room is
            // requested with an empty player list and the stored bot classic settings.
            var timeSettings = ClassicTimeSettings.BuildBotValue(IsTrainingBot, botLevel);
            var gameSettings = GameSettings.BuildBotValue(IsTrainingBot, botLevel);
            AskCreateRoom(botRoomName, gameSettings, false, timeSettings,
                ChronoOptions.BuildDefaultFromTimeSettings(timeSettings), Constants.DefaultUsedOdsVersion,
                ClassicSettings.StoredOnlineBotClassicSettings, new List<ClassicOnlinePlayer>(), botLevel, false);
        }

        protected override void OnlineSettingsCantBeUpdatedMessageReceivedUiUpdate() { }

        protected override void TimeSettingsCantBeUpdatedMessageReceivedUiUpdate() { }

        protected override void GameSettingsCantBeUpdatedMessageReceivedUiUpdate() { }

        protected override void TeamCantBeJoinedMessageReceivedUiUpdate() { }

        protected override void PlayersStateMessageReceivedUiUpdate(
            SpectateUpdateType spectateUpdateType, bool switchedToNotReady, bool somePlayerStoppedPlay,
            bool somePlayerEndedGame, bool somePlayerSwitchedFromOrToSpec)
        {
            if (!IsGameInProgress)     // sinon on est déjà en train de jouer et donc on est en attente de reconnexion d'un joueur déconnecté
            {
                // Collects the other players who are not spectating; the bot's own entry is left
                // out.
                var notMyselfConnectedPlayers = GameRoomPlayers.Where(player =>
                        !player.Value.IsSpectating && !player.Key.Equals(PlayerId)).Select(player => player.Value)
                    .ToList();

                // test si tous ceux qui sont là (je ne suis pas spec) sont readyToPlay
                if (notMyselfConnectedPlayers.Any()
                    && notMyselfConnectedPlayers.All(player =>
                        player.State == PlayerState.READY_TO_PLAY))
                {
                    if (GameRoomPlayers[PlayerId].State ==
                        PlayerState.NOT_READY)    // attention : le server peut renvoyer un mauvais ready_to_start en ayant déjà un ready_to_play, donc faut bien vérifier
                    {
                        SendReadyToStartGame(null);
                    }
                }
                else
                {
                    // Reached when nobody else is present or when someone is not yet ready to
                    // play.
                    TrySendNotReadyToStartGame();
                }
            }
        }

        protected override void TeamsUpdatedMessageReceivedUiUpdate() { }

        protected override void NotWhitelistedPlayerMessageReceivedUiUpdate(string errorMessage) { }

        protected override void AlreadyConnectedPlayerMessageReceivedUiUpdate(string playerId) { }

        protected override void PlayerConnectionKoMessageReceivedUiUpdate(string playerId) { }

        protected override void WrongOnlineVersionMessageReceivedUiUpdate(string clientVersion,
            string serverVersion) { }

        protected override void ConnectionToServerOkMessageReceivedUiUpdate(string liveMatchInProgressRoomId,
            bool isRennetoServerInMaintenance, string infoMessage)
        {
            // Subscribing to the rooms list starts the join-or-create sequence in
            // RoomsListMessageReceivedUiUpdate.
            SubscribeToRoomsListUpdate();
        }

        protected override void RoomsListMessageReceivedUiUpdate(List<GameRoomTransfer> roomsList)
        {
            if (!IsInRoom && !RoomCreationAsked)
            {
                RoomCreationAsked = true;
                // The bot stops listening as soon as it has decided, so only one join or create
                // request is sent.
                UnsubscribeFromRoomsListUpdate();

                var botLevel = OnlineBotHelper.GetBotLevel(Id);
                var botRoomName = OnlineBotHelper.GetBotRoomName(IsTrainingBot, botLevel);
                // Looks for an existing room with the bot room name; the first match's id is used,
                // and null means no such room.
                var roomIdToJoin = roomsList.Where(roomTransfer =>
                    roomTransfer.Name.Equals(botRoomName)).Select(roomTransfer => roomTransfer.Id)
                    .FirstOrDefault();
                if (roomIdToJoin != null)
                {
                    // Joins after 500 ms, with no cancellation token.
                    ThreadTool.Delay(500, () => { TryJoinRoom(roomIdToJoin, false); }, null);
                    return;
                }

                AskCreateBotRoom(botLevel, botRoomName);
            }
        }

        protected override void NewRoomPlayerAddedMessageReceivedUiUpdate(OnlinePlayer player) { }

        protected override void HandleStartWaitingReconnection()
        {
            // Pauses after the base starts waiting for a reconnection, so pending plays and expiry
            // timers stop counting down.
            base.HandleStartWaitingReconnection();
            TryPauseGame();
        }

        protected override void PlayerEnteredInGameRoomUiUpdate(string gameRoomName, bool startsDirectly,
            bool movedToCloneRoom = false) { }

        protected override void PlayerLeftGameRoomUiUpdate() { }

        protected override void AcceptSpectateMessageReceivedUiUpdate() { }

        protected override void SpecCurrentWordMessageReceivedUiUpdate(string playerId) { }

        protected override void TchatMessageReceivedUiUpdate(TchatMessage message)
        {
            // Only the bot named HAL answers this exact chat sentence, with a reply that includes
            // the sender's first name.
            if (OnlineBotHelper.GetBotName(Id).Equals("HAL") && message.Message.Equals("Laisse-moi gagner."))
            {
                TryBroadcastTchatMessage(
                    "Je suis désolé " + message.Sender.FirstName + ", je crains de ne pas pouvoir faire ça.");
            }
        }

        protected override void TchatBackupReceivedUiUpdate() { }

        protected override void PersistentGamePlayersInfosMessageReceivedUiUpdate(string forfeitedPlayerId, bool resetScores)
        {
            // Resumes only when a game is running, the game is paused, and every player is
            // connected again.
            if (IsGameInProgress && IsGameInPause && !AreThereDisconnectedPlayers)
            {
                ResumeGame();
                if (IsTrainingBot && IsMyTurnToPlay)
                {
                    // The training bot reads its spent round time from the local server backup. In
                    // the first round with nothing spent, the game-start delay is run again;
                    // otherwise the round restarts with a shortened think time.
                    var spentRoundTimeMs = ServerBackup.LocalServerBackup.GetSpentRoundTime(Id);
                    if (CurrentPlayedRoundNum == 1 && spentRoundTimeMs <= 0)
                    {
                        StartGameMessageReceivedUiUpdate();
                    }
                    else
                    {
                        StartBotRound(spentRoundTimeMs);
                    }
                }
            }
        }

        /// <summary>
        /// True from TryPauseGame until ResumeGame clears the pause start.
        /// </summary>
        private bool IsGameInPause => RoundStartPauseTimeMs != null;

        protected override void JoinBackupGameFailedMessageReceivedUiUpdate(string errorMessage) { }

        protected override void JoinBackupGameSuccessedMessageReceivedUiUpdate() { }

        protected override void BackupGameErrorMessageReceivedUiUpdate(string errorMessage) { }

        protected override void AcceptDgErrorMessageReceivedUiUpdate(string errorMessage) { }

        protected override void StartGameProblemMessageReceivedUiUpdate(string errorMessage) { }

        protected override void MaintenanceStateChangeMessageReceivedUiUpdate(
            bool isRennetoServerInMaintenance) { }

        protected override void ServerUpdateMessageReceivedUiUpdate(int timeDelayMs) { }

        protected override void KeepAliveMessageReceived(Message message) { AssertTool.ShouldNotBeCalled(); }

        protected override void NewGameStartingUiUpdate() { }

        protected override void PlayersListResponseMessageReceivedUiUpdate(
            IEnumerable<SimpleEloPlayer> players) { }

        protected override void RoomErrorMessageReceivedUiUpdate(string errorMessage) { }

        protected override void ReconnectionTimeUpdated(int leftSeconds) { }

        protected override void ReconnectionTimeEnded(OnlinePlayer player)
        {
            var amINewRoomMaster = 0;
            Logger.Log("Reconnection time ended");
            ForceEndGameAfterDisconnection(amINewRoomMaster);
        }

        protected override void UpdateDgMessageReceivedUiUpdate() { }

        protected override void EloUpdatedMessageReceivedUiUpdate() { }

        protected override void CanBeDgOpponentMessageReceivedUiUpdate(ClassicOnlinePlayer player) { }

        protected override void StartingPlayerMessageReceivedUiUpdate() { }

        protected override void StartingPlayerCantBeUpdatedMessageReceivedUiUpdate() { }

        protected override void ClientErrorWhileListeningMessagesUiUpdate(
            long disconnectedSessionVersion) { }

        protected override void RoundEndedMessageReceivedUiUpdate(int currentRoundNum) { }

        protected override void CancelPreviousRoundMessageReceivedUiUpdate(
            ClassicRoundResult cancelledRoundResult) { }

        protected override void TrySendReadyForNextRoundMessage()
        {
            // Set before the base call, so that call already sees the bot as ready.
            UiReadyForNextRound = true;
            base.TrySendReadyForNextRoundMessage();
        }

        /// <summary>
        /// Training bots talk to the connector's local server, and all others to the online server.
        /// </summary>
        protected override IServer LocalDstServer => IsTrainingBot
            ? ConnectorManager.Connector.LocalServer
            : ConnectorManager.Connector.OnlineServer;

        protected override void ContestResultMessageReceivedUiUpdate() { }

        protected override void AdditionalMinuteInfoMessageReceivedUiUpdate(string playerId) { }

        /// <summary>
        /// The bot accepts every new-game request, and likewise every cancel-game request below,
        /// without any confirmation.
        /// </summary>
        protected override void AskNewGameMessageReceivedUiUpdate(string playerId)
        {
            AcceptNewGame();
        }

        protected override void DeclineNewGameMessageReceivedUiUpdate(string playerId) { }

        protected override void AskCancelGameMessageReceivedUiUpdate(string opponentName)
        {
            AcceptCancelGame();
        }

        protected override void AskCancelDgMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo,
            bool isInMatch) { }

        protected override void DgCanceledMessageReceivedUiUpdate(int matchId) { }

        protected override void DeclineCancelGameMessageReceivedUiUpdate(string playerId) { }

        protected override void DeclineCancelDgMessageReceivedUiUpdate(bool isInMatch, string playerId) { }

        protected override void AskAdjournGameMessageReceivedUiUpdate(string playerId) { }

        protected override void DeclineAdjournGameMessageReceivedUiUpdate(string playerId) { }

        protected override void AdjournGameMessageReceivedUiUpdate() { }

        protected override void PlayersRankingMessageReceivedUiUpdate(List<PlayerRank> playerRanks,
            bool isTopRanking, string askerPlayerId, string errorMessage) { }

        protected override void PlayersRankingErrorMessageReceivedUiUpdate(
            string errorMessage) { }

        protected override void ChooseDgOpponentErrorMessageReceivedUiUpdate(
            string errorMessage) { }

        protected override void MatchmakingGameTypesFoundMessageReceivedUiUpdate(
            IEnumerable<MatchmakingGameSettings> gamesSettings) { }

        protected override void NoMatchmakingGameTypeFoundMessageReceivedUiUpdate(
            MatchmakingGameType gameType) { }

        protected override void MatchmakingGameFindingErrorMessageReceivedUiUpdate(
            string errorMessage) { }

        protected override void MatchmakingGameFoundMessageReceivedUiUpdate(int matchId) { }

        protected override void NewGameStartsSoonMessageReceivedUiUpdate() { }

        protected override void PauseGameMessageReceivedUiUpdate()
        {
            TryPauseGame();
        }

        protected override void ResumeGameMessageReceivedUiUpdate()
        {
            // A resume without an earlier pause is ignored, since ResumeGame needs the pause start
            // time.
            if (IsGameInPause)
            {
                ResumeGame();
            }
        }

        protected override void EndContestTimeIfTimeExpired() { }

        /// <summary>
        /// Rebuilds the board from the round history, then picks one word among the best moves
        /// according to the score gap. Any failure returns null.
        /// </summary>
        private Board.NewWord FindBestWord()
        {
            try
            {
                var searchStartTimeMs = StopwatchUtils.CurrentTickTimeMillis();
                var botLevel = OnlineBotHelper.GetBotLevel(Id);
                var botVocLevel = OnlineBotHelper.GetBotVocLevel(IsTrainingBot, botLevel);

                var board = new Board.Board();

                // Only words that were validated and not rightly contested are placed on the
                // board.
                foreach (var roundResult in RoundsResults.Values)
                {
                    if (roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested)
                    {
                        board.AddClassicWord(roundResult.BuildNewWord, new Board.HandLetters(roundResult.HandLetters),
                            OdsNum, null, botVocLevel);
                    }
                }

                var botLetters = new Board.HandLetters(CurrentPersonalHandLetters);
                var lettersPull = Board.BaseLettersPull.GetLettersPull(board, botLetters);
                var botLettersTable = botLetters.NewHandTable;

                var bestSolutions = FindWordsHelper.FindBestMoves(board, botLettersTable, GameSettings,
                    false, OdsNum, botVocLevel);

                // No solution for the current hand returns null, which makes StartBotRound skip
                // the round or switch letters.
                if (bestSolutions.Empty)
                {
                    Logger.Log("Aucune solution trouvée avec ces lettres");
                    return null;
                }

                var botWordLevel = OnlineBotHelper.GetBotWordLevel(IsTrainingBot, botLevel);
                var isBotLeadingByFar = IsBotLeadingByFar;

                // A non-null sort result carries a tag and two log values, and it makes the search
                // give up with null.
                var solutionSortResult = bestSolutions.SortSolutions(false,
                    Board.LettersPullMode.DUPLICATE, IsJokerGame, board,
                    botLetters, lettersPull, OdsNum, botVocLevel, botVocLevel, botWordLevel, isBotLeadingByFar);

                if (solutionSortResult != null)
                {
                    Logger.Log(solutionSortResult.Tag + " / " + solutionSortResult.FirstLogParam + " / "
                               + solutionSortResult.SecondLogParam);
                    return null;
                }

                // Candidates are the iso words of the best solutions; the choice below depends on
                // the score gap.
                var newWords = bestSolutions.GetIsoWords();

                Board.NewWord newWord;
                // Leading by far takes the last candidate, trailing by far takes the first, and
                // otherwise the middle one is taken, rounded up: with 5 candidates the index is 2,
                // with 4 it is 1.
                if (isBotLeadingByFar)
                {
                    newWord = newWords.Last();
                }
                else
                {
                    if (IsBotTrailingByFar)
                    {
                        newWord = newWords.First();
                    }
                    else
                    {
                        var index = (int)Math.Ceiling(newWords.Count * 0.5) - 1;
                        newWord = newWords[index];
                    }
                }

                Board.NewWord wordToUse;
                // In joker games a NewWord built from the chosen word is returned, and
                // TryReplaceJokerLetter is called on the chosen word with the board and the hand.
                if (IsJokerGame)
                {
                    wordToUse = new Board.NewWord(newWord);
                    newWord.TryReplaceJokerLetter(board, botLetters);
                }
                else
                {
                    wordToUse = newWord;
                }

                Logger.Log("SEARCH TIME: " + (StopwatchUtils.CurrentTickTimeMillis() - searchStartTimeMs) + " ms");
                return wordToUse;
            }
            catch (Exception e)
            {
                Logger.Log("Error while searching words: " + e);
            }
            return null;
        }

        private bool IsBotLeadingByFar
        {
            get
            {
                // True when every other player is at least SCORE_DIFFERENCE_LIMIT below the bot,
                // and also when no other player is listed, since All is true on an empty match. If
                // the limit were 50, the bot at 300 would lead opponents at 250 and 240.
                return PersistentGamePlayersInfos.Values.All(playerInfo =>
                    playerInfo.Id == Id || GetMyScore >= GetScore(playerInfo.Id) + Classic.utils.ClassicConstants.SCORE_DIFFERENCE_LIMIT);
            }
        }

        private bool IsBotTrailingByFar
        {
            get
            {
                // True when any other player is at least SCORE_DIFFERENCE_LIMIT ahead. Both checks
                // can be false, which sends FindBestWord to the middle candidate.
                return PersistentGamePlayersInfos.Values.Any(playerInfo =>
                    playerInfo.Id != Id && GetMyScore <= GetScore(playerInfo.Id) - Classic.utils.ClassicConstants.SCORE_DIFFERENCE_LIMIT);
            }
        }

        /// <summary>
        /// Cancels pending delays; the dictionary entries are left in place.
        /// </summary>
        public void Destroy()
        {
            CancelTokens();
        }

        /// <summary>
        /// TimeMs holds an absolute tick deadline while the action is scheduled, and the remaining
        /// milliseconds while the game is paused.
        /// </summary>
        private class DelayGameAction
        {
            public DelayGameAction(long timeMs, Action action, bool isForTimeExpire)
            {
                TimeMs = timeMs;
                Action = action;
                IsForTimeExpire = isForTimeExpire;
            }

            public long TimeMs { get; set; }
            public Action Action { get; }
            public bool IsForTimeExpire { get; }
        }
    }
}
