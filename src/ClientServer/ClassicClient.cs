/*
 * Runs one classic-mode game client. MessageReceived switches on each incoming server message
 * type, updates the client's own state (turn order, time left per player, hand letters, the round
 * results held by the base class, the delayed-game list and chat read marks), then passes a
 * closure to EnqueueUiAction or RunUiAction so the UI manager can react. Player actions such as
 * validating a word, skipping, switching letters or asking to cancel build a Message and go
 * through AddMessageToQueue. Round updates take GameRoomPlayers, then GameStateChangeLock, then
 * RoundsResults, always in that order. Many getters derive scores, contest windows and bag counts
 * from these shared dictionaries.
 */
using Board;
using Firebase.Analytics;
using Game;
using Managers.UiManager;
using Modal;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Tools;
using UiUtils;
using UnityEngine;
using Utils;
using Logger = Utils.Logger;

namespace ClientServer
{
    /// <summary>
    /// Specialises the generic base client with the classic payload, settings and player types.
    /// Code here mostly reacts to classic-only message types and adds state the base class does not
    /// keep: per-player hand letters and remaining time, play order, delayed-game summaries and
    /// chat read synchronisation.
    /// </summary>
    public class ClassicClient : BaseClient<ClassicBaseSettings, ClassicBaseSettingsPayload, IJoinClassicRoomPayload, ClassicTimeSettings, ClassicSpecPlayerInfo, BestWordPayload, ClassicRoundResult, ClassicTimeSettingsPayload, GoToNextClassicRoundPayload, ClassicStartGamePayload, ClassicSpecPlayersInfoPayload, GameSettingsPayload, RoomPlayerInfosPayload, ClassicOnlinePlayer>
    {
        protected override GameSettings DefaultGameSettings => GameSettings.DefaultClassicValue;
        /// <summary>
        /// True for any bot client; otherwise true only while the connector's current client for
        /// this mode (local when IsLocal, online otherwise) is this same instance, so an outdated
        /// client instance does not count as the current UI session.
        /// </summary>
        protected override bool IsUiSessionCurrent => this is IBotClient
            || (IsLocal ? ConnectorManager.Connector.LocalClient : ConnectorManager.Connector.OnlineClient) == this;
        protected override ClassicTimeSettings DefaultTimeSettings => ClassicTimeSettings.DefaultValue;
        /// <summary>
        /// Null outside a match. Set by MATCH_ID_UPDATE and by room joins, cleared by ResetGame.
        /// Incoming delayed-game messages compare their match id with it to tell the UI whether
        /// they concern the match currently open.
        /// </summary>
        public int? MatchId { get; private set; }
        public bool IsDelayedGame { get; private set; }
        public MatchmakingGameType? MatchmakingGameType { get; set; }
        /// <summary>
        /// Turn updates that arrive while the delayed-game list is still loading, keyed by match id
        /// so only the latest update per match is kept. ApplyDelayedGamesList replays them once the
        /// list is in, then empties this dictionary.
        /// </summary>
        private ConcurrentDictionary<int, ClassicDgUpdatePayload> PendingDelayedGameTurnUpdates { get; } =
            new ConcurrentDictionary<int, ClassicDgUpdatePayload>();
        /// <summary>
        /// Milliseconds left per player id. Filled only when UseChrono is true, so in delayed games
        /// it stays empty and LeftTimeMsForPlayer falls back to the full time setting.
        /// </summary>
        private ConcurrentDictionary<string, int> PlayersLeftTimeMs { get; }
        /// <summary>
        /// Seat index to player id. Indices run from 0 without gaps, and seat 0 holds the first
        /// player to play. Scores, turn indices and the order comparers all read players in
        /// ascending key order.
        /// </summary>
        public ConcurrentDictionary<int, string> PlayersPlayOrder { get; }
        public string PlayerTurn { get; set; }
        /// <summary>
        /// Each player's current hand. Round handling replaces an entry with a new HandLetters
        /// object instead of editing it, so a round result keeps the hand it was built from.
        /// </summary>
        private ConcurrentDictionary<string, HandLetters> PlayersHandLetters { get; }
        /// <summary>
        /// Set when someone adds the extra minute during the current round, either locally by
        /// TriggerAdditionalMinute or by an ADDITIONAL_MINUTE_INFO about another player. It is
        /// copied into the next round result and then reset to false.
        /// </summary>
        public bool AdditionalMinuteCurrentlyTriggered { get; set; }
        public bool IsGameEnded { get; private set; }
        /// <summary>
        /// True when the joined room is a clone room or the game was already over at join time; it
        /// hides the switch-to-spectate button.
        /// </summary>
        bool IsReviewingFinishedGame { get; set; } = false;
        public bool IsGameAdjourned { get; set; } = false;
        public bool IsGameInProgressAndNotEnded => IsGameInProgress && !IsGameEnded;
        /// <summary>
        /// Cancels the running reconnection countdown. ResetPlayerReconnectTime cancels, disposes
        /// and nulls it.
        /// </summary>
        CancellationTokenSource ReconnectionTimeCancelToken { get; set; }

        public string StartingPlayerId { get; private set; } = null;
        public bool IsServerWaitingForUsToBeReady { get; private set; } = false;
        /// <summary>
        /// Holds a forced abandon attempt (first: target player id, second: round time in ms) so it
        /// can be sent again once the next round starts; see TryAbandonGame.
        /// </summary>
        public Pair<string, int> PlayerAbandonTryInfo { get; private set; } = null;
        /// <summary>
        /// Seat index of the player who asked to cancel a delayed game, or -1 when nobody has
        /// asked.
        /// </summary>
        int PlayerAskingForCancelIndex { get; set; } = -1;
        /// <summary>
        /// Elo change per player id for the last game. Cleared when a new game starts and fully
        /// replaced by each ELO_EVOL_UPDATE.
        /// </summary>
        public ConcurrentDictionary<string, int> PlayersEloEvol { get; }
        /// <summary>
        /// Summary of every delayed game known to this session, keyed by match id. Adding an id
        /// that is already present throws, and most handlers that look up an id throw when it is
        /// missing.
        /// </summary>
        public ConcurrentDictionary<int, ClassicDgSimpleInfo> DelayedGamesInfo { get; }
        /// <summary>
        /// Last-read chat times per match as reported by the server. Merges only ever move an entry
        /// forward in time.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> serverTchatReads = new ConcurrentDictionary<int, DateTime>();
        /// <summary>
        /// Read marks waiting to be sent to the server, holding the latest time per match.
        /// FlushTchatReads copies and empties it.
        /// </summary>
        private readonly Dictionary<int, DateTime> pendingTchatReads = new Dictionary<int, DateTime>();
        /// <summary>
        /// Newest chat message time per match and per sender, seen live during this session.
        /// HasUnreadTchat adds it to the summaries sent by the server.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentDictionary<string, DateTime>> LastTchatMessages =
            new ConcurrentDictionary<int, ConcurrentDictionary<string, DateTime>>();
        /// <summary>
        /// True only for online clients whose connection payload announced chat read sync. When
        /// false, read marks come only from the local player prefs cache.
        /// </summary>
        private bool supportsTchatReadSync;
        /// <summary>
        /// Set when BeginTchatReadSync's 5 second timer fires before any read state arrives.
        /// HasUnreadTchat then stops waiting for the server and uses local data.
        /// </summary>
        private bool tchatReadSyncFallback;
        /// <summary>
        /// Incremented on every connection acknowledgement and every online disconnect. A delayed
        /// callback compares the value it captured with the current one and does nothing if they
        /// differ.
        /// </summary>
        private int tchatReadSyncGeneration;
        /// <summary>
        /// True once the server's read state has been applied. Before that, queued reads are held
        /// back and unread badges stay hidden unless the fallback has fired.
        /// </summary>
        private bool tchatReadSyncReady;
        /// <summary>
        /// Prevents BeginTchatReadSync from sending its initial sync twice in the same session.
        /// </summary>
        private bool tchatReadSyncStarted;
        /// <summary>
        /// Read time the server reports for matches that have no explicit entry in
        /// serverTchatReads.
        /// </summary>
        private DateTime? serverTchatReadBaseline;
        /// <summary>
        /// True while a delayed flush is pending, so a burst of reads schedules only one flush.
        /// </summary>
        private bool tchatReadFlushScheduled;
        /// <summary>
        /// While true, turn updates for matches not yet listed are stored instead of rejected, and
        /// read sync is not started on connection.
        /// </summary>
        public bool IsDelayedGamesListLoading { get; private set; } = false;
        public bool IsDelayedGamesListUnavailable { get; private set; } = false;
        /// <summary>
        /// When set by the connection payload, joining a match from a notification first asks the
        /// UI to preload the game scene.
        /// </summary>
        bool IsNotificationFastPath { get; set; } = false;
        /// <summary>
        /// Id of the first player invited when asking to create a delayed game; cleared when the
        /// room is left.
        /// </summary>
        public string InvitedDgPlayerId { get; private set; }

        /// <summary>
        /// Only the collections assigned here are built in the constructor; the remaining
        /// collections and flags get their values from field and property initializers.
        /// </summary>
        public ClassicClient(CommonUiManager onlineUiManager, string clientId, bool isLocal = false)
            : base(onlineUiManager, clientId, new ClassicPayloadHelper(), isLocal)
        {
            StartupPerformanceTracker.Mark("game_server_classic_client_constructor_started");
            PlayersLeftTimeMs = new ConcurrentDictionary<string, int>();
            PlayersPlayOrder = new ConcurrentDictionary<int, string>();
            PlayersHandLetters = new ConcurrentDictionary<string, HandLetters>();
            PlayersEloEvol = new ConcurrentDictionary<string, int>();
            DelayedGamesInfo = new ConcurrentDictionary<int, ClassicDgSimpleInfo>();
            StartupPerformanceTracker.Mark("game_server_tchat_read_cleanup_deferred");
        }

        /// <summary>
        /// chosenHandLetters may be null; it is sent as is with the current room id.
        /// </summary>
        public override void SendReadyToStartGame(HandLetters chosenHandLetters = null)
        {
            var message = new Message(MessageType.PLAYER_READY_TO_START_GAME, PlayerId, new ReadyToStartGamePayload(GameRoomId, chosenHandLetters));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Local clients keep their delayed-game and chat state across disconnects. Online clients
        /// drop everything tied to the server session, and the generation bump makes any pending
        /// read-sync timer from that session ignore itself.
        /// </summary>
        public override void DisconnectFromServer()
        {
            base.DisconnectFromServer();
            if (!IsLocal)
            {
                DelayedGamesInfo.Clear();
                LastTchatMessages.Clear();
                tchatReadSyncGeneration++;
                tchatReadSyncFallback = false;
                tchatReadSyncStarted = false;
                tchatReadSyncReady = false;
                supportsTchatReadSync = false;
                serverTchatReads.Clear();
                serverTchatReadBaseline = null;
                pendingTchatReads.Clear();
                tchatReadFlushScheduled = false;
                PendingDelayedGameTurnUpdates.Clear();
                IsDelayedGamesListLoading = false;
                IsDelayedGamesListUnavailable = false;
                // The previously loaded DG list is gone too: without this the area
                // keeps showing the stale list while the new socket is rebuilding it.
                UpdateDgMessageReceivedUiUpdate();
            }
        }

        /// <summary>
        /// Each case checks that the payload has the type expected for its message type and throws
        /// otherwise. Messages with types not listed here go to the base client.
        /// </summary>
        protected override void MessageReceived(Socket srcSocket, Message message)
        {
            switch (message.MessageType)
            {
                case MessageType.PLAYER_CONNECTION_OK:
                    ConnectionPerformanceTracker.Mark("game_server_connection_response_received");
                    StartupPerformanceTracker.Mark("game_server_connection_response_received");
                    // A new server session starts: read-sync state is reset before the payload is
                    // read, and the generation bump voids any fallback timer scheduled during an
                    // earlier connection.
                    if (message.Payload is ClassicPlayerConnectionOkPayload classicConnectionOkPayload)
                    {
                        tchatReadSyncGeneration++;
                        tchatReadSyncFallback = false;
                        supportsTchatReadSync = !IsLocal && classicConnectionOkPayload.SupportsTchatReadSync;
                        tchatReadSyncReady = false;
                        tchatReadSyncStarted = false;
                        serverTchatReadBaseline = null;
                        serverTchatReads.Clear();
                        IsNotificationFastPath = classicConnectionOkPayload.NotificationFastPath;
                        IsDelayedGamesListLoading = classicConnectionOkPayload.DelayedGamesListLoading;
                        IsDelayedGamesListUnavailable = classicConnectionOkPayload.DelayedGamesListUnavailable;
                        // TryAdd fails when the match id is already in DelayedGamesInfo, so an id
                        // repeated in the list, or one left over from an earlier connection,
                        // throws.
                        foreach (var dg in classicConnectionOkPayload.DgList)
                        {
                            if (!DelayedGamesInfo.TryAdd(dg.MatchId, dg))
                            {
                                throw new Exception($"ClassicDgSimpleInfo was not added to DgList");
                            }
                        }

                        StartupPerformanceTracker.Mark("game_server_connection_payload_processed");
                        ConnectionPerformanceTracker.Complete("server_acknowledged");
                        ConnectPlayer(classicConnectionOkPayload.Players,
                            classicConnectionOkPayload.LiveMatchInProgressRoomId,
                            classicConnectionOkPayload.IsMatchEnabled,
                            classicConnectionOkPayload.IsRankedMatchEnabled,
                            classicConnectionOkPayload.IsFfscServerInMaintenance, classicConnectionOkPayload.InfoMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicPlayerConnectionOkPayload");
                    }

                    // Read sync starts now only when the list has already arrived; otherwise
                    // DG_LIST_UPDATE starts it once the list is applied.
                    if (supportsTchatReadSync && !IsDelayedGamesListLoading)
                    {
                        EnqueueUiAction(BeginTchatReadSync);
                    }

                    break;
                case MessageType.DG_TCHAT_READ_STATE:
                    // The state is applied through the UI queue, the same queue that runs
                    // BeginTchatReadSync and the delayed flushes, so these steps run one after
                    // another.
                    if (message.Payload is DgTchatReadStatePayload readStatePayload)
                    {
                        EnqueueUiAction(() => { ApplyTchatReadState(readStatePayload); });
                    }

                    break;
                case MessageType.DG_TCHAT_UPDATE:
                    if (message.Payload is DgTchatUpdatePayload dgTchatUpdatePayload)
                    {
                        // The message is recorded for unread computation even when it belongs to a
                        // match other than the open one, then the list is refreshed so badges
                        // update.
                        RememberTchatMessage(dgTchatUpdatePayload.MatchId, dgTchatUpdatePayload.SenderId, dgTchatUpdatePayload.Timestamp);
                        UpdateDgMessageReceivedUiUpdate();
                    }
                    else
                    {
                        throw new Exception($"Bad DgTchatUpdatePayload");
                    }

                    break;
                case MessageType.DG_LIST_UPDATE:
                    if (message.Payload is DgListUpdatePayload dgListPayload)
                    {
                        // The unavailable flag is set before the list is applied, because
                        // ApplyDelayedGamesList refreshes the UI, which can read it.
                        // BeginTchatReadSync returns early when it already started, so queueing it
                        // again is harmless.
                        IsDelayedGamesListUnavailable = dgListPayload.Unavailable;
                        ApplyDelayedGamesList(dgListPayload.DgList);
                        if (supportsTchatReadSync && !tchatReadSyncReady)
                        {
                            EnqueueUiAction(BeginTchatReadSync);
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad DgListUpdatePayload");
                    }

                    break;
                case MessageType.BACKUP_DG_ERROR:
                    if (message.Payload is ErrorMessagePayload backupDgErrorMessagePayload)
                    {
                        BackupDgErrorMessageReceivedUiUpdate(backupDgErrorMessagePayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ErrorMessagePayload");
                    }

                    break;
                case MessageType.MATCH_ID_UPDATE:
                    if (message.Payload is MatchIdPayload matchIdPayload)
                    {
                        // The match id may arrive after the room join, so the UI is told
                        // separately.
                        MatchId = matchIdPayload.MatchId;
                        MatchIdMessageReceivedUiUpdate();
                    }
                    else
                    {
                        throw new Exception($"Bad MatchIdPayload");
                    }

                    break;
                case MessageType.DG_SETTINGS:
                    OnlineSettingsRetrieved(message);
                    break;
                case MessageType.STARTING_PLAYER_ID:
                    StartingPlayerRetrieved(message);
                    break;
                case MessageType.STARTING_PLAYER_CANT_BE_UPDATED:
                    StartingPlayerCantBeUpdatedMessageReceivedUiUpdate();
                    break;
                // GO_TO_NEXT_DG_ROUND and GAME_DG_ENDED share a payload type; the boolean argument
                // decides whether the round advances or the game ends.
                case MessageType.GO_TO_NEXT_DG_ROUND:
                    if (message.Payload is GoToNextDgClassicRoundPayload roundEndedPayload)
                    {
                        DelayedRoundReceived(roundEndedPayload, false);
                    }
                    else
                    {
                        throw new Exception($"Bad GoToNextDgClassicRoundPayload");
                    }

                    break;
                case MessageType.GAME_DG_ENDED:
                    if (message.Payload is GoToNextDgClassicRoundPayload gameEndedPayload)
                    {
                        DelayedRoundReceived(gameEndedPayload, true);
                    }
                    else
                    {
                        throw new Exception($"Bad GoToNextDgClassicRoundPayload");
                    }

                    break;
                case MessageType.DRAWN_LETTERS:
                    if (message.Payload is ClassicDrawnLettersPayload drawnLettersPayload)
                    {
                        lock (GameRoomPlayers)
                        {
                            lock (GameStateChangeLock)
                            {
                                // Drawn letters are accepted only for the round currently being
                                // played; a message for any other round throws.
                                if (drawnLettersPayload.RoundNum == CurrentPlayedRoundNum)
                                {
                                    DrawnLettersReceived(drawnLettersPayload.PlayerId, drawnLettersPayload.HandLetters);
                                }
                                else
                                {
                                    throw new Exception($"Bad RoundNum");
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicDrawnLettersPayload");
                    }

                    break;
                case MessageType.CLASSIC_ROUND_ENDED_INFO:
                    if (message.Payload is ClassicRoundEndedPayload roundEndedPayload2)
                    {
                        RoundEndedInfoReceived(roundEndedPayload2);
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicRoundEndedPayload");
                    }

                    break;
                case MessageType.CANCEL_PREVIOUS_ROUND:
                    if (message.Payload is RoundNumPayload cancelRoundPayload)
                    {
                        CancelPreviousRoundReceived(cancelRoundPayload.RoundNum);
                    }
                    else
                    {
                        throw new Exception($"Bad RoundNumPayload");
                    }

                    break;
                case MessageType.CONTEST_TIME_ENDED_INFO:
                    if (message.Payload is ClassicContestResultPayload contestPayload)
                    {
                        lock (GameRoomPlayers)
                        {
                            lock (GameStateChangeLock)
                            {
                                // The contest result concerns the round just played: with
                                // CurrentPlayedRoundNum 7, only RoundNum 6 is accepted and its
                                // result must already be stored.
                                var previousRoundNum = contestPayload.RoundNum;
                                if (previousRoundNum == CurrentPlayedRoundNum - 1)
                                {
                                    lock (RoundsResults)
                                    {
                                        if (RoundsResults.ContainsKey(previousRoundNum))
                                        {
                                            var roundResult = RoundsResults[previousRoundNum];
                                            roundResult.ContestState = (contestPayload.Contested)
                                                ? Utils.ContestState.CONTESTED
                                                : Utils.ContestState.NOT_CONTESTED;
                                            // A contested round whose word was invalid gives its
                                            // player back the hand that round started with, using
                                            // a copy so the round result keeps its own object.
                                            if (contestPayload.Contested && roundResult.IsInvalid)
                                            {
                                                PlayersHandLetters[roundResult.PlayerId] = new HandLetters(roundResult.HandLetters);
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception($"RoundsResults should contain previousRoundNum");
                                        }
                                    }

                                    ContestResultMessageReceivedUiUpdate();
                                }
                                else
                                {
                                    throw new Exception($"Bad RoundNum");
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicContestResultPayload");
                    }

                    break;
                case MessageType.ADDITIONAL_MINUTE_INFO:
                    if (message.Payload is AdditionalMinuteInfoPayload addMinutePayload)
                    {
                        lock (GameRoomPlayers)
                        {
                            lock (GameStateChangeLock)
                            {
                                if (addMinutePayload.RoundNum == CurrentPlayedRoundNum)
                                {
                                    var playerId = addMinutePayload.PlayerId;
                                    // The flag is set only for another player's minute; a local
                                    // trigger already set it in TriggerAdditionalMinute. The UI is
                                    // told in both cases.
                                    if (!playerId.Equals(PlayerId))
                                    {
                                        AdditionalMinuteCurrentlyTriggered = true;
                                    }

                                    AdditionalMinuteInfoMessageReceivedUiUpdate(playerId);
                                }
                                else
                                {
                                    throw new Exception($"Bad RoundNum");
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad AdditionalMinuteInfoPayload");
                    }

                    break;
                case MessageType.ASK_START_NEW_GAME:
                    if (message.Payload is AskCancelAdjournOrNewGamePayload askStartNewGamePayload)
                    {
                        AskNewGameMessageReceivedUiUpdate(askStartNewGamePayload.PlayerId);
                    }
                    else
                    {
                        throw new Exception($"Bad AskCancelAdjournOrNewGamePayload");
                    }

                    break;
                case MessageType.DECLINE_NEW_GAME:
                    if (message.Payload is DeclineCancelAdjournOrNewGamePayload declineNewGamePayload)
                    {
                        DeclineNewGameMessageReceivedUiUpdate(declineNewGamePayload.PlayerId);
                    }
                    else
                    {
                        throw new Exception($"Bad DeclineCancelAdjournOrNewGamePayload");
                    }

                    break;
                case MessageType.ASK_CANCEL_GAME:
                    if (message.Payload is AskCancelAdjournOrNewGamePayload askCancelGamePayload)
                    {
                        // The UI shows the asking player's full name, looked up from the id,
                        // including through the licencie fallback in GetOnlinePlayerFromId.
                        var opponentName = GetOnlinePlayerFromId(askCancelGamePayload.PlayerId).CompleteName;
                        AskCancelGameMessageReceivedUiUpdate(opponentName);
                    }
                    else
                    {
                        throw new Exception($"Bad AskCancelAdjournOrNewGamePayload");
                    }

                    break;
                case MessageType.ASK_CANCEL_DG:
                    if (message.Payload is MatchIdAndPlayerIdPayload askCancelDgPayload)
                    {
                        var matchId = askCancelDgPayload.MatchId;
                        // The match must already be known; the indexer throws for an unknown id.
                        // The second UI argument tells whether the request concerns the match open
                        // now.
                        var dgInfo = DelayedGamesInfo[matchId];
                        dgInfo.State = MatchState.WAIT_FOR_CANCEL;
                        dgInfo.PlayerIdAskingForCancel = askCancelDgPayload.PlayerId;

                        AskCancelDgMessageReceivedUiUpdate(dgInfo, MatchId == matchId);
                    }
                    else
                    {
                        throw new Exception($"Bad MatchIdAndPlayerIdPayload");
                    }

                    break;
                case MessageType.DG_CANCELED:
                    if (message.Payload is MatchIdPayload dgCanceledPayload)
                    {
                        DelayedGamesInfo[dgCanceledPayload.MatchId].Cancel();
                        DgCanceledMessageReceivedUiUpdate(dgCanceledPayload.MatchId);
                    }
                    else
                    {
                        throw new Exception($"Bad MatchIdPayload");
                    }

                    break;
                case MessageType.DECLINE_CANCEL_DG:
                    if (message.Payload is MatchIdAndPlayerIdPayload declineCancelDgPayload)
                    {
                        // A declined cancel clears the local request on both sides: no asking
                        // seat, no pending future state, and the match is back to IN_PROGRESS with
                        // no asker.
                        PlayerAskingForCancelIndex = -1;
                        var matchId = declineCancelDgPayload.MatchId;
                        AskingGameFutureState = AskingOnlineGameFutureState.NONE;
                        DelayedGamesInfo[matchId].State = MatchState.IN_PROGRESS;
                        DelayedGamesInfo[matchId].PlayerIdAskingForCancel = null;
                        DeclineCancelDgMessageReceivedUiUpdate(MatchId == matchId,
                            declineCancelDgPayload.PlayerId);
                    }
                    else
                    {
                        throw new Exception($"Bad MatchIdAndPlayerIdPayload");
                    }

                    break;
                case MessageType.DECLINE_CANCEL_GAME:
                    if (message.Payload is DeclineCancelAdjournOrNewGamePayload declineCancelGamePayload)
                    {
                        DeclineCancelGameMessageReceivedUiUpdate(declineCancelGamePayload.PlayerId);
                    }
                    else
                    {
                        throw new Exception($"Bad DeclineCancelAdjournOrNewGamePayload");
                    }

                    break;
                case MessageType.ASK_ADJOURN_GAME:
                    if (message.Payload is AskCancelAdjournOrNewGamePayload askAdjournGamePayload)
                    {
                        AskAdjournGameMessageReceivedUiUpdate(askAdjournGamePayload.PlayerId);
                    }
                    else
                    {
                        throw new Exception($"Bad AskCancelAdjournOrNewGamePayload");
                    }

                    break;
                case MessageType.DECLINE_ADJOURN_GAME:
                    if (message.Payload is DeclineCancelAdjournOrNewGamePayload declineAdjournGamePayload)
                    {
                        DeclineAdjournGameMessageReceivedUiUpdate(declineAdjournGamePayload.PlayerId);
                    }
                    else
                    {
                        throw new Exception($"Bad DeclineCancelAdjournOrNewGamePayload");
                    }

                    break;
                case MessageType.ADJOURN_GAME:
                    // No payload is checked for an adjournment; the flag stays set until a new
                    // game starts, a room join restores it, or the game is reset.
                    IsGameAdjourned = true;
                    AdjournGameMessageReceivedUiUpdate();
                    break;
                case MessageType.PAUSE_GAME:
                    // The payload is only type-checked. Both pause and resume hooks are empty in
                    // this class.
                    if (message.Payload is GameRoomIdPayload _)
                    {
                        PauseGameMessageReceivedUiUpdate();
                    }
                    else
                    {
                        throw new Exception($"Bad GameRoomIdPayload");
                    }

                    break;
                case MessageType.RESUME_GAME:
                    if (message.Payload is GameRoomIdPayload _2)
                    {
                        ResumeGameMessageReceivedUiUpdate();
                    }
                    else
                    {
                        throw new Exception($"Bad GameRoomIdPayload");
                    }

                    break;
                case MessageType.MODIFY_PLAYER_TIME:
                    if (message.Payload is ModifyPlayerTimePayload modifyPlayerTimePayload)
                    {
                        // Seconds are converted to milliseconds inside ModifyPlayerTimeReceived.
                        ModifyPlayerTimeReceived(modifyPlayerTimePayload.PlayerId, modifyPlayerTimePayload.Seconds);
                    }
                    else
                    {
                        throw new Exception($"Bad ModifyPlayerTimePayload");
                    }

                    break;
                case MessageType.PLAYERS_RANKING:
                    if (message.Payload is PlayersRankingPayload playersRankingPayload)
                    {
                        PlayersRankingMessageReceivedUiUpdate(playersRankingPayload.Ranking, playersRankingPayload.IsTopRanking, playersRankingPayload.AskerPlayerId, playersRankingPayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad PlayersRankingPayload");
                    }

                    break;
                case MessageType.PLAYERS_RANKING_ERROR:
                    if (message.Payload is ErrorMessagePayload playersRankingErrorPayload)
                    {
                        PlayersRankingErrorMessageReceivedUiUpdate(playersRankingErrorPayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ErrorMessagePayload");
                    }

                    break;
                case MessageType.ELO_UPDATE:
                    if (message.Payload is EloUpdatePayload eloUpdatePayload)
                    {
                        // ELO_UPDATE sets current ratings on known players, while ELO_EVOL_UPDATE
                        // replaces the table of rating changes.
                        EloUpdated(eloUpdatePayload.PlayersElo);
                    }
                    else
                    {
                        throw new Exception($"Bad EloUpdatePayload");
                    }

                    break;
                case MessageType.ELO_EVOL_UPDATE:
                    if (message.Payload is EloUpdatePayload eloEvolUpdatePayload)
                    {
                        EloEvolUpdated(eloEvolUpdatePayload.PlayersElo);
                    }
                    else
                    {
                        throw new Exception($"Bad EloUpdatePayload");
                    }

                    break;
                case MessageType.ACCEPT_DG_ERROR:
                    if (message.Payload is ErrorMessagePayload acceptDgErrorMessagePayload)
                    {
                        AcceptDgErrorMessageReceivedUiUpdate(acceptDgErrorMessagePayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ErrorMessagePayload");
                    }

                    break;
                case MessageType.NEW_GAME_STARTS_SOON:
                    NewGameStartsSoonMessageReceivedUiUpdate();
                    break;
                case MessageType.CAN_BE_DG_OPPONENT:
                    if (message.Payload is OnlinePlayerPayload<ClassicOnlinePlayer> canBeDgOpponentPayload)
                    {
                        CanBeDgOpponentMessageReceivedUiUpdate(canBeDgOpponentPayload.Player);
                    }
                    else
                    {
                        throw new Exception($"Bad OnlinePlayerPayload");
                    }

                    break;
                case MessageType.CHOOSE_DG_OPPONENT_ERROR:
                    if (message.Payload is ErrorMessagePayload chooseDgOpponentErrorPayload)
                    {
                        ChooseDgOpponentErrorMessageReceivedUiUpdate(chooseDgOpponentErrorPayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ErrorMessagePayload");
                    }

                    break;
                case MessageType.JOIN_DG_ROOM_SUCCESS:
                    if (message.Payload is JoinClassicDgRoomPayload joinDgRoomPayload)
                    {
                        StartupPerformanceTracker.Mark("match_room_join_response_received");
                        JoinRoomSuccess(joinDgRoomPayload);
                    }
                    else
                    {
                        throw new Exception($"Bad JoinClassicDgRoomPayload");
                    }

                    break;
                case MessageType.MATCHMAKING_GAME_FINDING_ERROR:
                    if (message.Payload is ErrorMessagePayload matchmakingGameFindingErrorPayload)
                    {
                        MatchmakingGameFindingErrorMessageReceivedUiUpdate(matchmakingGameFindingErrorPayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ErrorMessagePayload");
                    }

                    break;
                case MessageType.MATCHMAKING_GAME_FOUND:
                    if (message.Payload is DgInfoPayload matchmakingGameDgInfoPayload)
                    {
                        // The found match is added to the list before the UI is told its id; an id
                        // already in the list throws.
                        AddNewDgInfoGame(matchmakingGameDgInfoPayload);
                        MatchmakingGameFoundMessageReceivedUiUpdate(matchmakingGameDgInfoPayload.DgInfo.MatchId);
                    }
                    else
                    {
                        throw new Exception($"Bad DgInfoPayload");
                    }

                    break;
                case MessageType.MATCHMAKING_GAME_TYPES_FOUND:
                    if (message.Payload is MatchmakingGameSettingsListPayload matchmakingGameTypesFoundPayload)
                    {
                        MatchmakingGameTypesFoundMessageReceivedUiUpdate(matchmakingGameTypesFoundPayload.MatchmakingGameSettingsList);
                    }
                    else
                    {
                        throw new Exception($"Bad GlobalGameSettingsListPayload");
                    }

                    break;
                case MessageType.NO_MATCHMAKING_GAME_TYPE_FOUND:
                    if (message.Payload is MatchmakingGameTypePayload noMatchmakingGameTypePayload)
                    {
                        NoMatchmakingGameTypeFoundMessageReceivedUiUpdate(noMatchmakingGameTypePayload.GameType);
                    }
                    else
                    {
                        throw new Exception($"Bad MatchmakingGameTypePayload");
                    }

                    break;
                case MessageType.INVITE_TO_PLAY_DG:
                    if (message.Payload is ClassicPlayerAndDgInfoPayload dgInviteContent)
                    {
                        var newMatchId = dgInviteContent.DgInfo.MatchId;
                        // The invitation's match is added first so the UI can look it up; an id
                        // already in the list throws.
                        var added = DelayedGamesInfo.TryAdd(newMatchId, dgInviteContent.DgInfo);
                        if (!added)
                        {
                            throw new Exception($"DG was not added to DelayedGamesInfo");
                        }

                        InvitationDgReceivedMessageReceivedUiUpdate(dgInviteContent.DgInfo, dgInviteContent.Player);
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicPlayerAndDgInfoPayload");
                    }

                    break;
                case MessageType.DG_CREATED_UPDATE:
                    if (message.Payload is DgInfoPayload dgCreatedNotificationPayload)
                    {
                        AddNewDgInfoGame(dgCreatedNotificationPayload);
                        UpdateDgMessageReceivedUiUpdate();
                    }
                    else
                    {
                        throw new Exception($"Bad DgInfoPayload");
                    }

                    break;
                case MessageType.TCHAT_BACKUP:
                    if (message.Payload is TchatBackupPayload tchatBackupPayload)
                    {
                        // The backup is ignored unless it belongs to the match currently open.
                        TryLoadTchat(tchatBackupPayload.MatchId, tchatBackupPayload.TchatLines);
                    }
                    else
                    {
                        throw new Exception($"Bad DgDeclinedPayload");
                    }

                    break;
                case MessageType.INVITATION_DG_DECLINED:
                    if (message.Payload is InvitationDgDeclinedPayload invitationDgDeclinedPayload)
                    {
                        // The declined match leaves the list entirely; the removed summary is
                        // still passed to the UI, with whether it is the open match and whether
                        // this client sent the invitation.
                        var removedSuccessfully =
                            DelayedGamesInfo.TryRemove(invitationDgDeclinedPayload.MatchId, out var removedDgInfo);
                        if (!removedSuccessfully)
                        {
                            throw new Exception($"DG was not removed from DelayedGamesInfo");
                        }

                        var isInMatch = MatchId == invitationDgDeclinedPayload.MatchId;
                        InvitationDgDeclinedMessageReceivedUiUpdate(removedDgInfo, isInMatch, invitationDgDeclinedPayload.ToInviter);
                    }
                    else
                    {
                        throw new Exception($"Bad DgDeclinedPayload");
                    }

                    break;
                case MessageType.INVITATION_DG_ACCEPTED:
                    if (message.Payload is MatchIdPayload invitationDgAcceptedPayload)
                    {
                        if (DelayedGamesInfo.TryGetValue(invitationDgAcceptedPayload.MatchId, out var dgInfo))
                        {
                            dgInfo.State = MatchState.IN_PROGRESS;

                            // When DidIStart(Id) is false this client counts as the inviter and
                            // joins the backup game; the UI gets the same flag.
                            var amIInviter = !dgInfo.DidIStart(Id);
                            if (amIInviter)
                            {
                                JoinBackupGame(dgInfo.MatchId, true);
                            }

                            var isInMatch = MatchId == dgInfo.MatchId;
                            InvitationDgAcceptedMessageReceivedUiUpdate(dgInfo, isInMatch, amIInviter);
                        }
                        else
                        {
                            throw new Exception($"DelayedGamesInfo should contain match ID");
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad DgDeclinedPayload");
                    }

                    break;
                case MessageType.UPDATE_OUT_OF_ROOM_NEXT_ROUND_DG_INFO:
                    if (message.Payload is ClassicDgUpdatePayload dgUpdatePayload)
                    {
                        // Turn and score changes for delayed games played elsewhere go through
                        // UpdateNextRoundDisconnectedDgInfo, which may store them while the list
                        // is loading.
                        UpdateNextRoundDisconnectedDgInfo(dgUpdatePayload);
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicDgUpdatePayload");
                    }

                    break;
                case MessageType.UPDATE_MATCHMAKING_PAIRING_DG_INFO:
                    if (message.Payload is ClassicMatchmakingDgUpdatePayload matchmakingDgUpdatePayload)
                    {
                        UpdateMatchmakingDgInfo(matchmakingDgUpdatePayload);
                    }
                    else
                    {
                        throw new Exception($"Bad ClassicMatchmakingDgUpdatePayload");
                    }

                    break;
                case MessageType.REMIND_TO_PLAY_DG:
                    if (message.Payload is MatchIdPayload remindToPlayDgPayload)
                    {
                        RemindToPlayDg(remindToPlayDgPayload.MatchId);
                    }
                    else
                    {
                        throw new Exception($"Bad MatchIdPayload");
                    }
                    break;
                case MessageType.CAN_MAKE_OPP_ABANDON_DG:
                    if (message.Payload is MatchIdPayload canMakeOppAbandon)
                    {
                        CanMakeOpponentAbandonDg(canMakeOppAbandon.MatchId);
                    }
                    else
                    {
                        throw new Exception($"Bad MatchIdPayload");
                    }

                    break;
                case MessageType.PLAYERS_LIST_REQUEST_RESPONSE:
                    if (message.Payload is PlayersListRequestResponsePayload playersListRequest)
                    {
                        PlayersListResponseMessageReceivedUiUpdate(playersListRequest.Players);
                    }
                    else
                    {
                        throw new Exception($"Bad PlayersListRequestResponsePayload");
                    }
                    break;
                case MessageType.ROOM_ERROR:
                    if (message.Payload is ErrorMessagePayload roomErrorPayload)
                    {
                        RoomErrorMessageReceivedUiUpdate(roomErrorPayload.ErrorMessage);
                    }
                    else
                    {
                        throw new Exception($"Bad ErrorMessagePayload");
                    }
                    break;
                default:
                    // All message types not handled above, including the generic room and chat
                    // ones, are handled by the base client.
                    base.MessageReceived(srcSocket, message);
                    break;
            }
        }

        /// <summary>
        /// Both transitions are worked out against the previous IsRennetoServerInMaintenance before
        /// it is overwritten: previous false and payload true means it turned on; previous true and
        /// payload false means it turned off.
        /// </summary>
        protected override void MaintenanceMessageReceived(MaintenanceStateChangePayload payload)
        {
            base.MaintenanceMessageReceived(payload);

            var isMaintenanceTurnedOn = !IsRennetoServerInMaintenance && payload.IsFfscServerInMaintenance;
            var isMaintenanceTurnedOff = IsRennetoServerInMaintenance && !payload.IsFfscServerInMaintenance;
            IsMatchEnabled = payload.IsMatchEnabled;
            IsRankedMatchEnabled = payload.IsRankedMatchEnabled;
            IsRennetoServerInMaintenance = payload.IsFfscServerInMaintenance;

            // Only an adjournment of the room this client is in sets the local flag.
            if (payload.AdjournedRoomId is not null && payload.AdjournedRoomId == GameRoomId)
            {
                IsGameAdjourned = true;
            }

            // When maintenance ends and the list had been reported unavailable, the list is marked
            // as loading so the UI shows that state until DG_LIST_UPDATE applies a new list.
            if (isMaintenanceTurnedOff && IsDelayedGamesListUnavailable)
            {
                IsDelayedGamesListLoading = true;
                UpdateDgMessageReceivedUiUpdate();
            }

            MaintenanceStateChangeMessageReceivedUiUpdate(isMaintenanceTurnedOn);
        }

        /// <summary>
        /// For the player whose turn it is, StartRoundTimeMs moves earlier by the amount: 30
        /// seconds gives 30000 ms and a start tick of 100000 becomes 70000. For anyone else the
        /// change goes to the previous round, whose player must be that same player: its TimeMs
        /// grows by 30000 and their left time drops by 30000. The UI gets the offset only in the
        /// first case, 0 otherwise.
        /// </summary>
        private void ModifyPlayerTimeReceived(string playerId, int seconds)
        {
            var msTimeToAdd = seconds * 1000;

            if (IsTurnToPlay(playerId))
            {
                StartRoundTimeMs -= msTimeToAdd;
            }
            else
            {
                lock (RoundsResults)
                {
                    var roundResult = RoundsResults[CurrentPlayedRoundNum - 1];
                    AssertTool.AssertIsTrue(roundResult.PlayerId.Equals(playerId));
                    roundResult.TimeMs += msTimeToAdd;
                }

                UpdateLeftTimeMs(playerId, msTimeToAdd);
            }

            ModifyPlayerTimeReceivedUiUpdate(IsTurnToPlay(playerId) ? msTimeToAdd : 0);
        }

        /// <summary>
        /// Overridable so clients without a game UI can react differently; the default queues the
        /// call on the UI.
        /// </summary>
        protected virtual void ModifyPlayerTimeReceivedUiUpdate(int msOffset)
        {
            EnqueueUiAction(() => { OnlineUiManager.ModifyPlayerTimeReceived(msOffset); });
        }

        /// <summary>
        /// Ignored before the first round (round 0) or when the payload is for another room.
        /// Otherwise the payload must be exactly one round ahead: with CurrentPlayedRoundNum 4,
        /// RoundNum 5 stores the result under round 4, then either moves to the next round or ends
        /// the game.
        /// </summary>
        private void DelayedRoundReceived(GoToNextDgClassicRoundPayload payload, bool isGameEnded)
        {
            lock (GameRoomPlayers)
            {
                lock (GameStateChangeLock)
                {
                    if (CurrentPlayedRoundNum == 0 || payload.GameRoomId != GameRoomId)
                    {
                        return;
                    }

                    if (payload.RoundNum == CurrentPlayedRoundNum + 1)
                    {
                        RoundEndedInfoReceived(payload);
                        if (isGameEnded)
                        {
                            GameEndedReceived(payload, null);
                        }
                        else
                        {
                            GoToNextRoundReceived(payload, null);
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad RoundNum");
                    }
                }
            }
        }

        /// <summary>
        /// The delayed-game overload records the result under RoundNum - 1 with zero time, no time
        /// expiry and no invalid words; without chrono UpdateLeftTimeMs would not change anything
        /// anyway.
        /// </summary>
        private void RoundEndedInfoReceived(GoToNextDgClassicRoundPayload roundEndedPayload)
        {
            RoundEndedInfoReceived(
                roundEndedPayload.RoundNum - 1,
                roundEndedPayload.RoundResultPlayerId,
                roundEndedPayload.RoundResultWord,
                roundEndedPayload.RoundResultForfeitPlayerIds,
                0,
                roundEndedPayload.GetHandLetters(GameSettings.PulledLettersNumber),
                roundEndedPayload.RoundResultLettersOnBoardYetIndices,
                false,
                roundEndedPayload.LettersToSwitch,
                null);
        }

        /// <summary>
        /// The live-game overload takes the round number, time spent, time expiry and invalid words
        /// as sent by the server.
        /// </summary>
        private void RoundEndedInfoReceived(ClassicRoundEndedPayload roundEndedPayload)
        {
            RoundEndedInfoReceived(
                roundEndedPayload.RoundNum,
                roundEndedPayload.PlayerId,
                roundEndedPayload.Word,
                roundEndedPayload.ForfeitPlayerIds,
                roundEndedPayload.TimeMs,
                roundEndedPayload.GetHandLetters(GameSettings.PulledLettersNumber),
                roundEndedPayload.LettersOnBoardYetIndices,
                roundEndedPayload.HasTimeExpired,
                roundEndedPayload.LettersToSwitch,
                roundEndedPayload.InvalidWords);
        }

        /// <summary>
        /// Shared by both payload kinds. The round number must equal the round being played;
        /// otherwise it throws. It closes the previous contest window, records the result, updates
        /// the player's hand and, in live games, raises the round-ended notification.
        /// </summary>
        private void RoundEndedInfoReceived(int roundNum, string playerId, OnlineWord word,
            IEnumerable<string> forfeitPlayerIds, int timeMs,
            HandLetters handLetters, List<int> lettersOnBoardYetIndices, bool hasTimeExpired,
            IEnumerable<char> lettersToSwitch, List<string> invalidWords)
        {
            lock (GameRoomPlayers)
            {
                lock (GameStateChangeLock)
                {
                    if (roundNum == CurrentPlayedRoundNum)
                    {
                        RunUiAction(() => { OnlineUiManager.ResetPlayerTime(); });

                        // A round still open to contest when the next result arrives is closed as
                        // not contested.
                        HandleEndRoundContestStuff(roundNum - 1);

                        if (IsSpectatingOrWaitingForNewGame)
                        {
                            UpdateSpecBestWord(playerId, word);
                            ResetSpecCurrentWord(playerId);
                        }

                        // Another player's time is deducted here. Time for this client's own
                        // rounds is deducted through EndMyRound instead, except when a forfeit
                        // leaves a single playing player, where it is deducted here as well.
                        if (!playerId.Equals(PlayerId) ||
                            (forfeitPlayerIds.Any() && GetPlayingPlayersNumber() == 1))
                        {
                            UpdateLeftTimeMs(playerId, timeMs);
                        }

                        // With manual contests the new result opens a contest window; otherwise it
                        // is final at once. The extra-minute flag of the round is copied in before
                        // it is reset below.
                        var roundResult = new ClassicRoundResult(playerId,
                            null,
                            word,
                            handLetters,
                            lettersOnBoardYetIndices,
                            lettersToSwitch,
                            timeMs,
                            invalidWords,
                            IsContestManual ? Utils.ContestState.CAN_BE_CONTESTED : Utils.ContestState.NOT_CONTESTED,
                            AdditionalMinuteCurrentlyTriggered,
                            hasTimeExpired,
                            forfeitPlayerIds);

                        AdditionalMinuteCurrentlyTriggered = false;
                        lock (RoundsResults)
                        {
                            // A result already stored for this round throws, so the same round
                            // cannot be recorded twice.
                            if (!RoundsResults.ContainsKey(roundNum))
                            {
                                var added = RoundsResults.TryAdd(CurrentPlayedRoundNum, roundResult);
                                if (!added)
                                {
                                    throw new Exception($"Round result was not added in RoundsResults");
                                }
                            }
                            else
                            {
                                throw new Exception($"Round result should not be stored yet");
                            }
                        }

                        // The remaining hand is a copy of the round's starting hand with the used
                        // letters taken out and the rest compacted left; the round result keeps
                        // the full starting hand.
                        var remainingHandLetters = new HandLetters(handLetters);
                        RemoveUsedHandLetters(remainingHandLetters, roundResult);
                        PlayersHandLetters[playerId] = remainingHandLetters;

                        // Delayed games skip this notification; DelayedRoundReceived moves the
                        // game on itself right after this call.
                        if (!IsDelayedGame)
                        {
                            RoundEndedMessageReceived();
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad RoundNum");
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the last round: its result is removed, the round counter goes back by one, the
        /// player gets back their starting hand and the turn, the clock restarts and the time spent
        /// is returned. Only the round just before the current one can be cancelled; any other
        /// number throws.
        /// </summary>
        private void CancelPreviousRoundReceived(int roundNum)
        {
            lock (GameRoomPlayers)
            {
                lock (GameStateChangeLock)
                {
                    if (roundNum == CurrentPlayedRoundNum - 1)
                    {
                        RunUiAction(() => { OnlineUiManager.ResetPlayerTime(); });

                        var currentRoundNum = CurrentPlayedRoundNum - 1;
                        lock (RoundsResults)
                        {
                            var removedSuccessfully = RoundsResults.TryRemove(currentRoundNum, out var removedRoundResults);
                            if (!removedSuccessfully)
                            {
                                throw new Exception($"Round was not removed from RoundsResults");
                            }

                            CurrentPlayedRoundNum--;

                            PlayersHandLetters[removedRoundResults.PlayerId] = new HandLetters(removedRoundResults.HandLetters);
                            PlayerTurn = removedRoundResults.PlayerId;

                            // After removal the new last result may open its contest window again,
                            // if contests are manual and its word was validated and not rightly
                            // contested.
                            if (RoundsResults.Any())
                            {
                                var lastVisibleResult = RoundsResults[CurrentPlayedRoundNum - 1];
                                if (IsContestManual && lastVisibleResult.HasWordBeenValidated && !lastVisibleResult.HasBeenRightlyContested)
                                {
                                    lastVisibleResult.ContestState = Utils.ContestState.CAN_BE_CONTESTED;
                                }
                            }

                            // Spectators see the undone word, so every player's spectated word
                            // values are reset.
                            if (IsSpectatingOrWaitingForNewGame)
                            {
                                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                                {
                                    TryGetAddSpecPlayerInfo(playerInfo.Id).ResetWordValues();
                                }
                            }

                            StartRoundTimeMs = StopwatchUtils.CurrentTickTimeMillis();

                            // Passing the negative time gives the time back: with TimeMs 42000, a
                            // left time of 258000 becomes 300000.
                            UpdateLeftTimeMs(PlayerTurn, -removedRoundResults.TimeMs);

                            StartPlayerCountdown(PlayerTurn);

                            CancelPreviousRoundMessageReceivedUiUpdate(removedRoundResults);
                        }
                    }
                    else
                    {
                        throw new Exception($"Bad RoundNum");
                    }
                }
            }
        }

        /// <summary>
        /// After the base connection logic, non-bot clients schedule a notification join on the UI
        /// dispatcher.
        /// </summary>
        protected override void ConnectPlayer(IEnumerable<ClassicOnlinePlayer> players, string liveMatchInProgressRoomId, bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance, string infoMessage)
        {
            base.ConnectPlayer(players, liveMatchInProgressRoomId, isMatchEnabled, isRankedMatchEnabled, isRennetoServerInMaintenance, infoMessage);
            StartupPerformanceTracker.Mark("game_server_connected");

            if (!OnlineBotHelper.IsBot(PlayerId))
            {
                UiDispatcher.Enqueue(TryJoinMatchFromNotification);
            }
        }

        /// <summary>
        /// Waits while a stored account is still being validated. The notification info is read
        /// once and then cleared, so the same notification is not joined twice.
        /// </summary>
        public void TryJoinMatchFromNotification()
        {
            if (ConnectorManager.Connector.IsStoredAccountValidationPending)
            {
                return;
            }

            var notifInfo = Platforms.PlatformDependant.Get().MatchIdNotificationInfo;
            if (notifInfo is not null)
            {
                TryJoinMatchFromNotification(notifInfo.first, notifInfo.second);
                Platforms.PlatformDependant.Get().MatchIdNotificationInfo = null;
            }
        }

        /// <summary>
        /// Acts only when the notification targets this player and the client is either outside any
        /// match or in a different delayed match. Rank comes from the known summary and is false
        /// when the match is not in the list.
        /// </summary>
        private void TryJoinMatchFromNotification(string playerId, int matchId)
        {
            if (playerId.Equals(PlayerId) && (MatchId is null || (IsDelayedGame && MatchId != matchId)))
            {
                var isRanked = DelayedGamesInfo.TryGetValue(matchId, out var dgInfo) && dgInfo.IsRanked;
                if (IsNotificationFastPath)
                {
                    StartupPerformanceTracker.Mark("notification_fast_path_confirmed");
                    OnlineUiManager?.PreloadGameSceneForNotification();
                }
                StartupPerformanceTracker.Mark("notification_match_requested");
                CommonUiManager.TryRetrieveMatch(matchId, isRanked, true);
            }
        }

        /// <summary>
        /// Throws when the match id is already in the list, so the same creation message cannot add
        /// a game twice.
        /// </summary>
        private void AddNewDgInfoGame(DgInfoPayload dgInfoPayload)
        {
            var matchIdToAdd = dgInfoPayload.DgInfo.MatchId;
            var added = DelayedGamesInfo.TryAdd(matchIdToAdd, dgInfoPayload.DgInfo);
            if (!added)
            {
                throw new Exception($"DG was not added to DelayedGamesInfo");
            }
        }

        /// <summary>
        /// Runs at most once per server session. It starts a 5 second fallback timer, then sends an
        /// initial sync holding the read marks cached locally, as JSON mapping match ids to
        /// timestamp strings. The server answers with DG_TCHAT_READ_STATE.
        /// </summary>
        private void BeginTchatReadSync()
        {
            if (!supportsTchatReadSync || tchatReadSyncStarted)
            {
                return;
            }

            tchatReadSyncStarted = true;
            var generation = tchatReadSyncGeneration;
            // The timer callback compares the captured generation with the current one, so a timer
            // from an earlier connection does nothing. If no read state has arrived by then,
            // fallback mode lets unread badges be computed from local data.
            ThreadTool.Delay(5_000, () =>
            {
                EnqueueUiAction(() =>
                {
                    if (generation != tchatReadSyncGeneration || !supportsTchatReadSync || tchatReadSyncReady)
                    {
                        return;
                    }

                    tchatReadSyncFallback = true;
                    UpdateDgMessageReceivedUiUpdate();
                });
            });

            // An empty or missing cache sends an empty set of reads, still marked as the initial
            // sync.
            var reads = new Dictionary<int, DateTime>();
            var cachedReads = PlayerPrefsTool.GetString("match_tchat_read_key", "");
            if (!string.IsNullOrEmpty(cachedReads))
            {
                var stored = JsonConvert.DeserializeObject<Dictionary<int, string>>(cachedReads);
                if (stored is not null)
                {
                    foreach (var match in stored)
                    {
                        reads[match.Key] = DateTools.ParseTchatTimestamp(match.Value);
                    }
                }
            }

            AddMessageToQueue(new Message(MessageType.DG_TCHAT_READ_SYNC, PlayerId,
                new DgTchatReadSyncPayload { Initialize = true, Reads = reads }));
        }

        /// <summary>
        /// Server reads are merged entry by entry, keeping the later time, and the baseline is
        /// replaced. Then the client is marked ready, held-back reads are flushed and the list is
        /// refreshed.
        /// </summary>
        private void ApplyTchatReadState(DgTchatReadStatePayload state)
        {
            if (!supportsTchatReadSync)
            {
                return;
            }

            // True when read sync was not yet ready before this call, so the chat backup redraw
            // below happens only on the first state received while a match is open.
            var wasReady = !tchatReadSyncReady;
            serverTchatReadBaseline = state.Baseline;
            if (state.Reads is not null)
            {
                foreach (var read in state.Reads)
                {
                    if (!serverTchatReads.TryGetValue(read.Key, out var currentRead) || read.Value > currentRead)
                    {
                        serverTchatReads[read.Key] = read.Value;
                    }
                }
            }

            tchatReadSyncReady = true;
            FlushTchatReads();
            UpdateDgMessageReceivedUiUpdate();
            if (wasReady && MatchId is > 0)
            {
                TchatBackupReceivedUiUpdate();
            }
        }

        /// <summary>
        /// Returns the later of the locally cached read and the server read, which is the server
        /// entry or else the baseline. Local 10:00 and server 10:05 give 10:05. With no server
        /// entry and no baseline the local time is used; with neither, null.
        /// </summary>
        private DateTime? GetEffectiveTchatRead(int matchId)
        {
            var cachedRead = GetLastReadTchatTimestamp(matchId);
            var authoritativeRead = serverTchatReads.TryGetValue(matchId, out var serverRead)
                ? (DateTime?)serverRead
                : serverTchatReadBaseline;
            return authoritativeRead.HasValue && (!cachedRead.HasValue || authoritativeRead.Value > cachedRead.Value)
                ? authoritativeRead
                : cachedRead;
        }

        /// <summary>
        /// Keeps the latest time per match. Before read sync is ready the read stays pending until
        /// ApplyTchatReadState flushes it. After that, one flush is scheduled a second later so
        /// several reads travel in one message.
        /// </summary>
        private void QueueTchatRead(int matchId, DateTime timestamp)
        {
            if (!supportsTchatReadSync)
            {
                return;
            }

            if (!pendingTchatReads.TryGetValue(matchId, out var pending) || timestamp > pending)
            {
                pendingTchatReads[matchId] = timestamp;
            }

            if (!tchatReadSyncReady || tchatReadFlushScheduled)
            {
                return;
            }

            tchatReadFlushScheduled = true;
            ThreadTool.Delay(1_000, () =>
            {
                EnqueueUiAction(FlushTchatReads);
            });
        }

        /// <summary>
        /// The scheduled flag is cleared first, even on early return, so a later read can schedule
        /// a new flush. The pending set is copied and emptied before sending, so reads queued
        /// meanwhile wait for the next flush.
        /// </summary>
        private void FlushTchatReads()
        {
            tchatReadFlushScheduled = false;
            if (!supportsTchatReadSync || !tchatReadSyncReady || pendingTchatReads.Count == 0)
            {
                return;
            }

            var reads = new Dictionary<int, DateTime>(pendingTchatReads);
            pendingTchatReads.Clear();
            AddMessageToQueue(new Message(MessageType.DG_TCHAT_READ_SYNC, PlayerId,
                new DgTchatReadSyncPayload { Reads = reads }));
        }

        /// <summary>
        /// Ignores non-positive match ids and empty senders. For each sender only the latest
        /// timestamp is kept, so messages arriving out of order cannot move it back.
        /// </summary>
        private void RememberTchatMessage(int matchId, string senderId, DateTime timestamp)
        {
            if (matchId <= 0 || string.IsNullOrEmpty(senderId))
            {
                return;
            }

            LastTchatMessages.GetOrAdd(matchId, _ => new ConcurrentDictionary<string, DateTime>())
                .AddOrUpdate(senderId, timestamp, (_, previous) => timestamp > previous ? timestamp : previous);
        }

        /// <summary>
        /// Null info or empty id gives false. While sync is supported but neither ready nor in
        /// fallback, it also gives false. Otherwise any message time from another listed player
        /// later than the effective read time counts as unread, as does any such message when no
        /// read time exists. Example: read 10:00 and opponent's last message 10:02 gives true.
        /// </summary>
        public bool HasUnreadTchat(ClassicDgSimpleInfo info, string myId)
        {
            if (info is null || string.IsNullOrEmpty(myId))
            {
                return false;
            }

            if (supportsTchatReadSync && !tchatReadSyncReady && !tchatReadSyncFallback)
            {
                return false;
            }

            var read = GetEffectiveTchatRead(info.MatchId);
            // Server-provided last messages and live ones are combined; duplicate senders do not
            // matter because Any only needs one newer entry.
            IEnumerable<KeyValuePair<string, DateTime>> messages = info.TchatLastMessages ?? new Dictionary<string, DateTime>();
            if (LastTchatMessages.TryGetValue(info.MatchId, out var realtimeMessages))
            {
                messages = messages.Concat(realtimeMessages);
            }

            return messages.Any(entry =>
                entry.Key != myId &&
                info.Players.Contains(entry.Key) &&
                (!read.HasValue || entry.Value > read.Value));
        }

        /// <summary>
        /// Only messages that can be displayed count toward unread tracking for the open match; the
        /// list is refreshed after the base handling.
        /// </summary>
        protected override void TchatMessageReceivedUiUpdate(TchatMessage message)
        {
            if (MatchId is > 0 && message.CanBeDisplayed)
            {
                RememberTchatMessage(MatchId.Value, message.Sender.Id, message.DateTime);
            }

            base.TchatMessageReceivedUiUpdate(message);
            UpdateDgMessageReceivedUiUpdate();
        }

        /// <summary>
        /// Each backup line becomes a message, with display allowed by CanDisplayNewTchatMessage
        /// for its sender; only displayable lines are recorded for unread tracking.
        /// </summary>
        private void TryLoadTchat(int matchId, List<TchatLine> tchatLines)
        {
            if (MatchId == matchId)
            {
                foreach (var tchatLine in tchatLines)
                {
                    var tchatMessage = TchatMessage.BuildFromTchatLine(GetOnlinePlayerFromId(tchatLine.PlayerId), tchatLine.Text, tchatLine.Timestamp, CanDisplayNewTchatMessage(tchatLine.PlayerId));
                    TchatMessages.Enqueue(tchatMessage);
                    if (tchatMessage.CanBeDisplayed)
                    {
                        RememberTchatMessage(matchId, tchatLine.PlayerId, tchatMessage.DateTime);
                    }
                }

                TchatBackupReceivedUiUpdate();
                UpdateDgMessageReceivedUiUpdate();
            }
        }

        /// <summary>
        /// New match ids are added. Known ones keep their existing object and only take the new
        /// last-message summary when it is non-null. Stored turn updates are then replayed for
        /// matches now known, and the loading state ends.
        /// </summary>
        private void ApplyDelayedGamesList(IEnumerable<ClassicDgSimpleInfo> dgList)
        {
            foreach (var info in dgList)
            {
                if (!DelayedGamesInfo.TryAdd(info.MatchId, info) && info.TchatLastMessages is not null &&
                    DelayedGamesInfo.TryGetValue(info.MatchId, out var existing))
                {
                    existing.TchatLastMessages = info.TchatLastMessages;
                }
            }

            foreach (var update in PendingDelayedGameTurnUpdates.Values)
            {
                if (DelayedGamesInfo.ContainsKey(update.MatchId))
                {
                    UpdateDgInfo(update.MatchId, update.PlayerTurnIndex, update.Scores, update.State, update.ForfeitPlayerId);
                }
            }

            PendingDelayedGameTurnUpdates.Clear();
            IsDelayedGamesListLoading = false;
            UpdateDgMessageReceivedUiUpdate();
        }

        /// <summary>
        /// While the list is loading the update is stored, and an unknown match waits for the list
        /// instead of throwing. A known match is updated at once and the stored copy is replayed
        /// later. Outside loading, an unknown match throws.
        /// </summary>
        private void UpdateNextRoundDisconnectedDgInfo(ClassicDgUpdatePayload dgUpdatePayload)
        {
            var dgMatchId = dgUpdatePayload.MatchId;
            if (IsDelayedGamesListLoading)
            {
                PendingDelayedGameTurnUpdates[dgMatchId] = dgUpdatePayload;
                if (!DelayedGamesInfo.ContainsKey(dgMatchId))
                {
                    return;
                }
            }

            if (DelayedGamesInfo.ContainsKey(dgMatchId))
            {
                var oldDgInfo = DelayedGamesInfo[dgMatchId];
                // With TurnIndex 0 before and PlayerTurnIndex 1 in the payload the turn changed,
                // which gets the dedicated out-of-room notification instead of a plain list
                // refresh.
                var wasTurnChanged = oldDgInfo.TurnIndex != dgUpdatePayload.PlayerTurnIndex;
                // Only a move into ENDED counts, not an update to a game that was already ended.
                var wasEnded = oldDgInfo.State != MatchState.ENDED && dgUpdatePayload.State == MatchState.ENDED;

                var updatedDgInfo = UpdateDgInfo(dgUpdatePayload.MatchId, dgUpdatePayload.PlayerTurnIndex,
                    dgUpdatePayload.Scores, dgUpdatePayload.State, dgUpdatePayload.ForfeitPlayerId);

                if (wasTurnChanged || wasEnded)
                {
                    UpdateOutOfRoomNextRoundMessageReceivedUiUpdate(updatedDgInfo);
                }
                else
                {
                    UpdateDgMessageReceivedUiUpdate();
                }
            }
            else
            {
                throw new Exception($"DgList should contain match ID {dgMatchId}");
            }
        }

        /// <summary>
        /// Matchmaking updates also carry the paired opponent's id and name; no forfeit id is
        /// passed.
        /// </summary>
        private void UpdateMatchmakingDgInfo(ClassicMatchmakingDgUpdatePayload dgUpdatePayload)
        {
            var dgMatchId = dgUpdatePayload.MatchId;
            if (DelayedGamesInfo.ContainsKey(dgMatchId))
            {
                UpdateDgInfo(dgUpdatePayload.MatchId, dgUpdatePayload.PlayerTurnIndex,
                    dgUpdatePayload.Scores, dgUpdatePayload.State, null,
                    dgUpdatePayload.OpponentId, dgUpdatePayload.OpponentName);
                UpdateDgMessageReceivedUiUpdate();
            }
            else
            {
                throw new Exception($"DgList should contain match ID {dgMatchId}");
            }
        }

        /// <summary>
        /// Marks the known match for a reminder and tells the UI; an unknown match throws.
        /// </summary>
        private void RemindToPlayDg(int matchId)
        {
            if (DelayedGamesInfo.ContainsKey(matchId))
            {
                var dgInfo = DelayedGamesInfo[matchId];
                dgInfo.SetRemindToPlay();
                RemindToPlayDgMessageReceivedUiUpdate(dgInfo);
            }
            else
            {
                throw new Exception($"DgList should contain match ID {matchId}");
            }
        }

        /// <summary>
        /// Marks the known match so its opponent can be made to abandon and tells the UI; an
        /// unknown match throws.
        /// </summary>
        private void CanMakeOpponentAbandonDg(int matchId)
        {
            if (DelayedGamesInfo.ContainsKey(matchId))
            {
                var dgInfo = DelayedGamesInfo[matchId];
                dgInfo.SetCanForceOpponentAbandon();
                CanMakeOpponentAbandonDgMessageReceivedUiUpdate(dgInfo);
            }
            else
            {
                throw new Exception($"DgList should contain match ID {matchId}");
            }
        }

        /// <summary>
        /// Rebuilds the open delayed match's summary from live state: turn index from PlayerTurn,
        /// scores in seat order truncated to int, and a forfeit id taken from the first round
        /// result with a non-empty forfeit list that the enumeration meets.
        /// </summary>
        private void UpdateNextRoundConnectedDgInfo(MatchState? state = null)
        {
            AssertTool.AssertIsTrue(MatchId is not null);
            var dgMatchId = MatchId.Value;
            var playerTurnIndex = GetPlayerTurnIndex(PlayerTurn);
            var scores = PlayersPlayOrder.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value)
                .Select(playerId => (int)GetScore(playerId)).ToList();
            var forfeitPlayerId = RoundsResults.Values.Where(roundResult => roundResult.ForfeitPlayerIds.Any())
                .Select(roundResult => roundResult.ForfeitPlayerIds.FirstOrDefault()).FirstOrDefault();
            UpdateDgInfo(dgMatchId, playerTurnIndex, scores, state, forfeitPlayerId);
            UpdateDgMessageReceivedUiUpdate();
        }

        /// <summary>
        /// When no seat holds the id, FirstOrDefault yields a default pair and the result is 0, the
        /// same as the first seat.
        /// </summary>
        private int GetPlayerTurnIndex(string playerId)
        {
            return PlayersPlayOrder.FirstOrDefault(item => item.Value.Equals(playerId)).Key;
        }

        /// <summary>
        /// A null state turns a REMIND_TO_PLAY or CAN_FORCE_OPP_ABANDON match back to IN_PROGRESS,
        /// since new turn data arrived; other null states are passed on as null. The match must be
        /// in the list.
        /// </summary>
        private ClassicDgSimpleInfo UpdateDgInfo(int matchId, int playerTurnIndex, List<int> scores, MatchState? state = null,
            string forfeitPlayerId = null, string opponentId = null, string opponentName = null)
        {
            var dgInfo = DelayedGamesInfo[matchId];
            if (state is null)
            {
                if (dgInfo.State == MatchState.REMIND_TO_PLAY || dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON)
                {
                    state = MatchState.IN_PROGRESS;
                }
            }
            dgInfo.Update(playerTurnIndex, scores, state, forfeitPlayerId, opponentId, opponentName);
            return dgInfo;
        }

        /// <summary>
        /// Only players already in the persistent infos get their rating updated; other ids are
        /// ignored.
        /// </summary>
        private void EloUpdated(Dictionary<string, int> playersElo)
        {
            lock (PersistentGamePlayersInfos)
            {
                foreach (var playerElo in playersElo)
                {
                    if (PersistentGamePlayersInfos.ContainsKey(playerElo.Key))
                    {
                        PersistentGamePlayersInfos[playerElo.Key].Player.Elo = playerElo.Value;
                    }
                }
            }

            EloUpdatedMessageReceivedUiUpdate();
        }

        /// <summary>
        /// The whole table is replaced under its own lock, so readers never see old and new entries
        /// mixed by this method.
        /// </summary>
        private void EloEvolUpdated(Dictionary<string, int> playersElo)
        {
            lock (PlayersEloEvol)
            {
                PlayersEloEvol.Clear();
                foreach (var playerElo in playersElo)
                {
                    if (!PlayersEloEvol.TryAdd(playerElo.Key, playerElo.Value))
                    {
                        Logger.Log($"Player's rank evolution of {playerElo.Key} was not added to PlayersEloEvol");
                    }
                }
            }

            EloUpdatedMessageReceivedUiUpdate();
        }

        /// <summary>
        /// Overridable for clients that handle the starting player differently; a wrong payload
        /// type throws.
        /// </summary>
        protected virtual void StartingPlayerRetrieved(Message message)
        {
            if (message.Payload is ClassicChooseStartingPlayerPayload chooseStartingPlayerPayload)
            {
                StartingPlayerId = chooseStartingPlayerPayload.StartingPlayerId;
                StartingPlayerMessageReceivedUiUpdate();
            }
            else
            {
                throw new Exception($"Bad ClassicChooseStartingPlayerPayload");
            }
        }

        /// <summary>
        /// When a new result arrives and the previous round is still open to contest, it is closed
        /// as not contested and the UI contest timer stops.
        /// </summary>
        private void HandleEndRoundContestStuff(int previousRoundNum)
        {
            if (RoundsResults.ContainsKey(previousRoundNum))
            {
                var previousRoundResult = RoundsResults[previousRoundNum];
                if (previousRoundResult.CanBeContested)
                {
                    previousRoundResult.ContestState = Utils.ContestState.NOT_CONTESTED;
                    HandleEndRoundContestStuffUiUpdate();
                }
            }
        }

        /// <summary>
        /// The default implementation needs a GameUiManager; any other UI manager only logs an
        /// error.
        /// </summary>
        protected virtual void HandleEndRoundContestStuffUiUpdate()
        {
            EnqueueUiAction(() =>
            {
                if (OnlineUiManager is GameUiManager gameUiManager)
                {
                    gameUiManager.StopContestTimer();
                }
                else
                {
                    Logger.LogError($"HandleEndRoundContestStuffUiUpdate ERROR: OnlineGameUiManager should be GameUiManager");
                }
            });
        }

        /// <summary>
        /// The order matters: InitPlayersPlayOrder sets PlayerTurn, which StartPlayerCountdown then
        /// reads, and the per-game flags are reset before the base class starts the game.
        /// </summary>
        protected override void StartGame(ClassicStartGamePayload startGamePayload)
        {
            InitPlayersPlayOrder(startGamePayload.PersistentGamePlayersInfos);
            InitPlayersLeftTimeMs(startGamePayload);
            InitHandLetters(startGamePayload.GetPlayersHandLetters(GameSettings.PulledLettersNumber));
            AdditionalMinuteCurrentlyTriggered = false;
            IsGameEnded = false;
            IsReviewingFinishedGame = false;
            IsGameAdjourned = false;
            PlayersEloEvol.Clear();
            PlayerAbandonTryInfo = null;
            StartPlayerCountdown(PlayerTurn);
            base.StartGame(startGamePayload);
        }

        /// <summary>
        /// Delayed-game and matchmaking markers are dropped before the base class leaves the room.
        /// </summary>
        protected override void RoomLeft()
        {
            IsDelayedGame = false;
            MatchmakingGameType = null;
            InvitedDgPlayerId = null;
            base.RoomLeft();
        }

        /// <summary>
        /// Replaces every hand; a duplicate player id in the source throws.
        /// </summary>
        private void InitHandLetters(Dictionary<string, HandLetters> playersHandLetters)
        {
            PlayersHandLetters.Clear();
            foreach (var playerHandLetters in playersHandLetters)
            {
                if (!PlayersHandLetters.TryAdd(playerHandLetters.Key, playerHandLetters.Value))
                {
                    throw new Exception($"HandLetters was not added to PlayersHandLetters");
                }
            }
        }

        private void UpdateRoundEndedHandLetters(GoToNextClassicRoundPayload goToNextClassicRoundPayload)
        {
            UpdateRoundEndedHandLetters(goToNextClassicRoundPayload.PreviousPlayerTurn,
                goToNextClassicRoundPayload.GetHandLetters(GameSettings.PulledLettersNumber));
        }

        /// <summary>
        /// Stores a copy, so later changes to the received object do not reach the stored hand.
        /// </summary>
        private void UpdateRoundEndedHandLetters(string playerId, HandLetters handLetters)
        {
            PlayersHandLetters[playerId] = new HandLetters(handLetters);
        }

        /// <summary>
        /// Each player starts with PlayerTime seconds in milliseconds, so 600 gives 600000. Without
        /// chrono the table stays empty.
        /// </summary>
        private void InitPlayersLeftTimeMs(ClassicStartGamePayload startGamePayload)
        {
            PlayersLeftTimeMs.Clear();
            if (UseChrono)
            {
                foreach (var playerInfo in startGamePayload.PersistentGamePlayersInfos)
                {
                    var added = PlayersLeftTimeMs.TryAdd(playerInfo.Id, TimeSettings.PlayerTime * 1000);
                    if (!added)
                    {
                        throw new Exception($"Player was not added to PlayersLeftTimeMs");
                    }
                }
            }
        }

        /// <summary>
        /// Seats are numbered 0 to count - 1 in the order received, and the player in seat 0 takes
        /// the first turn.
        /// </summary>
        private void InitPlayersPlayOrder(IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> playersOrder)
        {
            PlayersPlayOrder.Clear();
            var playersOrderList = playersOrder.ToList();
            for (int i = 0; i < playersOrderList.Count; i++)
            {
                var added = PlayersPlayOrder.TryAdd(i, playersOrderList[i].Id);
                if (!added)
                {
                    throw new Exception($"Player was not added to PlayersPlayOrder");
                }
            }

            PlayerTurn = PlayersPlayOrder[0];
        }

        private void UpdateSpecBestWord(string playerId, OnlineWord bestWord)
        {
            TryGetAddSpecPlayerInfo(playerId).BestWord = bestWord;
        }

        /// <summary>
        /// The passed wasMyTurnToPlay is replaced with the value read before PlayerTurn is
        /// overwritten, so it reflects the player who just played.
        /// </summary>
        protected override void GameEndedReceived(GoToNextClassicRoundPayload gameEndedPayload, bool? wasMyTurnToPlay)
        {
            wasMyTurnToPlay = IsMyTurnToPlay;
            PlayerTurn = gameEndedPayload.PlayerTurn;
            UpdateRoundEndedHandLetters(gameEndedPayload);
            IsGameEnded = true;
            PlayerAbandonTryInfo = null;
            base.GameEndedReceived(gameEndedPayload, wasMyTurnToPlay);

            if (IsDelayedGame)
            {
                UpdateNextRoundConnectedDgInfo(MatchState.ENDED);
            }
        }

        /// <summary>
        /// wasMyTurnToPlay is read before PlayerTurn changes. The new turn's countdown starts
        /// before the base class advances the round, and delayed games then rebuild their list
        /// summary.
        /// </summary>
        protected override void GoToNextRoundReceived(GoToNextClassicRoundPayload goToNextRoundPayload,
            bool? wasMyTurnToPlay)
        {
            wasMyTurnToPlay = IsMyTurnToPlay;
            PlayerTurn = goToNextRoundPayload.PlayerTurn;
            IsServerWaitingForUsToBeReady = false;
            UpdateRoundEndedHandLetters(goToNextRoundPayload);
            StartPlayerCountdown(PlayerTurn);

            base.GoToNextRoundReceived(goToNextRoundPayload, wasMyTurnToPlay);

            if (IsDelayedGame)
            {
                UpdateNextRoundConnectedDgInfo();
            }

            TryIncreaseFreeGamesNum();
        }

        private void DrawnLettersReceived(string playerId, HandLetters handLetters)
        {
            UpdateRoundEndedHandLetters(playerId, handLetters);

            DrawnLettersReceivedUiUpdate(playerId);
        }

        /// <summary>
        /// Runs only when the round number is exactly 5 and free games are being played.
        /// </summary>
        protected virtual void TryIncreaseFreeGamesNum()
        {
            if (CurrentPlayedRoundNum == 5 && ConnectorManager.Connector.IsPlayingFreeGames)
            {
                AccountServerTask.RunNewFreeGameStartedTask();
            }
        }

        protected override void HandleTimeSettingsPayload(ClassicTimeSettingsPayload timeSettingsPayload)
        {
            TimeSettings = timeSettingsPayload.TimeSettings;
        }

        /// <summary>
        /// Clone-room joins skip the base chat handling, so chat messages are not loaded again.
        /// </summary>
        protected override void HandleJoinRoomTchatMessages(IJoinClassicRoomPayload joinRoomPayload)
        {
            if (!joinRoomPayload.GetMovedToCloneRoom())
            {
                base.HandleJoinRoomTchatMessages(joinRoomPayload);
            }
        }

        /// <summary>
        /// Restores a full game from the join payload. IsDelayedGame is set before UseChrono is
        /// read, since chrono depends on it. Elapsed times become start ticks: now 1000000 and
        /// 12000 ms spent give a start of 988000. The base class is called last, after this state
        /// is in place.
        /// </summary>
        protected override void HandleJoinRoomPayload(IJoinClassicRoomPayload joinRoomPayload)
        {
            MatchId = joinRoomPayload.MatchId;
            IsDelayedGame = joinRoomPayload.IsDelayedGame;
            Settings = joinRoomPayload.IsDelayedGame
                ? joinRoomPayload.GetClassicSettings<ClassicDgSettings>()
                : joinRoomPayload.GetClassicSettings<ClassicSettings>();

            if (UseChrono)
            {
                TimeSettings = joinRoomPayload.ClassicTimeSettings;
            }

            StartingPlayerId = joinRoomPayload.StartingPlayerId;
            RefreshPlayersPlayOrder(joinRoomPayload.PlayersPlayOrder);
            RefreshPlayersLeftTimeMs(joinRoomPayload.PlayersLeftTimeMs);
            StartRoundTimeMs = joinRoomPayload.RoundSpentTimeMs is null
                ? null
                : (long?)(StopwatchUtils.CurrentTickTimeMillis() - (long?)joinRoomPayload.RoundSpentTimeMs);
            WaitReconnectionStartTimeMs = joinRoomPayload.WaitReconnectionSpentTimeMs is null
                ? null
                : (long?)(StopwatchUtils.CurrentTickTimeMillis() - (long?)joinRoomPayload.WaitReconnectionSpentTimeMs);
            InitHandLetters(joinRoomPayload.GetPlayersHandLetters(GameSettings.PulledLettersNumber));
            AdditionalMinuteCurrentlyTriggered = joinRoomPayload.GetAdditionalMinuteCurrentlyTriggered();
            IsGameEnded = joinRoomPayload.IsGameEnded;
            // Clone rooms and finished games are both treated as review only.
            IsReviewingFinishedGame = joinRoomPayload.GetMovedToCloneRoom() || IsGameEnded;
            IsGameAdjourned = joinRoomPayload.GetIsGameAdjourned();
            PlayerTurn = joinRoomPayload.PlayerTurn;
            // True when the server still waits for this player's ready signal for the next round.
            IsServerWaitingForUsToBeReady = joinRoomPayload.WaitForPlayersNextRoundReadyIds.Contains(PlayerId);
            if (IsDelayedGame)
            {
                // Delayed-game joins are expected to carry the JoinClassicDgRoomPayload type here,
                // since the cast reads the cancelling seat.
                PlayerAskingForCancelIndex = ((JoinClassicDgRoomPayload)joinRoomPayload).CancellingPlayerIndex;
            }

            base.HandleJoinRoomPayload(joinRoomPayload);
        }

        protected override void UpdateChronoOptions(IJoinClassicRoomPayload joinRoomPayload)
        {
            if (UseChrono)
            {
                base.UpdateChronoOptions(joinRoomPayload);
            }
        }

        protected override void StartPlayerCountdown(string playerId)
        {
            if (UseChrono)
            {
                base.StartPlayerCountdown(playerId);
            }
        }

        protected override IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> GetPersistentGamePlayersInfos(IJoinClassicRoomPayload joinRoomPayload) 
            => joinRoomPayload.GetPersistentGamePlayersInfos();

        protected override List<ClassicRoundResult> GetRoundResults(IJoinClassicRoomPayload joinRoomPayload)
            => joinRoomPayload.GetRoundResults();

        /// <summary>
        /// The player counts as ready when the server is not waiting on them, the game is running
        /// and not ended, and a turn is set.
        /// </summary>
        protected override void RoomJoined(IJoinClassicRoomPayload joinRoomPayload)
        {
            base.RoomJoined(joinRoomPayload);

            var isReadyToPlay = !joinRoomPayload.WaitForPlayersNextRoundReadyIds.Contains(PlayerId) && IsGameInProgressAndNotEnded &&
                                PlayerTurn is not null;
            PlayerEnteredInGameRoomUiUpdate(GameRoomName, isReadyToPlay, joinRoomPayload.GetMovedToCloneRoom());
        }

        /// <summary>
        /// A null table leaves the dictionary empty; a duplicate player id throws.
        /// </summary>
        private void RefreshPlayersLeftTimeMs(Dictionary<string, int> playersLeftTimeMs)
        {
            PlayersLeftTimeMs.Clear();
            if (playersLeftTimeMs is not null)
            {
                foreach (var playerLeftTimeMs in playersLeftTimeMs)
                {
                    var added = PlayersLeftTimeMs.TryAdd(playerLeftTimeMs.Key, playerLeftTimeMs.Value);
                    if (!added)
                    {
                        throw new Exception($"playerLeftTimeMs was not added to PlayersLeftTimeMs");
                    }
                }
            }
        }

        /// <summary>
        /// A null list leaves no seats, so PlayerTurn and seat lookups then find nothing.
        /// </summary>
        private void RefreshPlayersPlayOrder(List<string> playersPlayOrder)
        {
            PlayersPlayOrder.Clear();
            if (playersPlayOrder is not null)
            {
                for (int i = 0; i < playersPlayOrder.Count; i++)
                {
                    var added = PlayersPlayOrder.TryAdd(i, playersPlayOrder[i]);
                    if (!added)
                    {
                        throw new Exception($"Player was not added to PlayersPlayOrder");
                    }
                }
            }
        }

        /// <summary>
        /// After the base accepts spectating, each player's best word from the payload is copied
        /// in.
        /// </summary>
        protected override void AcceptSpectate(ClassicSpecPlayersInfoPayload acceptSpectatePayload)
        {
            base.AcceptSpectate(acceptSpectatePayload);
            lock (SpecPlayersInfo)
            {
                foreach (var dicInfo in acceptSpectatePayload.SpecPlayersInfo)
                {
                    UpdateSpecBestWord(dicInfo.Key, dicInfo.Value.BestWord);
                }
            }
        }

        /// <summary>
        /// A player who becomes a spectator or waits for the next game no longer has a clock entry.
        /// </summary>
        protected override void PlayersStateUpdated(SpectateUpdateType spectateUpdateType)
        {
            base.PlayersStateUpdated(spectateUpdateType);
            if (spectateUpdateType == SpectateUpdateType.SWITCH_TO_SPECTATOR ||
                spectateUpdateType == SpectateUpdateType.SWITCH_TO_WAITING_FOR_NEW_GAME)
            {
                PlayersLeftTimeMs.TryRemove(PlayerId, out _);
            }
        }

        /// <summary>
        /// A null spectator table clears all spectator info; otherwise only the best words of
        /// listed players are updated and other entries stay as they are.
        /// </summary>
        protected override void JoinRoomHandleSpecInfo(IJoinClassicRoomPayload joinClassicRoomPayload)
        {
            lock (SpecPlayersInfo)
            {
                var roomSpecPlayersInfo = joinClassicRoomPayload.GetSpecPlayersInfo();
                if (roomSpecPlayersInfo is not null)
                {
                    foreach (var dicInfo in roomSpecPlayersInfo)
                    {
                        UpdateSpecBestWord(dicInfo.Key, dicInfo.Value.BestWord);
                    }
                }
                else
                {
                    SpecPlayersInfo.Clear();
                }
            }
        }

        /// <summary>
        /// The cast to delayed settings is reached only when IsDelayedGame is true, because the
        /// &amp;&amp; stops evaluation first.
        /// </summary>
        public bool IsMatchmakingGame => IsDelayedGame && ((ClassicDgSettings)Settings).IsMatchmaking;

        /// <summary>
        /// In a matchmaking game that still has a "virtual_mm" entry, the first incoming player id
        /// not yet known takes over that entry everywhere: persistent infos, hand letters, the same
        /// seat in the play order and, when needed, the turn. resetScores then tells the base class
        /// to recompute scores.
        /// </summary>
        protected override void UpdatePersistentGamePlayersInfos(IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> infos,
            ref string forfeitedPlayerId, ref bool somePlayerReconnected, ref bool resetScores)
        {
            if (IsMatchmakingGame && PersistentGamePlayersInfos.ContainsKey("virtual_mm"))
            {
                var newPlayerInfo = infos.FirstOrDefault(playerInfo => !PersistentGamePlayersInfos.ContainsKey(playerInfo.Id));

                if (newPlayerInfo is not null)
                {
                    var newPlayerId = newPlayerInfo.Id;
                    var removedPlayerInfoSuccessfully1 = PersistentGamePlayersInfos.TryRemove(
                        "virtual_mm",
                        out var removedPlayerInfo);
                    if (!removedPlayerInfoSuccessfully1)
                    {
                        throw new Exception($"Player was not removed from PersistentGamePlayersInfos");
                    }

                    var addedSuccessfully = PersistentGamePlayersInfos.TryAdd(newPlayerId, newPlayerInfo);
                    if (!addedSuccessfully)
                    {
                        throw new Exception($"Player was not added to PersistentGamePlayersInfos");
                    }

                    var removedPlayerHandLettersSuccessfully2 = PlayersHandLetters.TryRemove("virtual_mm",
                        out var removedHandLetters);
                    if (!removedPlayerHandLettersSuccessfully2)
                    {
                        throw new Exception($"HandLetters was not removed from PlayersHandLetters");
                    }

                    var addedToPlayerHandLettersSuccessfully3 = PlayersHandLetters.TryAdd(newPlayerId, removedHandLetters);
                    if (!addedToPlayerHandLettersSuccessfully3)
                    {
                        throw new Exception($"HandLetters was not added to PlayersHandLetters");
                    }

                    // The seat is searched by value because the play order maps seats to ids; if
                    // "virtual_mm" has no seat, it throws.
                    var virtualPlayerIndex = -1;
                    foreach (var kvp in PlayersPlayOrder)
                    {
                        if (kvp.Value.Equals("virtual_mm"))
                        {
                            virtualPlayerIndex = kvp.Key;
                            break;
                        }
                    }

                    if (virtualPlayerIndex == -1)
                    {
                        throw new Exception($"Virtual player should be in PlayersPlayOrder");
                    }

                    var removedPlayerPlayerOrder = PlayersPlayOrder.TryRemove(virtualPlayerIndex, out var foundPlayerId);
                    if (!removedPlayerPlayerOrder)
                    {
                        throw new Exception($"Player was not removed from PlayersPlayOrder");
                    }

                    var addedPlayerPlayOrder = PlayersPlayOrder.TryAdd(virtualPlayerIndex, newPlayerId);
                    if (!addedPlayerPlayOrder)
                    {
                        throw new Exception($"Player was not added to PlayersPlayOrder");
                    }

                    if (PlayerTurn.Equals("virtual_mm"))
                    {
                        PlayerTurn = newPlayerId;
                    }

                    resetScores = true;
                }
            }

            base.UpdatePersistentGamePlayersInfos(infos, ref forfeitedPlayerId, ref somePlayerReconnected, ref resetScores);
        }

        /// <summary>
        /// After the base forfeit handling, the forfeited player's hand is replaced by a new
        /// HandLetters built from PulledLettersNumber.
        /// </summary>
        protected override void PlayerJustForfeited(string forfeitedPlayerId)
        {
            base.PlayerJustForfeited(forfeitedPlayerId);
            PlayersHandLetters[forfeitedPlayerId] = new HandLetters(GameSettings.PulledLettersNumber);
        }

        /// <summary>
        /// The reconnection wait ends only once the game is running and nobody is disconnected any
        /// more.
        /// </summary>
        protected override void SomePlayerJustReconnected()
        {
            base.SomePlayerJustReconnected();
            if (IsGameInProgressAndNotEnded && !AreThereDisconnectedPlayers)
            {
                ResetPlayerReconnectTime();
            }
        }

        protected override ClassicSpecPlayerInfo CreateSpecPlayerInfo(string playerId)
        {
            return new ClassicSpecPlayerInfo(playerId);
        }

        /// <summary>
        /// Resetting the game state also stops any reconnection countdown.
        /// </summary>
        protected override void ResetGameState(int roundNum, long? startRoundTimeMs = null)
        {
            base.ResetGameState(roundNum, startRoundTimeMs);
            ResetPlayerReconnectTime();
        }

        /// <summary>
        /// Delayed games also get the round-ended UI, which needs wasMyTurnToPlay. A stored forced
        /// abandon is then sent again.
        /// </summary>
        protected override void GoToNextRoundMessageReceivedUiUpdateAction(bool? wasMyTurnToPlay, int currentPlayedRoundNum)
        {
            if (IsDelayedGame)
            {
                AssertTool.AssertNotNull(wasMyTurnToPlay);
                RunUiAction(() => { OnlineUiManager.RoundEndedMessageReceived(wasMyTurnToPlay.Value, currentPlayedRoundNum); });
            }

            base.GoToNextRoundMessageReceivedUiUpdateAction(wasMyTurnToPlay, currentPlayedRoundNum);
            if (PlayerAbandonTryInfo is not null)
            {
                TryAbandonGameDelayed();
            }
        }

        protected override void GameEndedMessageReceivedUiUpdateAction(bool? wasMyTurnToPlay, int currentPlayedRoundNum)
        {
            if (IsDelayedGame)
            {
                AssertTool.AssertNotNull(wasMyTurnToPlay);
                RunUiAction(() => { OnlineUiManager.RoundEndedMessageReceived(wasMyTurnToPlay.Value, currentPlayedRoundNum); });
            }
            base.GameEndedMessageReceivedUiUpdateAction(wasMyTurnToPlay, currentPlayedRoundNum);
        }

        protected virtual void PlayersListResponseMessageReceivedUiUpdate(IEnumerable<SimpleEloPlayer> players)
        {
            EnqueueUiAction(() => { OnlineUiManager.PlayersListResponseMessageReceived(players); });
        }

        protected virtual void RoomErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => { OnlineUiManager.RoomErrorMessageReceived(errorMessage); });
        }

        /// <summary>
        /// Remaining time of the player whose turn it is, with the same fallback as
        /// LeftTimeMsForPlayer.
        /// </summary>
        public int LeftTimeMsForCurrentPlayer
        {
            get => LeftTimeMsForPlayer(PlayerTurn);
        }

        /// <summary>
        /// Adds 60000 ms when the player's extra minute was triggered: 45000 left becomes 105000. A
        /// null id or a player without an entry gets the full PlayerTime in milliseconds.
        /// </summary>
        public int LeftTimeMsForPlayer(string playerId)
        {
            if (playerId is not null && PlayersLeftTimeMs.TryGetValue(playerId, out var leftTimeMs))
            {
                return leftTimeMs + (HasAdditionalMinuteBeenTriggered(playerId) ? 60_000 : 0);
            }

            return TimeSettings.PlayerTime * 1000;
        }

        /// <summary>
        /// Spectators joining during a reconnection wait show the countdown for the first
        /// disconnected player.
        /// </summary>
        public void TryStartSpecWaitReconnectionTimeCountdown()
        {
            if (IsSpectating && WaitReconnectionStartTimeMs is not null)
            {
                StartWaitReconnectionTimeCountdown(GetOnlinePlayerFromId(DisconnectedPlayersId[0]));
            }
        }

        /// <summary>
        /// Replaces the token source with a new one and starts the countdown without awaiting it;
        /// stopping it goes through ResetPlayerReconnectTime.
        /// </summary>
        protected void StartWaitReconnectionTimeCountdown(OnlinePlayer player)
        {
            ReconnectionTimeCancelToken = new CancellationTokenSource();
            var token = ReconnectionTimeCancelToken.Token;
            _ = RunReconnectionCountdownAsync(player, token);
        }

        /// <summary>
        /// The countdown shown never exceeds this many seconds.
        /// </summary>
        private const int ReconnectionTimeoutSeconds = 90;

        /// <summary>
        /// Checks every 50 ms but posts to the UI only when the whole second changes. When the
        /// count reaches zero or less it resets the wait and ends it for the player once, then
        /// returns. Cancellation ends the loop quietly; any other error is logged.
        /// </summary>
        private async Task RunReconnectionCountdownAsync(OnlinePlayer player, CancellationToken token)
        {
            try
            {
                if (WaitReconnectionStartTimeMs is null)
                {
                    Logger.Log("WaitReconnectionStartTimeMs is null");
                    return;
                }

                // Starting from int.MaxValue makes the first computed value differ, so the first
                // second is always posted.
                int lastLeftSeconds = int.MaxValue;

                while (!token.IsCancellationRequested)
                {
                    int leftSeconds = ComputeLeftReconnectionSeconds();
                    leftSeconds = Math.Min(ReconnectionTimeoutSeconds, leftSeconds);

                    if (leftSeconds != lastLeftSeconds)
                    {
                        lastLeftSeconds = leftSeconds;
                        if (leftSeconds > 0)
                        {
                            UiDispatcher.Enqueue(() => ReconnectionTimeUpdated(leftSeconds));
                        }
                        else
                        {
                            UiDispatcher.Enqueue(() =>
                            {
                                ResetPlayerReconnectTime();
                                ReconnectionTimeEnded(player);
                            });
                            return;
                        }
                    }

                    await Task.Delay(50, token);
                }
            }
            catch (OperationCanceledException)
            {
                // normal cancellation
            }
            catch (Exception ex)
            {
                Logger.LogError($"CLASSIC ERROR | Reconnection countdown crashed: {ex}");
            }
        }

        /// <summary>
        /// Rounds up the time left before the 90 second limit: start 10000 and now 25000 give 75;
        /// now 99950 gives 0.05, rounded up to 1.
        /// </summary>
        private int ComputeLeftReconnectionSeconds()
        {
            long start = WaitReconnectionStartTimeMs.Value;
            long now = StopwatchUtils.CurrentTickTimeMillis();

            return (int)Math.Ceiling((start + ReconnectionTimeoutSeconds * 1000L - now) / 1000d);
        }

        protected virtual void ReconnectionTimeUpdated(int leftSeconds)
        {
            RunUiAction(() => { OnlineUiManager.ReconnectionTimeUpdated(leftSeconds); });
        }

        protected virtual void ReconnectionTimeEnded(OnlinePlayer player)
        {
            RunUiAction(() => { OnlineUiManager.ReconnectionTimeEnded(player); });
        }

        /// <summary>
        /// Cancels, disposes and drops the token, and clears the start tick; with the tick cleared
        /// a later player departure can start a new wait.
        /// </summary>
        private void ResetPlayerReconnectTime()
        {
            ReconnectionTimeCancelToken?.Cancel();
            ReconnectionTimeCancelToken?.Dispose();
            ReconnectionTimeCancelToken = null;
            WaitReconnectionStartTimeMs = null;
        }

        /// <summary>
        /// Refreshes the delayed-game list area; many handlers call it after changing
        /// DelayedGamesInfo or chat state.
        /// </summary>
        protected virtual void UpdateDgMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => { OnlineUiManager.UpdateDgMessageReceived(); });
        }

        protected virtual void UpdateOutOfRoomNextRoundMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo)
        {
            EnqueueUiAction(() => { OnlineUiManager.UpdateOutOfRoomNextRoundMessageReceived(dgInfo); });
        }

        protected virtual void RemindToPlayDgMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo)
        {
            EnqueueUiAction(() => { OnlineUiManager.RemindToPlayDgMessageReceived(dgInfo); });
        }

        protected virtual void CanMakeOpponentAbandonDgMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo)
        {
            EnqueueUiAction(() => { OnlineUiManager.CanMakeOpponentAbandonDgMessageReceived(dgInfo); });
        }

        protected virtual void InvitationDgReceivedMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo,
            OnlinePlayer inviterPlayer)
        {
            EnqueueUiAction(() => { OnlineUiManager.InvitationDgMessageReceived(dgInfo, inviterPlayer); });
        }

        protected virtual void EloUpdatedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => { OnlineUiManager.EloUpdatedMessageReceived(); });
        }

        protected virtual void AcceptDgErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => { OnlineUiManager.AcceptDgErrorMessageReceived(errorMessage); });
        }

        protected virtual void CanBeDgOpponentMessageReceivedUiUpdate(ClassicOnlinePlayer player)
        {
            EnqueueUiAction(() => { OnlineUiManager.CanBeDgOpponentMessageReceived(player); });
        }

        /// <summary>
        /// The default implementation needs a GameUiManager; any other UI manager only logs an
        /// error.
        /// </summary>
        protected virtual void StartingPlayerMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() =>
            {
                if (OnlineUiManager is GameUiManager gameUiManager)
                {
                    gameUiManager.StartingPlayerRetrieved();
                }
                else
                {
                    Logger.LogError($"StartingPlayerMessageReceivedUiUpdate ERROR: OnlineGameUiManager should be GameUiManager");
                }
            });
        }

        protected virtual void StartingPlayerCantBeUpdatedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() =>
            {
                if (OnlineUiManager is GameUiManager gameUiManager)
                {
                    gameUiManager.StartingPlayerCantBeUpdated();
                }
                else
                {
                    Logger.LogError($"StartingPlayerCantBeUpdatedMessageReceivedUiUpdate ERROR: OnlineGameUiManager should be GameUiManager");
                }
            });
        }

        protected virtual void MatchIdMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => { OnlineUiManager.MatchIdMessageReceived(); });
        }

        protected virtual void BackupDgErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => { OnlineUiManager.BackupDgErrorMessageReceived(errorMessage); });
        }

        /// <summary>
        /// Delayed games do not announce players joining the room.
        /// </summary>
        protected override void NewRoomPlayerAddedMessageReceivedUiUpdate(OnlinePlayer player)
        {
            if (!IsDelayedGame)
            {
                base.NewRoomPlayerAddedMessageReceivedUiUpdate(player);
            }
        }

        /// <summary>
        /// Delayed games do nothing here. The passed flag is replaced: a wait starts only without a
        /// local server, in a running unadjourned game with no wait already running, and when the
        /// leaving player was playing.
        /// </summary>
        protected override void PlayerLeftRoomMessageReceivedUiUpdate(OnlinePlayer player, bool amINewRoomMaster, bool startWaitingReconnection = false)
        {
            if (IsDelayedGame)
            {
                return;
            }

            startWaitingReconnection = ConnectorManager.Connector.IsLocalServerNull
                                       && IsGameInProgressAndNotEnded && !IsGameAdjourned &&
                                       WaitReconnectionStartTimeMs is null && IsPlayerPlaying(player.Id);
            if (startWaitingReconnection)
            {
                HandleStartWaitingReconnection();
            }

            base.PlayerLeftRoomMessageReceivedUiUpdate(
                player,
                amINewRoomMaster,
                startWaitingReconnection
            );
        }

        /// <summary>
        /// Records the start tick read by the countdown and by spectators joining later.
        /// </summary>
        protected virtual void HandleStartWaitingReconnection()
        {
            WaitReconnectionStartTimeMs = StopwatchUtils.CurrentTickTimeMillis();
            Logger.Log("Init waiting for player reconnection time: " + WaitReconnectionStartTimeMs);
        }

        /// <summary>
        /// The countdown starts after the base UI handling, only when a wait was started for this
        /// departure.
        /// </summary>
        protected override void UiThreadPlayerLeftRoom(OnlinePlayer player, bool amINewRoomMaster, bool startWaitingReconnection)
        {
            base.UiThreadPlayerLeftRoom(player, amINewRoomMaster, startWaitingReconnection);
            if (startWaitingReconnection)
            {
                StartWaitReconnectionTimeCountdown(player);
            }
        }

        /// <summary>
        /// Clears the match, end and adjournment flags, Elo changes, pending abandon, seats and
        /// clocks, and any cancel request.
        /// </summary>
        protected override void ResetGame()
        {
            base.ResetGame();
            MatchId = null;
            IsGameEnded = false;
            IsReviewingFinishedGame = false;
            IsGameAdjourned = false;
            PlayersEloEvol.Clear();
            PlayerAbandonTryInfo = null;
            ResetPlayOrderAndTimesLeft();
            PlayerAskingForCancelIndex = -1;
            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
        }

        /// <summary>
        /// When the base finds no player, an id that is not a licencie yields a new
        /// ClassicOnlinePlayer built from fixed name values; a licencie is looked up in the
        /// licencies database.
        /// </summary>
        public override ClassicOnlinePlayer GetOnlinePlayerFromId(string playerId)
        {
            var player = base.GetOnlinePlayerFromId(playerId);
            if (player is null)
            {
                if (!OnlinePlayer.IsPlayerLicencie(playerId))
                {
                    return new ClassicOnlinePlayer("N", "L", playerId, null, null, null, null);
                }

                player = DatabaseTool.GetPlayerFromLicenciesDatabase(playerId, false);
            }

            return player;
        }

        /// <summary>
        /// Seats and clocks are cleared before the base leaves the room.
        /// </summary>
        public override void LeaveGameRoom()
        {
            ResetPlayOrderAndTimesLeft();
            base.LeaveGameRoom();
        }

        private void ResetPlayOrderAndTimesLeft()
        {
            PlayersPlayOrder.Clear();
            PlayersLeftTimeMs.Clear();
            PlayerTurn = null;
        }

        protected override ClassicBaseSettings GetSettingsFromSettingsPayload(ClassicBaseSettingsPayload settingsPayload)
        {
            return settingsPayload.Settings;
        }

        protected override void UpdateGameSettings(GameSettingsPayload gameSettingsPayload)
        {
            UpdateGameSettings(gameSettingsPayload.GameSettings, gameSettingsPayload.IsJokerGame,
                gameSettingsPayload.OdsNum);
        }

        /// <summary>
        /// Only an unexpected drop of a connected, current, online mobile client is handled here.
        /// In a game scene the delayed-game list is saved for recovery; in the menu a recovery flag
        /// is set. The base error handling runs in every case.
        /// </summary>
        protected override void ErrorWhileListeningMessages(Socket socket)
        {
            var wasMobileGameConnection = PlatformTool.IsMobile && !IsLocal && !IsBeingManuallyDestructed &&
                ConnectorManager.Connector.OnlineClient == this && IsConnected(PlayerId);
            if (wasMobileGameConnection && OnlineUiManager is GameUiManager)
            {
                ConnectorManager.Connector.StoreMobileDelayedGamesSnapshotForRecovery(DelayedGamesInfo.Values, Id);
            }
            else if (wasMobileGameConnection && OnlineUiManager is MenuUiManager)
            {
                ConnectorManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection = true;
            }

            base.ErrorWhileListeningMessages(socket);
        }

        /// <summary>
        /// Stops any reconnection countdown before the base reports the lost connection.
        /// </summary>
        protected override void ClientErrorWhileListeningMessagesUiUpdate(long disconnectedSessionVersion)
        {
            ResetPlayerReconnectTime();
            base.ClientErrorWhileListeningMessagesUiUpdate(disconnectedSessionVersion);
        }

        protected override void RoundEndedMessageReceivedUiUpdate(int currentRoundNum)
        {
            EnqueueUiAction(() => { OnlineUiManager.RoundEndedMessageReceived(IsMyTurnToPlay, currentRoundNum); });
        }

        /// <summary>
        /// Delayed games never send the ready-for-next-round message.
        /// </summary>
        protected override void TrySendReadyForNextRoundMessage()
        {
            if (!IsDelayedGame)
            {
                base.TrySendReadyForNextRoundMessage();
            }
        }

        /// <summary>
        /// The round number is read before the action is queued, so the UI gets the round the
        /// contest concerned even if the round moves on meanwhile.
        /// </summary>
        protected virtual void ContestResultMessageReceivedUiUpdate()
        {
            var previousRoundNum = CurrentPlayedRoundNum - 1;
            EnqueueUiAction(() => { OnlineUiManager.ContestResultMessageReceived(previousRoundNum); });
        }

        protected virtual void AdditionalMinuteInfoMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.AdditionalMinuteInfoMessageReceived(playerId); });
        }

        protected virtual void AskNewGameMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.AskNewGameMessageReceived(playerId); });
        }

        protected virtual void DeclineNewGameMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.DeclineNewGameMessageReceived(playerId); });
        }

        protected virtual void AskCancelGameMessageReceivedUiUpdate(string opponentName)
        {
            EnqueueUiAction(() => { OnlineUiManager.AskCancelGameMessageReceived(opponentName); });
        }

        protected virtual void AskCancelDgMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo, bool isInMatch)
        {
            EnqueueUiAction(() => { OnlineUiManager.AskCancelDgMessageReceived(dgInfo, isInMatch); });
        }

        protected virtual void DgCanceledMessageReceivedUiUpdate(int matchId)
        {
            EnqueueUiAction(() => { OnlineUiManager.DgCanceledMessageReceived(matchId); });
        }

        protected virtual void DeclineCancelGameMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.DeclineCancelGameMessageReceived(playerId); });
        }

        protected virtual void DeclineCancelDgMessageReceivedUiUpdate(bool isInMatch, string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.DeclineCancelDgMessageReceived(isInMatch, playerId); });
        }

        protected virtual void AskAdjournGameMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.AskAdjournGameMessageReceived(playerId); });
        }

        protected virtual void DeclineAdjournGameMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => { OnlineUiManager.DeclineAdjournGameMessageReceived(playerId); });
        }

        protected virtual void AdjournGameMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => { OnlineUiManager.AdjournGameMessageReceived(); });
        }

        /// <summary>
        /// Empty here; overrides can react to a pause.
        /// </summary>
        protected virtual void PauseGameMessageReceivedUiUpdate()
        {
        }

        /// <summary>
        /// Empty here; overrides can react to a resume.
        /// </summary>
        protected virtual void ResumeGameMessageReceivedUiUpdate()
        {
        }

        /// <summary>
        /// Goes through CommonUiManager rather than OnlineUiManager, unlike the other hooks here.
        /// </summary>
        protected virtual void PlayersRankingMessageReceivedUiUpdate(List<PlayerRank> playerRanks, bool isTopRanking, string askerPlayerId, string errorMessage)
        {
            EnqueueUiAction(() => { CommonUiManager.PlayersRankingMessageReceived(playerRanks, isTopRanking, askerPlayerId, errorMessage); });
        }

        protected virtual void PlayersRankingErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => { OnlineUiManager.PlayersRankingErrorMessageReceived(errorMessage); });
        }

        protected virtual void ChooseDgOpponentErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => { OnlineUiManager.ChooseDgOpponentErrorMessageReceived(errorMessage); });
        }

        protected virtual void MatchmakingGameTypesFoundMessageReceivedUiUpdate(IEnumerable<MatchmakingGameSettings> gamesSettings)
        {
            EnqueueUiAction(() => { OnlineUiManager.MatchmakingGameTypesFoundMessageReceived(gamesSettings); });
        }

        protected virtual void NoMatchmakingGameTypeFoundMessageReceivedUiUpdate(MatchmakingGameType gameType)
        {
            EnqueueUiAction(() => { OnlineUiManager.NoMatchmakingGameTypeFoundMessageReceived(gameType); });
        }

        protected virtual void MatchmakingGameFindingErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => { OnlineUiManager.MatchmakingGameFindingErrorMessageReceived(errorMessage); });
        }

        protected virtual void MatchmakingGameFoundMessageReceivedUiUpdate(int matchId)
        {
            EnqueueUiAction(() => { OnlineUiManager.MatchmakingGameFoundMessageReceived(matchId); });
        }

        protected virtual void NewGameStartsSoonMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => { OnlineUiManager.NewGameStartsSoonMessageReceived(); });
        }

        /// <summary>
        /// Only non-forfeit players who are not spectating or waiting send it, always with null
        /// hand letters and the current round number.
        /// </summary>
        public override void PlayerReadyForNextRound()
        {
            void ReadyForNextRoundAction(HandLetters handLetters)
            {
                var message = new Message(MessageType.READY_FOR_NEXT_ROUND, PlayerId,
                    new ClassicReadyForNextRoundPayload(GameRoomId, CurrentPlayedRoundNum, handLetters));
                AddMessageToQueue(message);
            }

            if (!AmIForfeit && !IsSpectatingOrWaitingForNewGame)
            {
                ReadyForNextRoundAction(null);
            }
        }

        /// <summary>
        /// Sends the hand for the current round, for this player, in the current room.
        /// </summary>
        private void SendDrawnLetters(HandLetters handLetters)
        {
            var message = new Message(MessageType.DRAWN_LETTERS, PlayerId,
                new ClassicDrawnLettersPayload(GameRoomId, PlayerId, CurrentPlayedRoundNum, handLetters));
            AddMessageToQueue(message);
        }

        public override void RequestStartNewGame()
        {
            var message = new Message(MessageType.ASK_START_NEW_GAME, PlayerId,
                new AskCancelAdjournOrNewGamePayload(GameRoomId, CurrentPlayedRoundNum, PlayerId));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Outside a room the UI creates a match with the given invitees. Inside a room only the
        /// first player in the array is invited, so an empty array throws.
        /// </summary>
        public override void InvitePlayerToPlay(params ClassicOnlinePlayer[] playersToInvite)
        {
            if (!IsInRoom)
            {
                RunUiAction(() => { OnlineUiManager.CreateMatch(this, 0, false, false, playersToInvite); });
            }
            else
            {
                var playerId = playersToInvite[0];
                var message = new Message(MessageType.INVITE_TO_PLAY, PlayerId, CreateOnlinePlayerPayload(playerId));
                AddMessageToQueue(message);
            }
        }

        protected override Payload CreateOnlinePlayerPayload(ClassicOnlinePlayer player)
        {
            return new OnlinePlayerPayload<ClassicOnlinePlayer>(player);
        }

        /// <summary>
        /// Training clients use training settings; online clients pick delayed or live stored
        /// settings from IsDelayedGame.
        /// </summary>
        protected override ClassicBaseSettings StoredSettings =>
            IsLocal
                ? ClassicSettings.StoredTrainingClassicSettings
                : (IsDelayedGame
                    ? ClassicDgSettings.StoredDgClassicSettings
                    : ClassicSettings.StoredClassicSettings);

        protected override MessageType GetSettingsMessageType()
        {
            return IsDelayedGame
                ? MessageType.DG_SETTINGS
                : base.GetSettingsMessageType();
        }

        /// <summary>
        /// The settings object must match the game kind, since each branch casts to its own
        /// settings type.
        /// </summary>
        protected override Payload CreateSettingsPayload(ClassicBaseSettings settings)
        {
            if (IsDelayedGame)
            {
                return new ClassicDgSettingsPayload(GameRoomId, (ClassicDgSettings)settings);
            }

            return new ClassicSettingsPayload(GameRoomId, (ClassicSettings)settings);
        }

        protected override GameSettingsPayload CreateGameSettingsPayload(GameSettings gameSettings, bool isJokerGame,
            int odsNum)
        {
            return new GameSettingsPayload(GameRoomId, gameSettings, isJokerGame, odsNum, false);
        }

        public override void TrySendSpecCurrentWord(OnlineWord word, SquareMove currentSquare)
        {
            base.TrySendSpecCurrentWord(word, currentSquare);
        }

        protected override BestWordPayload CreateBestWordUpdatePayload(OnlineWord word, int wordFoundTimeMs)
        {
            return new BestWordPayload(GameRoomId, CurrentPlayedRoundNum, word, PlayerId);
        }

        public ClassicContainer CurrentContainer => new(GameSettings, IsJokerGame, TimeSettings, OdsNum);

        /// <summary>
        /// For delayed games the first invited id is remembered before the base sends the request;
        /// other invitees are not stored here.
        /// </summary>
        public override void AskCreateRoom(
            string roomName,
            GameSettings gameSettings,
            bool isJokerGame,
            TimeSettings timeSettings,
            ChronoOptions chronoOptions,
            int odsNum,
            OnlineGameSettings settings,
            IEnumerable<IOnlinePlayer> playerToInviteIds,
            int botLevel = 0,
            bool isDelayedGame = false)
        {
            if (isDelayedGame && playerToInviteIds.Any())
            {
                InvitedDgPlayerId = playerToInviteIds.First().Id;
            }

            base.AskCreateRoom(
                roomName,
                gameSettings,
                isJokerGame,
                timeSettings,
                chronoOptions,
                odsNum,
                settings,
                playerToInviteIds,
                botLevel,
                isDelayedGame);
        }

        protected override MessageType GetCreateRoomMessageType(bool isDelayedGame)
        {
            return !isDelayedGame
                ? MessageType.CREATE_ROOM
                : MessageType.CREATE_DG_MATCH;
        }

        /// <summary>
        /// Delayed matches carry no room name, time settings, chrono options or bot level; live
        /// rooms carry all of them.
        /// </summary>
        protected override Payload CreateCreateRoomPayload(
            string roomName,
            GameSettings gameSettings,
            bool isJokerGame,
            ClassicTimeSettings timeSettings,
            ChronoOptions chronoOptions,
            int odsNum,
            ClassicBaseSettings settings,
            IEnumerable<ClassicOnlinePlayer> playerToInviteIds,
            int botLevel = 0,
            bool isDelayedGame = false)
        {
            if (isDelayedGame)
            {
                return new CreateClassicDgMatchPayload(
                    gameSettings,
                    isJokerGame,
                    odsNum,
                    (ClassicDgSettings)settings,
                    playerToInviteIds);
            }

            return new CreateClassicRoomPayload(
                roomName,
                gameSettings,
                isJokerGame,
                timeSettings,
                chronoOptions,
                odsNum,
                (ClassicSettings)settings,
                playerToInviteIds,
                botLevel);
        }

        /// <summary>
        /// The word must not be null. It is sent with the current round number, its board letter
        /// indices, the time spent and any invalid words.
        /// </summary>
        public void ValidateWord(NewWord word, int roundTimeMs, List<string> invalidWords = null)
        {
            AssertTool.AssertNotNull(word);
            var onlineWord = OnlineWord.BuildFromWord(word);
            var message = new Message(MessageType.VALIDATE_WORD, PlayerId,
                new ValidateClassicWordPayload(GameRoomId, CurrentPlayedRoundNum, onlineWord,
                    word.LettersOnBoardYetIndices, roundTimeMs, invalidWords));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Returns null when the player may enter a word, otherwise the first matching reason text,
        /// checked in order.
        /// </summary>
        public string CanEnterWord
        {
            get
            {
                if (!CanISeeMyLetters)
                {
                    return "Vous ne pouvez pas jouer tant que votre adversaire peut encore contester";
                }

                if (CanPlayerContest && HasMyCurrentRoundTimeExpired)
                {
                    return "Vous ne pouvez pas jouer car votre temps a expiré";
                }

                if (IsSpectatingOrWaitingForNewGame && SpecFollowedPlayerId is not null)
                {
                    return "Vous ne pouvez pas entrer de mot lorsque quelqu'un est sélectionné";
                }

                return null;
            }
        }

        /// <summary>
        /// Without chrono it is always false. It needs a GameUiManager to read the round end tick;
        /// with any other UI manager it logs and returns false.
        /// </summary>
        private bool HasMyCurrentRoundTimeExpired
        {
            get
            {
                if (!UseChrono)
                {
                    return false;
                }
                long roundEndTimeMs;
                if (OnlineUiManager is GameUiManager gm)
                {
                    roundEndTimeMs = gm.ComputeEndRoundTimeMs;
                }
                else
                {
                    Logger.LogError($"HasMyCurrentRoundTimeExpired ERROR: OnlineGameUiManager should be GameUiManager");
                    return false;
                }

                return (roundEndTimeMs - StopwatchUtils.CurrentTickTimeMillis()) < 0;
            }
        }

        public bool IsMyTurnToPlay => IsTurnToPlay(PlayerId);

        public bool IsTurnToPlay(string playerId) => playerId.Equals(PlayerTurn);

        /// <summary>
        /// Players see their own hand; spectators see the followed player's hand, or the hand of
        /// the player whose turn it is when nobody is followed.
        /// </summary>
        public HandLetters CurrentPersonalHandLetters
        {
            get
            {
                var handLettersIdToFind = !IsSpectatingOrWaitingForNewGame
                    ? PlayerId
                    : (SpecFollowedPlayerId ?? PlayerTurn);
                return GetCurrentHandLetters(handLettersIdToFind);
            }
        }

        /// <summary>
        /// A spectator follows the current player when following nobody or following exactly the
        /// player whose turn it is.
        /// </summary>
        public bool IsFollowingCurrentPlayer => IsSpectatingOrWaitingForNewGame &&
            (SpecFollowedPlayerId == null || SpecFollowedPlayerId.Equals(PlayerTurn));

        public HandLetters TryGetCurrentHandLetters(string playerId, HandLetters defaultValue = null)
        {
            if (!PlayersHandLetters.TryGetValue(playerId, out var handLetters))
            {
                return defaultValue;
            }

            return handLetters;
        }

        /// <summary>
        /// If the round at roundNum was played by this player, its starting hand is returned;
        /// otherwise the hand stored with the next round, else the current hand, always as a copy.
        /// With turns alternating A, B, A, B, asking B's hand at round 3 returns round 4's hand.
        /// Unknown rounds give defaultValue.
        /// </summary>
        public HandLetters TryGetHandLettersAtRoundNum(string playerId, int roundNum, HandLetters defaultValue = null)
        {
            if (RoundsResults.TryGetValue(roundNum, out var roundResult))
            {
                if (roundResult.PlayerId.Equals(playerId))
                {
                    return new HandLetters(roundResult.HandLetters);
                }

                if (RoundsResults.ContainsKey(roundNum + 1))
                {
                    return new HandLetters(RoundsResults[roundNum + 1].HandLetters);
                }

                return new HandLetters(GetCurrentHandLetters(playerId));
            }

            return defaultValue;
        }

        /// <summary>
        /// The indexer throws for a player without a hand entry.
        /// </summary>
        public HandLetters GetCurrentHandLetters(string playerId)
        {
            return PlayersHandLetters[playerId];
        }

        /// <summary>
        /// Takes the first player whose id differs from PlayerTurn.
        /// </summary>
        public HandLetters GetOtherPlayerHandLetters()
        {
            var otherPlayerId = PersistentGamePlayersInfos.FirstOrDefault(info => !info.Value.Player.PlayerId.Equals(PlayerTurn)).Value.Id;
            return GetCurrentHandLetters(otherPlayerId);
        }

        /// <summary>
        /// Takes the first player whose id differs from this client's PlayerId.
        /// </summary>
        private string OpponentPlayerId
        {
            get
            {
                return PersistentGamePlayersInfos.FirstOrDefault(info => !info.Value.Player.PlayerId.Equals(PlayerId)).Value.Id;
            }
        }

        private int AllPlayersHandLettersNumber
        {
            get => PlayersHandLetters.Sum(kvp => kvp.Value.LettersNumber);
        }

        /// <summary>
        /// Contests need manual contest mode and at least two playing players.
        /// </summary>
        private bool CanContest => IsContestManual && GetPlayingPlayersNumber() > 1;

        /// <summary>
        /// The contest window is open when the previous round's result exists and can still be
        /// contested.
        /// </summary>
        public bool IsContestTime => CanContest && RoundsResults.ContainsKey(CurrentPlayedRoundNum - 1) &&
                RoundsResults[CurrentPlayedRoundNum - 1].CanBeContested;

        public bool CanPlayerContest => IsContestTime && IsMyTurnToPlay;

        public bool CanPlayerContestAsSpec => IsContestTime && IsSpectatingOrWaitingForNewGame;

        public bool ShouldEnableContestButton => CanPlayerContest && IsPlayerPlaying(PlayerId);

        /// <summary>
        /// True when it is this player's turn and at least two players are still playing.
        /// </summary>
        public bool ShouldSkipRoundRequestingNewGame
        {
            get => IsMyTurnToPlay && GetPlayingPlayersNumber() > 1;
        }

        /// <summary>
        /// Collects the hands of playing players, leaving out this client's hand when exceptMe is
        /// true.
        /// </summary>
        public List<char> GetAllPlayersLetters(bool exceptMe)
        {
            var letters = new List<char>();
            foreach (var playerInfo in PersistentGamePlayersInfos.Values)
            {
                if (!exceptMe || !playerInfo.Id.Equals(PlayerId))
                {
                    if (playerInfo.IsPlaying)
                    {
                        letters.AddRange(PlayersHandLetters[playerInfo.Id].GetEnumerableLetters);
                    }
                }
            }

            return letters;
        }

        public int GetPlayingPlayersNumber()
        {
            return GetPlayingPlayersNumber(PersistentGamePlayersInfos);
        }

        public static int GetPlayingPlayersNumber(ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos)
        {
            return persistentGamePlayersInfos.Values.Count(player => player.IsPlaying);
        }

        /// <summary>
        /// True once any of this player's rounds ended with time expired.
        /// </summary>
        public bool HasMyTimeExpired
        {
            get { return RoundsResults.Values.Any(roundResult => roundResult.PlayerId.Equals(PlayerId) && roundResult.HasTimeExpired); }
        }

        /// <summary>
        /// Groups other players' results by player and requires each group to have an expired
        /// round. Players with no results do not count, and when every result belongs to this
        /// client the grouping is empty and All returns true. No results at all give false.
        /// </summary>
        public bool HasOtherPlayersTimeExpired
        {
            get
            {
                if (RoundsResults.Any())
                {
                    return RoundsResults.Values.Where(roundResult => !roundResult.PlayerId.Equals(PlayerId))
                        .GroupBy(roundResult => roundResult.PlayerId).All(playerRounds => playerRounds.Any(roundResult => roundResult.HasTimeExpired));
                }

                return false;
            }
        }

        /// <summary>
        /// True when exactly one playing player never had time expire in any round; it returns
        /// false as soon as a second such player is found.
        /// </summary>
        private bool OnlyOnePlayerStillHaveTime
        {
            get
            {
                var playersIdsThatHadTimeExpiredThisRound = RoundsResults.Values.Where(roundResult => roundResult.HasTimeExpired).Select(roundResult => roundResult.PlayerId).ToList();
                var hasPlayerWithTimeStillLeft = false;
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    if (playerInfo.IsPlaying && !playersIdsThatHadTimeExpiredThisRound.Contains(playerInfo.Id))
                    {
                        if (hasPlayerWithTimeStillLeft)
                        {
                            return false;
                        }
                        hasPlayerWithTimeStillLeft = true;
                    }
                }

                return hasPlayerWithTimeStillLeft;
            }
        }

        private int ComputeReliquatePointsToAdd(string playerId)
        {
            return ComputeStaticReliquatePointsToAdd(playerId, PlayersHandLetters, PersistentGamePlayersInfos);
        }

        /// <summary>
        /// Forfeited players and a player who won by forfeit get 0. Otherwise each non-forfeited
        /// player's hand points are subtracted for its owner and, only if some such hand is empty,
        /// added to everyone else. A empty and B holding 8 points: A gets +8 and B -8. Nobody
        /// empty, A holding 5 and B 8: A gets -5, B -8.
        /// </summary>
        private static int ComputeStaticReliquatePointsToAdd(string playerId, ConcurrentDictionary<string, HandLetters> playersHandLetters, 
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos)
        {
            var reliquatePointsToAdd = 0;
            if (!IsForfeit(playerId, persistentGamePlayersInfos) && !WonByForfeit(playerId, persistentGamePlayersInfos))
            {
                var playerHandLettersWithoutForfeitedPlayers = new Dictionary<string, HandLetters>();
                foreach (var kvpHandLetters in playersHandLetters)
                {
                    var playerHandLettersId = kvpHandLetters.Key;
                    if (!IsForfeit(playerHandLettersId, persistentGamePlayersInfos))
                    {
                        playerHandLettersWithoutForfeitedPlayers.Add(playerHandLettersId, playersHandLetters[playerHandLettersId]);
                    }
                }

                var hasSomePlayerRanOutOfLetters = playerHandLettersWithoutForfeitedPlayers.Any(kvp => kvp.Value is not null && kvp.Value.LettersNumber == 0);
                foreach (var kvpHandLetters in playerHandLettersWithoutForfeitedPlayers)
                {
                    var playerHandLettersId = kvpHandLetters.Key;
                    var handLetters = kvpHandLetters.Value;
                    if (handLetters is not null)
                    {
                        if (playerId.Equals(playerHandLettersId))
                        {
                            reliquatePointsToAdd -= handLetters.HandPoints;
                        }
                        else if (hasSomePlayerRanOutOfLetters)
                        {
                            reliquatePointsToAdd += handLetters.HandPoints;
                        }
                    }
                }
            }

            return reliquatePointsToAdd;
        }

        /// <summary>
        /// Empty outside a room; otherwise a label for the delayed or named room, with the match id
        /// when one is known.
        /// </summary>
        public override string WindowTitleMatchText
        {
            get
            {
                if (!IsInRoom) return "";
                return "Match " + (IsDelayedGame ? "en différé" : GameRoomName) + (MatchId is null ? "" : $" | {MatchId}");
            }
        }

        /// <summary>
        /// Sums round scores up to untilRoundNum, or all rounds when -1. The player on turn also
        /// gets AdditionalMinutePenaltyPoints added while their extra minute is active, and the
        /// end-of-game hand adjustment is added only for the final total of an ended game.
        /// </summary>
        public override float GetScore(string playerId, int untilRoundNum = -1)
        {
            float score = ComputeRoundResultsScore(playerId, Settings, RoundsResults, IsDelayedGame, untilRoundNum);
            if (IsTurnToPlay(playerId))
            {
                score += AdditionalMinuteCurrentlyTriggered ? AdditionalMinutePenaltyPoints : 0;
            }

            if (IsGameEnded && untilRoundNum == -1)
            {
                score += ComputeReliquatePointsToAdd(playerId);
            }

            return score;
        }

        /// <summary>
        /// Works on a snapshot taken under the lock, in ascending round order. Round keys of 0 or
        /// less are never counted.
        /// </summary>
        private static float ComputeRoundResultsScore(string playerId, ClassicBaseSettings settings, ConcurrentDictionary<int, ClassicRoundResult> roundResults, bool isDelayedGame, int untilRoundNum = -1)
        {
            KeyValuePair<int, ClassicRoundResult>[] roundResultsCopy;
            lock (roundResults)
            {
                roundResultsCopy = roundResults.ToArray();
            }

            var score = 0f;
            foreach (var roundResult in roundResultsCopy.OrderBy(entry => entry.Key))
            {
                if (roundResult.Key > 0 && (untilRoundNum < 0 || roundResult.Key <=  untilRoundNum))
                {
                    score += roundResult.Value.ComputeScore(playerId, settings, isDelayedGame);
                }
            }

            return score;
        }

        /// <summary>
        /// Static version for delayed games scored outside a live client: all rounds, plus the hand
        /// adjustment once the game ended.
        /// </summary>
        public static float ComputeStaticDgScore(
            string playerId, 
            ClassicDgSettings settings, 
            ConcurrentDictionary<int, ClassicRoundResult> roundResults,
            ConcurrentDictionary<string, HandLetters> playersHandLetters,
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos, 
            bool isGameEnded)
        {
            float score = ComputeRoundResultsScore(playerId, settings, roundResults, true);
            if (isGameEnded)
            {
                score += ComputeStaticReliquatePointsToAdd(playerId, playersHandLetters, persistentGamePlayersInfos);
            }
            
            return score;
        }

        public bool IsForfeit(string playerId)
        {
            return IsForfeit(playerId, PersistentGamePlayersInfos);
        }

        public static bool IsForfeit(string playerId, ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos)
        {
            return persistentGamePlayersInfos.ContainsKey(playerId) && persistentGamePlayersInfos[playerId].PlayerGameState == PlayerGameState.FORFEIT;
        }

        public bool AmIForfeit => IsForfeit(PlayerId);

        public bool WonByForfeit(string playerId)
        {
            return WonByForfeit(playerId, PersistentGamePlayersInfos);
        }

        /// <summary>
        /// Needs more than one player in total, exactly one still playing, and that player being
        /// the one asked about. Two players with the opponent forfeited gives true for the
        /// remaining one.
        /// </summary>
        public static bool WonByForfeit(string playerId, ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos)
        {
            return persistentGamePlayersInfos.Count > 1
                   && GetPlayingPlayersNumber(persistentGamePlayersInfos) == 1
                   && persistentGamePlayersInfos[playerId].IsPlaying;
        }

        /// <summary>
        /// Sum of the other non-forfeited players' hand points, or 0 when this player won by
        /// forfeit.
        /// </summary>
        public int GetOtherPlayersReliquatePoints(string playerId)
        {
            if (!WonByForfeit(playerId))
            {
                return PlayersHandLetters
                    .Where(handLetters => !playerId.Equals(handLetters.Key) && !IsForfeit(handLetters.Key))
                    .Sum(handLetters => handLetters.Value.HandPoints);
            }

            return 0;
        }

        public int GetMyScore => (int)GetScore(PlayerId);

        /// <summary>
        /// Players in ascending seat order, resolved to player objects.
        /// </summary>
        public IEnumerable<OnlinePlayer> GamePlayersSortedByTurnToPlay => PlayersPlayOrder.OrderBy(kvp => kvp.Key).Select(kvp => GetOnlinePlayerFromId(kvp.Value));

        /// <summary>
        /// Available only in live games with the option on, and only if this player has not
        /// triggered it yet in this game.
        /// </summary>
        public bool CanTriggerAdditionalMinute => IsAdditionalMinuteEnabled && !HasAdditionalMinuteBeenTriggered(PlayerId);

        public OnlinePlayer CurrentTurnOnlinePlayer => GetOnlinePlayerFromId(PlayerTurn);

        public bool CanISeeMyLetters => true;

        public int TotalRoundsNumber => RoundsResults.Count;

        /// <summary>
        /// Never shown in local, delayed or review games; otherwise shown to spectators or when no
        /// game is running.
        /// </summary>
        public bool ShouldShowSwitchToSpectateButton => !IsLocal && !IsDelayedGame && !IsReviewingFinishedGame &&
                                                        (IsSpectatingOrWaitingForNewGame || !IsGameInProgressAndNotEnded);

        /// <summary>
        /// Spectators cannot cancel; a delayed game also has to be in progress or in the reminder
        /// state.
        /// </summary>
        public bool CanCancelGame => IsGameInProgress && !IsSpectatingOrWaitingForNewGame &&
                       (!IsDelayedGame || IsDgInState(MatchState.IN_PROGRESS) || IsDgInState(MatchState.REMIND_TO_PLAY));

        /// <summary>
        /// True only in a running delayed game, for a player, while the match waits for
        /// cancellation and the summary's DidAskedForCancel check passes for this player with
        /// false.
        /// </summary>
        public bool CanReplyToDgCancellation
        {
            get
            {
                if (IsDelayedGame && IsGameInProgressAndNotEnded && !IsSpectatingOrWaitingForNewGame &&
                    MatchId is not null && DelayedGamesInfo.TryGetValue(MatchId.Value, out var dgInfo))
                {
                    return dgInfo.State == MatchState.WAIT_FOR_CANCEL &&
                        dgInfo.DidAskedForCancel(PlayerId, false);
                }

                return false;
            }
        }

        /// <summary>
        /// The player must have started the game, and a delayed game must be in progress, in the
        /// reminder state, or in the force-abandon state.
        /// </summary>
        public bool CanAbandonGame => IsGameInProgressAndNotEnded && !IsSpectatingOrWaitingForNewGame &&
            PersistentGamePlayersInfos[PlayerId].PlayerGameState == PlayerGameState.STARTED_GAME &&
            (!IsDelayedGame || IsDgInState(MatchState.IN_PROGRESS) || IsDgInState(MatchState.REMIND_TO_PLAY) || IsDgInState(MatchState.CAN_FORCE_OPP_ABANDON));

        /// <summary>
        /// Only in online live games, for a player who started the game and while it is running.
        /// </summary>
        public bool CanCancelPreviousRound => !IsLocal && IsGameInProgressAndNotEnded && !IsSpectatingOrWaitingForNewGame &&
                                              PersistentGamePlayersInfos[PlayerId].PlayerGameState ==
                                              PlayerGameState.STARTED_GAME && !IsDelayedGame;

        /// <summary>
        /// False when there is no match or it is not in the list.
        /// </summary>
        private bool IsDgInState(MatchState state)
        {
            if (MatchId is not null)
            {
                if (DelayedGamesInfo.ContainsKey(MatchId.Value))
                {
                    return DelayedGamesInfo[MatchId.Value].State == state;
                }
            }

            return false;
        }

        /// <summary>
        /// The contest time depends on whether someone has an empty hand or only one player still
        /// has time.
        /// </summary>
        public int ContestTimeMs => ClassicSettings.GetContestTimeMs(SomePlayerHasNoMoreLetters || OnlyOnePlayerStillHaveTime);

        /// <summary>
        /// Only playing players' hands count.
        /// </summary>
        public bool SomePlayerHasNoMoreLetters =>
            PlayersHandLetters.Where(playersHandLetter =>
                IsPlayerPlaying(playersHandLetter.Key)).Any(playersHandLetter => playersHandLetter.Value.IsEmpty);

        public bool MyTurnWhileOtherPlayerHasNoMoreLetter => GetPlayingPlayersNumber() > 1 && IsMyTurnToPlay && SomePlayerHasNoMoreLetters;

        /// <summary>
        /// Forfeited players' hands are left out; a null hand does not count as empty.
        /// </summary>
        public bool SomePlayerRanOutOfLettersAtGameEnd =>
            PlayersHandLetters.Where(kvp => !IsForfeit(kvp.Key))
                .Any(kvp => kvp.Value is not null && kvp.Value.LettersNumber == 0);

        /// <summary>
        /// Returns null when switching is allowed, otherwise the first reason text, checked in
        /// order. With 6 letters in the bag and 7 pulled letters, the bag check refuses it.
        /// </summary>
        public string CanSwitchLetters(GameSettings gameSettings)
        {
            var inBagLettersNumber = InBagLettersNumbers;
            if (inBagLettersNumber < gameSettings.PulledLettersNumber)
            {
                return $"Il ne reste plus assez de lettres dans le sac ({inBagLettersNumber}) pour en échanger.";
            }

            if (GetPlayingPlayersNumber() == 1)
            {
                return $"Vous ne pouvez pas échanger de lettres car vous êtes seul dans la partie.";
            }

            if (HasOtherPlayersTimeExpired)
            {
                return $"Vous ne pouvez plus échanger de lettres car le temps de {(GetPlayingPlayersNumber() > 2 ? "vos adversaires" : "votre adversaire")} est écoulé.";
            }

            return null;
        }

        /// <summary>
        /// Letters in the bag are the base set minus letters used by validated, uncontested words,
        /// minus every letter held in hand. A base of 100, 40 used and 14 held leaves 46.
        /// </summary>
        public int InBagLettersNumbers
        {
            get
            {
                var lettersUsed = RoundsResults.Values
                    .Where(roundResult => roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested)
                    .Sum(roundResult => roundResult.HandWordLettersUsed.Count);
                return BaseLettersPull.GetBase.Count - lettersUsed - AllPlayersHandLettersNumber;
            }
        }

        /// <summary>
        /// The cast throws if Settings is not a ClassicSettings.
        /// </summary>
        public ClassicSettings ClassicSettings => (ClassicSettings)Settings;

        /// <summary>
        /// The options below are off in delayed games, whatever the settings hold.
        /// </summary>
        private bool IsAdditionalMinuteEnabled => !IsDelayedGame && ClassicSettings.IsAdditionalMinuteEnabled;

        public int AdditionalMinutePenaltyPoints => IsDelayedGame ? 0 : ClassicSettings.AdditionalMinutePenaltyPoints;

        public bool IsContestManual => !IsDelayedGame && ClassicSettings.IsContestManual;

        public int ContestPenaltyPoints => IsDelayedGame ? 0 : ClassicSettings.ContestPenaltyPoints;

        public bool IsInstantPlay => !IsDelayedGame && ClassicSettings.InstantPlay;

        /// <summary>
        /// True when the recorded cancelling seat belongs to this client's PlayerId.
        /// </summary>
        public bool DidIAskForDgCancel => PlayerAskingForCancelIndex > -1 &&
                                          PlayersPlayOrder[PlayerAskingForCancelIndex].Equals(PlayerId);

        /// <summary>
        /// Shown to the player in seat 1 of a delayed game while at most one round has been
        /// recorded.
        /// </summary>
        public bool ShouldShowDgGameMode => IsDelayedGame && PlayersPlayOrder.Count > 1 &&
                                            Id.Equals(PlayersPlayOrder[1]) && TotalRoundsNumber <= 1;

        /// <summary>
        /// True while fewer than 10 delayed games are neither ended nor cancelled.
        /// </summary>
        public bool CanStartNewDg =>
            DelayedGamesInfo.Values.Count(dgInfo =>
                dgInfo.State != MatchState.ENDED && dgInfo.State != MatchState.CANCELED) < 10;

        /// <summary>
        /// Asks the open match's summary whether this player may make the opponent abandon; false
        /// outside a known delayed match.
        /// </summary>
        public bool CanMakeOpponentAbandonGame
        {
            get
            {
                if (IsDelayedGame && MatchId is not null &&
                    DelayedGamesInfo.ContainsKey(MatchId.Value))
                {
                    return DelayedGamesInfo[MatchId.Value].CanMakeOpponentAbandon(PlayerId);
                }

                return false;
            }
        }

        /// <summary>
        /// Players not yet ready, with any room master among them put first.
        /// </summary>
        public IEnumerable<OnlinePlayer> PreMatchPlayers
        {
            get
            {
                var waitingPlayers = new List<OnlinePlayer>();
                foreach (var gameRoomPlayer in GameRoomPlayers.Values)
                {
                    if (gameRoomPlayer.IsNotReady)
                    {
                        if (gameRoomPlayer.IsRoomMaster)
                        {
                            waitingPlayers.Insert(0, GetOnlinePlayerFromId(gameRoomPlayer.PlayerId));
                        }
                        else
                        {
                            waitingPlayers.Add(GetOnlinePlayerFromId(gameRoomPlayer.PlayerId));
                        }
                    }
                }

                return waitingPlayers;
            }
        }

        /// <summary>
        /// Classic games have no teams, so team scores are always 0.
        /// </summary>
        public override float GetTeamScore(string teamId)
        {
            return 0;
        }

        /// <summary>
        /// Keeps the base colour for disabled players, for spectators and for bots; otherwise this
        /// client gets the first classic colour and everyone else the second.
        /// </summary>
        public override Color GetPlayerColor(string playerId)
        {
            var playerColor = base.GetPlayerColor(playerId);
            if (playerColor.Equals(Colors.DisabledGrayColor) ||
                IsSpectatingOrWaitingForNewGame || OnlineBotHelper.IsBot(playerId))
            {
                return playerColor;
            }

            return !playerId.Equals(PlayerId) ? Colors.ClassicPlayerColors[1] : Colors.ClassicPlayerColors[0];
        }

        /// <summary>
        /// Only the round's player gets an entry; a round without a word gives 0 points.
        /// </summary>
        public Dictionary<string, float> GetRoundPoints(int roundNum)
        {
            var roundResult = GetRoundResult(roundNum);
            return new Dictionary<string, float>
            {
                { roundResult.PlayerId, roundResult.Word?.Points ?? 0 }
            };
        }

        /// <summary>
        /// Both comparers use the same seat order, snapshotted when built.
        /// </summary>
        public IComparer<OnlinePlayer> BuildPlayersOrderComparer()
        {
            return new PlayersOrderComparer(PlayersPlayOrder);
        }

        public IComparer<OnlinePlayer> BuildSpectateLayoutPlayersComparer()
        {
            return new PlayersOrderComparer(PlayersPlayOrder);
        }

        /// <summary>
        /// Copies the ids in ascending seat order at construction, so later seat changes do not
        /// affect it. Ids not in the list get index -1 and sort before every seated player.
        /// </summary>
        private class PlayersOrderComparer : IComparer<OnlinePlayer>
        {
            public PlayersOrderComparer(ConcurrentDictionary<int, string> playersOrder)
            {
                PlayersOrder = new List<string>();
                List<int> intList = playersOrder.Keys.ToList();
                intList.Sort();
                foreach (int intItem in intList)
                {
                    PlayersOrder.Add(playersOrder[intItem]);
                }
            }

            private List<string> PlayersOrder { get; }

            public int Compare(OnlinePlayer p1, OnlinePlayer p2)
            {
                return PlayersOrder.IndexOf(p1.Id).CompareTo(PlayersOrder.IndexOf(p2.Id));
            }
        }

        /// <summary>
        /// During a running game a player sees only messages from playing players; spectators, and
        /// everyone outside a running game, see all messages.
        /// </summary>
        public override bool CanDisplayNewTchatMessage(string senderId)
        {
            return IsSpectatingOrWaitingForNewGame || !IsGameInProgressAndNotEnded || IsPlayerPlaying(senderId);
        }

        /// <summary>
        /// Live games need exactly 2 non-spectating players in the room; delayed games have no such
        /// check here.
        /// </summary>
        public bool CanStartGameAdditionalCheck(out string errorMessage)
        {
            var playingPlayersNumber = GameRoomPlayers.Values.Count(player => !GameRoomPlayers[player.PlayerId].IsSpectating);
            if (!IsDelayedGame && playingPlayersNumber != 2)
            {
                errorMessage = $"Vous devez être {2} joueur(se)s pour démarrer la partie.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        public void BroadcastStartingPlayerId(string startingPlayerId)
        {
            var message = new Message(MessageType.STARTING_PLAYER_ID, PlayerId, new ClassicChooseStartingPlayerPayload(startingPlayerId, GameRoomId));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Looks through rounds 1 to the last recorded round, or during replay the rounds before
        /// the replayed one. The first round that placed a tile on the square gives its player's
        /// colour; squares with no tile stay black.
        /// </summary>
        public Color GetSquareTileColor(int lineIndex, int colIndex, int replayRoundNum = 0)
        {
            var maxRoundNumToRetrieve = replayRoundNum > 0 ? replayRoundNum - 1 : LastRoundResultNum;
            for (int i = 1; i <= maxRoundNumToRetrieve; i++)
            {
                var roundResult = GetRoundResult(i);
                if (roundResult.HasTileBeenPlayed(lineIndex, colIndex))
                {
                    return GetPlayerColor(roundResult.PlayerId);
                }
            }

            return Color.black;
        }

        /// <summary>
        /// Removes cached read marks older than three months from now, to keep the stored JSON
        /// small.
        /// </summary>
        private static void CleanUpExpiredLastReadTchatTimestamps(Dictionary<int, string> matchTchatReads)
        {
            var limitDateTime = DateTime.Now.AddMonths(-3);
            var matchIds = matchTchatReads.Keys.ToList();
            foreach (var matchId in matchIds)
            {
                var date = DateTools.ParseTchatTimestamp(matchTchatReads[matchId]);
                if (date < limitDateTime)
                {
                    matchTchatReads.Remove(matchId);
                }
            }
        }

        /// <summary>
        /// Saves the newest chat message time of the open match into the JSON cache in player
        /// prefs, after pruning old entries. If that time is newer than what the server holds, it
        /// is queued for sync, then the list is refreshed. Nothing happens without a match, with
        /// match id 0, or with no messages.
        /// </summary>
        public override void StoreLastReadTchatTimestamp()
        {
            base.StoreLastReadTchatTimestamp();
            if (MatchId is not null)
            {
                if (MatchId != 0 && TchatMessages.Any())
                {
                    var matchTchatLastRead = PlayerPrefsTool.GetString("match_tchat_read_key", "");
                    var matchTchatReads = string.IsNullOrEmpty(matchTchatLastRead)
                        ? new Dictionary<int, string>()
                        : JsonConvert.DeserializeObject<Dictionary<int, string>>(matchTchatLastRead);
                    CleanUpExpiredLastReadTchatTimestamps(matchTchatReads);
                    // The saved text uses this timestamp format, and the time is parsed back below
                    // to compare it with the server value.
                    var newLastTchatReadTimestamp = DateTools.DateToString(
                        TchatMessages.Max(message => message.DateTime), "yyyy-MM-dd HH:mm:ss.fff");
                    if (matchTchatReads.ContainsKey(MatchId.Value))
                    {
                        matchTchatReads[MatchId.Value] = newLastTchatReadTimestamp;
                    }
                    else
                    {
                        matchTchatReads.Add(MatchId.Value, newLastTchatReadTimestamp);
                    }

                    matchTchatLastRead = JsonConvert.SerializeObject(matchTchatReads);
                    PlayerPrefsTool.SetString("match_tchat_read_key", matchTchatLastRead);

                    var localReadTime = DateTools.ParseTchatTimestamp(newLastTchatReadTimestamp);
                    // With no server entry and no baseline, DateTime.MinValue makes any local read
                    // count as newer.
                    var currentReadTime = serverTchatReads.TryGetValue(MatchId.Value, out var serverRead)
                        ? serverRead
                        : serverTchatReadBaseline ?? DateTime.MinValue;
                    if (localReadTime > currentReadTime)
                    {
                        QueueTchatRead(MatchId.Value, localReadTime);
                    }

                    UpdateDgMessageReceivedUiUpdate();
                }
            }
        }

        /// <summary>
        /// Null without a positive match id; otherwise the later of the local and server read
        /// times.
        /// </summary>
        public override DateTime? GetLastReadTchatTimestamp()
        {
            return MatchId is not > 0 ? null : GetEffectiveTchatRead(MatchId.Value);
        }

        /// <summary>
        /// Shared by all instances; the JSON is parsed again only when the stored string changes.
        /// </summary>
        private static Dictionary<int, string> cachedTchatReads;
        private static string cachedTchatReadsJson;

        /// <summary>
        /// Returns null when the cache is empty, fails to parse, or has no entry for the match.
        /// </summary>
        private static DateTime? GetLastReadTchatTimestamp(int matchId)
        {
            var matchTchatLastRead = PlayerPrefsTool.GetString("match_tchat_read_key", "");
            if (!string.IsNullOrEmpty(matchTchatLastRead))
            {
                if (matchTchatLastRead != cachedTchatReadsJson)
                {
                    cachedTchatReads = JsonConvert.DeserializeObject<Dictionary<int, string>>(matchTchatLastRead);
                    cachedTchatReadsJson = matchTchatLastRead;
                }

                if (cachedTchatReads is not null && cachedTchatReads.TryGetValue(matchId, out var value))
                {
                    return DateTools.ParseTchatTimestamp(value);
                }
            }

            return null;
        }

        protected override Payload CreateTimeSettingsPayload(ClassicTimeSettings timeSettings, ChronoOptions chronoOptions)
        {
            return new ClassicTimeSettingsPayload(GameRoomId, timeSettings, chronoOptions);
        }

        public string GetPlayerAtRound(int roundNum)
        {
            return GetRoundResult(roundNum).PlayerId;
        }

        public OnlineWord GetWordAtRound(int roundNum)
        {
            return GetRoundResult(roundNum).Word;
        }

        /// <summary>
        /// The base lookup result is cast to the classic round result type.
        /// </summary>
        public ClassicRoundResult GetRoundResult(int roundNum)
        {
            return (ClassicRoundResult)GetRoundResults(roundNum);
        }

        /// <summary>
        /// Result of the highest round number, or null when no round is recorded.
        /// </summary>
        public ClassicRoundResult LastRoundResult
        {
            get
            {
                if (RoundsResults.Any())
                {
                    return RoundsResults[LastRoundResultNum];
                }

                return null;
            }
        }

        /// <summary>
        /// Highest recorded round number, or 0 when there are none.
        /// </summary>
        private int LastRoundResultNum
        {
            get
            {
                if (RoundsResults.Any())
                {
                    var roundNums = RoundsResults.Keys.ToList();
                    roundNums.Sort();
                    return roundNums.Last();
                }

                return 0;
            }
        }

        /// <summary>
        /// In a running delayed game, the opponent's last word can be highlighted when it is this
        /// player's turn and at least one round was played.
        /// </summary>
        public bool CanHighlightLastOpponentWordWhenJoining => IsDelayedGame && IsGameInProgressAndNotEnded
            && TotalRoundsNumber > 0
            && IsMyTurnToPlay;

        /// <summary>
        /// Only live games use the clock.
        /// </summary>
        public bool UseChrono => StaticUseChrono(IsDelayedGame);

        public static bool StaticUseChrono(bool isDelayedGame)
        {
            return !isDelayedGame;
        }

        public bool HasOtherPlayerDrawnLetters => HasPlayerDrawnLetters(OpponentPlayerId);

        /// <summary>
        /// True when the bag is empty or the player's hand is full.
        /// </summary>
        private bool HasPlayerDrawnLetters(string playerId)
        {
            return InBagLettersNumbers <= 0 || GetCurrentHandLetters(playerId).IsFull;
        }

        public HandLetters GetHandLettersAtRound(int roundNum)
        {
            return GetRoundResult(roundNum).HandLetters;
        }

        /// <summary>
        /// Spectators must not call this; the skip carries the current round number and time spent.
        /// </summary>
        public void SkipRound(int roundTimeMs, bool switchingToSpectate = false)
        {
            AssertTool.AssertIsTrue(!IsSpectatingOrWaitingForNewGame);
            var message = new Message(MessageType.SKIP_ROUND, PlayerId,
                new ClassicRoundSkippedPayload(GameRoomId, CurrentPlayedRoundNum, roundTimeMs, switchingToSpectate));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Spectators must not call this; the letters to exchange are sent with the current round
        /// number and time spent.
        /// </summary>
        public void SwitchLetters(IEnumerable<char> lettersToSwitch, int roundTimeMs)
        {
            AssertTool.AssertIsTrue(!IsSpectatingOrWaitingForNewGame);
            var message = new Message(MessageType.SWITCH_LETTERS, PlayerId,
                new ClassicSwitchLettersPayload(GameRoomId, CurrentPlayedRoundNum, roundTimeMs, lettersToSwitch));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Spectators must not call this; only the current round number is sent.
        /// </summary>
        public void TimeExpired()
        {
            AssertTool.AssertIsTrue(!IsSpectatingOrWaitingForNewGame);
            var message = new Message(MessageType.TIME_EXPIRED, PlayerId,
                new RoundNumPayload(GameRoomId, CurrentPlayedRoundNum));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Deducts this player's own round time locally, which RoundEndedInfoReceived skips for
        /// this player's rounds.
        /// </summary>
        public void EndMyRound(int roundTimeMs)
        {
            UpdateLeftTimeMs(PlayerId, roundTimeMs);
            RunUiAction(() => { OnlineUiManager.ResetPlayerTime(); });
        }

        /// <summary>
        /// Subtracts from the player's remaining time, so a negative value gives time back. Does
        /// nothing without chrono; with chrono the player must already have an entry.
        /// </summary>
        private void UpdateLeftTimeMs(string playerId, int roundTimeMs)
        {
            if (UseChrono)
            {
                PlayersLeftTimeMs[playerId] -= roundTimeMs;
            }
        }

        /// <summary>
        /// A contested result is always sent. Without contest, it is sent only when this player's
        /// time has not run out; when time has run out, the UI's time-expired path runs instead,
        /// and for a contest it runs as well.
        /// </summary>
        public void EndContestTime(bool contested)
        {
            var sendMessage = HasMyCurrentRoundTimeExpired || HasMyTimeExpired;
            if (contested || !sendMessage)
            {
                var message = new Message(MessageType.CONTEST_RESULT, PlayerId,
                    new ClassicContestResultPayload(GameRoomId, CurrentPlayedRoundNum - 1, contested));
                AddMessageToQueue(message);
            }

            if (sendMessage)
            {
                EndContestTimeIfTimeExpired();
            }
        }

        /// <summary>
        /// The default implementation needs a GameUiManager; with any other UI manager it only logs
        /// an error.
        /// </summary>
        protected virtual void EndContestTimeIfTimeExpired()
        {
            if (OnlineUiManager is GameUiManager gameUiManager)
            {
                gameUiManager.TimeExpired(!HasMyTimeExpired);
            }
            else
            {
                Logger.LogError($"EndContestTimeIfTimeExpired ERROR: OnlineGameUiManager should be GameUiManager");
            }
        }

        /// <summary>
        /// The flag is set locally before the server confirms, so the UI can react at once.
        /// </summary>
        public void TriggerAdditionalMinute()
        {
            AdditionalMinuteCurrentlyTriggered = true;
            var message = new Message(MessageType.ADD_ADDITIONAL_MINUTE, PlayerId,
                new RoundNumPayload(GameRoomId, CurrentPlayedRoundNum));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// An empty id means this client. The current round counts while the player is on turn and
        /// the minute is active. Otherwise rounds 1 up to min(result count, replay round) are read
        /// by key, so results must be keyed from 1 without gaps. With 6 results and replay round 4,
        /// rounds 1 to 4 are checked.
        /// </summary>
        public bool HasAdditionalMinuteBeenTriggered(string playerId, int replayRoundNum = -1)
        {
            var arePlayerIdGiven = !string.IsNullOrEmpty(playerId);
            var playerIdToUse = arePlayerIdGiven ? playerId : PlayerId;
            if (IsGameInProgressAndNotEnded && IsTurnToPlay(playerIdToUse) && AdditionalMinuteCurrentlyTriggered)
            {
                return true;
            }

            var lastRoundNum = replayRoundNum > -1 ? replayRoundNum : int.MaxValue;
            lastRoundNum = Math.Min(RoundsResults.Count, lastRoundNum);
            for (int i = 1; i <= lastRoundNum; i++)
            {
                var roundResult = RoundsResults[i];
                if (roundResult.PlayerId.Equals(playerIdToUse) && roundResult.AdditionalMinuteTriggered)
                {
                    return true;
                }
            }

            return false;
        }

        public void AskAdjournGame()
        {
            var message = new Message(MessageType.ASK_ADJOURN_GAME, PlayerId,
                new AskCancelAdjournOrNewGamePayload(GameRoomId, CurrentPlayedRoundNum, PlayerId));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Shows the waiting modal and sends the request. For delayed games the own seat and the
        /// waiting state are also recorded locally before any answer, which needs a match id.
        /// </summary>
        public void AskCancelGame()
        {
            GameUiManagerLocator.Get().ShowAskCancelGameProgressModal(IsDelayedGame);

            var message = new Message(MessageType.ASK_CANCEL_GAME, PlayerId,
                new AskCancelAdjournOrNewGamePayload(GameRoomId, CurrentPlayedRoundNum, PlayerId));
            AddMessageToQueue(message);

            if (IsDelayedGame)
            {
                PlayerAskingForCancelIndex = PlayersPlayOrder
                    .First(player => player.Value.Equals(PlayerId))
                    .Key;

                AskingGameFutureState = AskingOnlineGameFutureState.CANCEL;
                DelayedGamesInfo[MatchId.Value].State = MatchState.WAIT_FOR_CANCEL;
                DelayedGamesInfo[MatchId.Value].PlayerIdAskingForCancel = PlayerId;
            }
        }

        /// <summary>
        /// Only a first forced attempt is stored; any other call clears it. A forced call with
        /// nothing stored saves the pair, GoToNextRoundMessageReceivedUiUpdateAction resends it
        /// through TryAbandonGameDelayed, and that second call clears it, so the attempt is
        /// repeated once.
        /// </summary>
        public void TryAbandonGame(string playerId, int roundTimeMs, bool forceOpponentAbandon)
        {
            PlayerAbandonTryInfo = (PlayerAbandonTryInfo is null && forceOpponentAbandon)
                ? new Pair<string, int>(playerId, roundTimeMs)
                : null;

            var message = new Message(MessageType.TRY_ABANDON, PlayerId,
                new TryAbandonGamePayload(GameRoomId, CurrentPlayedRoundNum, playerId, roundTimeMs));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Sends the stored attempt again as a forced abandon, which also clears the stored pair.
        /// </summary>
        protected void TryAbandonGameDelayed()
        {
            TryAbandonGame(PlayerAbandonTryInfo.first, PlayerAbandonTryInfo.second, true);
        }

        /// <summary>
        /// The server answers with CANCEL_PREVIOUS_ROUND, handled by CancelPreviousRoundReceived.
        /// </summary>
        public void CancelPreviousRound()
        {
            var message = new Message(MessageType.CANCEL_PREVIOUS_ROUND, PlayerId,
                new RoundNumPayload(GameRoomId, CurrentPlayedRoundNum));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// During replay it highlights the player of that round; otherwise the player whose turn it
        /// is.
        /// </summary>
        public bool ShouldHighlightPlayer(string playerId, int replayRoundNum = 0)
        {
            return replayRoundNum > 0 ? GetPlayerAtRound(replayRoundNum).Equals(playerId) : IsTurnToPlay(playerId);
        }

        /// <summary>
        /// Only players in ENDED_GAME state count, with scores truncated to int, and ties return
        /// several ids. Adding int.MinValue keeps Max from failing when no player qualifies. Empty
        /// unless the game has ended.
        /// </summary>
        public List<string> GetWinnerPlayersIds()
        {
            var winnerPlayersIds = new List<string>();
            if (IsGameEnded)
            {
                var bestScore = int.MinValue;
                lock (PersistentGamePlayersInfos)
                {
                    bestScore = PersistentGamePlayersInfos.Values.Where(player => player.PlayerGameState == PlayerGameState.ENDED_GAME).Select(player => (int)GetScore(player.Id)).Concat(new[] { bestScore }).Max();
                    winnerPlayersIds.AddRange(PersistentGamePlayersInfos.Values
                        .Where(player => player.PlayerGameState == PlayerGameState.ENDED_GAME)
                        .Where(player => bestScore == (int)GetScore(player.Id))
                        .Select(player => player.Id));
                }
            }

            return winnerPlayersIds;
        }

        public void DeclineNewGame()
        {
            var message = new Message(MessageType.DECLINE_NEW_GAME, PlayerId,
                new DeclineCancelAdjournOrNewGamePayload(GameRoomId, PlayerId));
            AddMessageToQueue(message);
        }

        public void AcceptNewGame()
        {
            var message = new Message(MessageType.ACCEPT_NEW_GAME, PlayerId,
                GameRoomIdPayload.Build(GameRoomId));
            AddMessageToQueue(message);
        }

        public void DeclineCancelGame()
        {
            var message = new Message(MessageType.DECLINE_CANCEL_GAME, PlayerId,
                new DeclineCancelAdjournOrNewGamePayload(GameRoomId, PlayerId));
            AddMessageToQueue(message);
        }

        public void AcceptCancelGame()
        {
            var message = new Message(MessageType.ACCEPT_CANCEL_GAME, PlayerId,
                GameRoomIdPayload.Build(GameRoomId));
            AddMessageToQueue(message);
        }

        public void DeclineAdjournGame()
        {
            var message = new Message(MessageType.DECLINE_ADJOURN_GAME, PlayerId,
                new DeclineCancelAdjournOrNewGamePayload(GameRoomId, PlayerId));
            AddMessageToQueue(message);
        }

        public void AcceptAdjournGame()
        {
            var message = new Message(MessageType.ACCEPT_ADJOURN_GAME, PlayerId,
                GameRoomIdPayload.Build(GameRoomId));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Exactly one player must be disconnected; that player is made to abandon with a forced
        /// attempt.
        /// </summary>
        public void ForceEndGameAfterDisconnection(int roundTimeMs)
        {
            AssertTool.AssertIsTrue(DisconnectedPlayersId.Count == 1);
            TryAbandonGame(DisconnectedPlayersId[0], roundTimeMs, true);
        }

        /// <summary>
        /// Clears the chosen starting player when that player is no longer among the possible
        /// starting players.
        /// </summary>
        public void SomePlayerCantStartAnymore()
        {
            if (StartingPlayerId is not null && !ChooseStartPlayerModal.GetPotentialStartingPlayersList(this).Contains(StartingPlayerId))
            {
                StartingPlayerId = null;
            }
        }

        public override void RetrieveRanking(bool topRanking)
        {
            var message = new Message(MessageType.RETRIEVE_RANKING, PlayerId,
                new RetrieveRankingPayload(topRanking));
            AddMessageToQueue(message);
        }

        public void ChooseDelayedGameOpponent(string opponentId)
        {
            var message = new Message(MessageType.TRY_CHOOSE_DG_OPPONENT, PlayerId,
                PlayerIdPayload.Build(opponentId));
            AddMessageToQueue(message);
        }

        public void TryFindMatchmakingGame(MatchmakingGameType gameType, MatchmakingGameSettings gameSettings)
        {
            var message = new Message(MessageType.TRY_FIND_MATCHMAKING_GAME, PlayerId,
                new FindMatchmakingGamePayload(gameType, gameSettings.GameSettings, gameSettings.IsJokerGame, gameSettings.OdsNum, gameSettings.Settings));
            AddMessageToQueue(message);
        }

        public void DeclineDgInvitation(int matchId, string inviterPlayerId)
        {
            var message = new Message(MessageType.DECLINE_DG_INVITATION, PlayerId,
                new MatchIdAndPlayerIdPayload(matchId, inviterPlayerId));
            AddMessageToQueue(message);
        }

        public void AcceptDgInvitation(int matchId, string inviterPlayerId)
        {
            var message = new Message(MessageType.ACCEPT_DG_INVITATION, PlayerId,
                new MatchIdAndPlayerIdPayload(matchId, inviterPlayerId));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// Turns the matchmaking flag off on the current settings object, invites every other
        /// player of the finished game to a new delayed game with the same settings, then starts
        /// the new-game flow.
        /// </summary>
        public void RestartNewDg()
        {
            ((ClassicDgSettings)Settings).IsMatchmaking = false;
            var playersToInvite = PersistentGamePlayersInfos.Values.Where(playerInfo => !playerInfo.Id.Equals(Id)).Select(playerInfo => playerInfo.Player);
            AskCreateRoom(null, GameSettings, IsJokerGame, null, null, OdsNum, Settings, playersToInvite, 0, true);
            NewGameStarting();
        }
        
        /// <summary>
        /// The player on turn is the one made to abandon, identified by id and seat index.
        /// </summary>
        public void MakeOpponentAbandonGame()
        {
            AssertTool.AssertIsTrue(IsDelayedGame);
            AssertTool.AssertNotNull(MatchId);
            var forfeitingPlayerId = PlayerTurn;
            MakeOpponentAbandonGame(MatchId.Value, forfeitingPlayerId, GetPlayerTurnIndex(forfeitingPlayerId));
        }

        public void MakeOpponentAbandonGame(int matchId, string forfeitingPlayerId, int forfeitingPlayerIndex)
        {
            var message = new Message(MessageType.MAKE_OPPONENT_ABANDON_DG, PlayerId,
                new MatchIdPlayerIdAndIndexPayload(matchId, forfeitingPlayerId, forfeitingPlayerIndex));
            AddMessageToQueue(message);
        }

        /// <summary>
        /// The prefix is lowercased and stripped of diacritics before it is sent.
        /// </summary>
        public void SendPlayersListRequest(string startLetters)
        {
            var startLettersSwapped = TextTool.RemoveDiacritics(startLetters.ToLower());
            var message = new Message(MessageType.PLAYERS_LIST_REQUEST, PlayerId,
                PlayersListRequestPayload.Build(startLettersSwapped));
            AddMessageToQueue(message);
        }
        
        /// <summary>
        /// Collects letters from the hands visible from this viewpoint. Only playing players are
        /// considered. In a replay of an ended game a player sees the replayed round's player and a
        /// spectator sees the followed player or everyone. In other replays only spectators see
        /// hands. Live, a player sees only their own hand and a spectator sees the followed player
        /// or everyone.
        /// </summary>
        public IEnumerable<char> GetLettersPullLettersToRemoveFromPov(int replayRoundNum)
        {
            var letters = new List<char>();
            foreach (var playerInfo in PersistentGamePlayersInfos.Values)
            {
                var hasPlayerFinishedPlaying = playerInfo.IsPlaying;
                if (hasPlayerFinishedPlaying)
                {
                    var isPlayerThere = false;

                    var isSpectateLayoutOn = IsSpectatingOrWaitingForNewGame &&
                                             (SpecFollowedPlayerId == null || SpecFollowedPlayerId == playerInfo.Id);

                    if (IsGameEnded && replayRoundNum > 0)
                    {
                        if (IsSpectatingOrWaitingForNewGame)
                        {
                            if (isSpectateLayoutOn)
                            {
                                isPlayerThere = true;
                            }
                        }
                        else if (GetRoundResult(replayRoundNum).PlayerId == playerInfo.Id)
                        {
                            isPlayerThere = true;
                        }
                    }
                    else
                    {
                        if (replayRoundNum > 0)
                        {
                            if (isSpectateLayoutOn)
                            {
                                isPlayerThere = true;
                            }
                        }
                        else
                        {
                            if (IsSpectatingOrWaitingForNewGame)
                            {
                                if (isSpectateLayoutOn)
                                {
                                    isPlayerThere = true;
                                }
                            }
                            else if (PlayerId.Equals(playerInfo.Id))
                            {
                                isPlayerThere = true;
                            }
                        }
                    }

                    if (isPlayerThere)
                    {
                        // Replays use the hand at that round, with an empty hand of
                        // PulledLettersNumber size as default; otherwise the current hand.
                        var handLetters = replayRoundNum > 0
                            ? TryGetHandLettersAtRoundNum(playerInfo.Id, replayRoundNum, new HandLetters(GameSettings.PulledLettersNumber))
                            : GetCurrentHandLetters(playerInfo.Id);
                        letters.AddRange(handLetters.GetEnumerableLetters);
                    }
                }
            }

            return letters;
        }

        /// <summary>
        /// Removes each used letter once, then compacts the rest to the left; the hand passed in is
        /// changed in place.
        /// </summary>
        private static void RemoveUsedHandLetters(HandLetters handLetters, ClassicRoundResult roundResult)
        {
            foreach (var letter in roundResult.HandLettersUsed)
            {
                handLetters.Remove(letter);
            }

            handLetters.CompactToLeft();
        }
    }
}
