/*
 * Runs the server side of a classic turn-based letter game room: it keeps the letter bag
 * (GameLettersPull), each player's hand, the turn order (PlayersOrder) and the per-round results,
 * and checks each move against them. Most client actions enter through public methods that lock
 * Players first, then RoundNumLock, RoundInfo or RoundsResults as needed. They check the round
 * number, record a ClassicRoundResult in RoundEnded and broadcast messages to the room. State to
 * persist is queued as callbacks on ServerBackupHandler, with values captured when the callback is
 * queued. Chat lines go to a per-match SQLite file through a separate chain of tasks that run one
 * after another. LoadRoom rebuilds the same state from a retrieved match record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Board;
using TalreLia.connection.clientserver;
using Game;
using Mono.Data.Sqlite;
using ServerBackup;
using Tools;
using UnityEngine;
using Utils;
using Logger = Utils.Logger;

namespace ClientServer
{
    /// <summary>
    /// Generic over the backup settings type Msb and the settings type Cs. Subclasses supply the
    /// shuffle, the contest mode, the join payload and the backup calls for start, adjourn,
    /// contest, contest timeout and additional minute.
    /// </summary>
    public abstract class ClassicBaseGameRoom<Msb, Cs> : GameRoom<Cs, ClassicTimeSettings, ClassicRoundPlayerInfo,
        ClassicRoundResult, ClassicSpecPlayerInfo, BestWordPayload, GameSettingsPayload, ClassicOnlinePlayer>,
        IClassicBaseGameRoom
        where Msb : MatchBaseSettingsBackupJson<Cs>
        where Cs : ClassicBaseSettings
    {
        /// <summary>
        /// Reorders the list in place. The caller then moves StartingPlayerId, if set, to the
        /// front, so this shuffle fully decides the order only when no starting player was chosen.
        /// </summary>
        protected abstract void ShufflePlayersOrder(List<PersistentPlayerInfo<ClassicOnlinePlayer>> players);

        protected abstract Task SendBackupStartGame(ClassicServer server);

        /// <summary>
        /// When false, no round is ever contestable: new results start NOT_CONTESTED, and
        /// IsContestPossible and IsContestTime stay false.
        /// </summary>
        protected abstract bool IsContestManual { get; }

        protected abstract MessageType JoinRoomSuccessMessageType { get; }

        protected abstract Payload CreateJoinClassicRoomPayload(bool movedToCloneRoom,
            List<ClassicRoundResult> roundsResults, bool isGameEnded, string playerTurnId,
            IEnumerable<string> waitForPlayersNextRoundReady,
            Dictionary<string, ClassicSpecPlayerInfo> specPlayersInfo);

        protected abstract Task SendBackupAdjournGame(ClassicServer server);

        protected abstract Task SendBackupContest(IServer server, string playerId, ClassicRoundResult roundResult);

        protected abstract Task SendBackupContestTimeout(IServer server);

        protected abstract Task SendBackupAdditionalMinute(IServer server);

        /// <summary>
        /// Used only by LoadRoom to rebuild TimeSettings from the stored match settings.
        /// </summary>
        protected abstract ClassicTimeSettings GetTimeSettings(Msb matchSettings);

        /// <summary>
        /// Team ids "1" and "2" reuse the first two classic player colours.
        /// </summary>
        private static readonly Dictionary<string, Color> ClassicTeamColors = new Dictionary<string, Color>
        {
            { "1", Colors.ClassicPlayerColors[0] },
            { "2", Colors.ClassicPlayerColors[1] }
        };

        protected override List<Color> PlayerColors => Colors.ClassicPlayerColors;
        protected override Dictionary<string, Color> TeamsColor => ClassicTeamColors;

        /// <summary>
        /// The vocabulary level is fixed to ADULT for every classic room. The backup handler is
        /// built after the base constructor has run, so IsDelayedGame and Players are read from the
        /// base-initialised room.
        /// </summary>
        protected ClassicBaseGameRoom(string roomId, string roomName, GameSettings gameSettings, bool isJokerGame,
            int odsNum, ClassicTimeSettings timeSettings, ChronoOptions chronoOptions, Cs settings)
            : base(roomId, roomName, gameSettings, isJokerGame, odsNum,
                VocLevel.ADULT, timeSettings, chronoOptions, settings)
        {
            GameLettersPull = new List<char>();
            PlayersHandLetters = new ConcurrentDictionary<string, HandLetters>();
            PlayersOrder = new List<string>();
            ForfeitPlayerIds = new List<string>();

            PlayersEloEvol = new ConcurrentDictionary<string, int>();

            UnsavedTchat = new List<TchatLine>();

            // Players is a lockable reference type, so the handler receives the same map the room
            // keeps locking, not a snapshot.
            ServerBackupHandler = new ServerBackupHandler(roomId, IsDelayedGame, Players);
        }

        protected override Payload CreateTimeSettingsPayload()
        {
            return new ClassicTimeSettingsPayload(RoomId, TimeSettings, ChronoOptions);
        }

        protected override GameSettingsPayload CreateGameSettingsPayload()
        {
            return new GameSettingsPayload(RoomId, GameSettings, IsJokerGame, OdsNum);
        }

        /// <summary>
        /// Zero means no match record exists yet. While it is zero, TrySaveTchat buffers chat lines
        /// and TrySendTchatBackup sends nothing; MatchCreationSuccessful and LoadRoom set it.
        /// </summary>
        public int MatchId { get; private set; }
        protected bool IsGameAdjourned { get; set; }
        protected bool IsMatchStateEnded { get; set; }

        /// <summary>
        /// Stays -1 until StartGame sets it to 0 or LoadRoom restores it. It indexes PlayersOrder.
        /// </summary>
        protected int PlayerTurnIndex { get; set; } = -1;
        /// <summary>
        /// Letters still in the bag, with jokers stored as ' '. After each change,
        /// TmpCheckLettersPull compares it with a value recomputed from the round results and the
        /// hands.
        /// </summary>
        protected List<char> GameLettersPull { get; }

        protected ConcurrentDictionary<string, HandLetters> PlayersHandLetters { get; }

        protected List<string> PlayersOrder { get; }

        /// <summary>
        /// True while the turn player's current round has the extra minute. GetAdditionalMinuteMs
        /// counts it, RoundEnded copies it into the round result, and GoToNextRoundOrEndGame clears
        /// it.
        /// </summary>
        protected bool AdditionalMinuteCurrentlyTriggered { get; set; }

        /// <summary>
        /// Players who forfeited during the current turn. The list is copied into the next recorded
        /// round result and cleared when the turn advances.
        /// </summary>
        private List<string> ForfeitPlayerIds { get; }

        protected ServerBackupHandler ServerBackupHandler { get; }
        /// <summary>
        /// While this is non-null, RoundEnded ignores every move in a delayed game.
        /// </summary>
        public string BackupFailure => ServerBackupHandler.FailureMessage;

        /// <summary>
        /// A non-delayed room can always be dropped when empty. A delayed room can be dropped only
        /// once the backup handler no longer asks to keep it.
        /// </summary>
        public override bool CanDeleteEmptyRoom => !IsDelayedGame || !ServerBackupHandler.MustRetainRoom;

        /// <summary>
        /// Player placed first in PlayersOrder at the next start. Null lets the shuffle decide.
        /// </summary>
        protected string StartingPlayerId { get; set; }

        /// <summary>
        /// Rank changes from the last ranked game end, filled by RefreshEloEvol and cleared at each
        /// start and end.
        /// </summary>
        private ConcurrentDictionary<string, int> PlayersEloEvol { get; }

        /// <summary>
        /// Chat lines sent before MatchId was known. SaveAllTchat writes them to the match file and
        /// then clears the list.
        /// </summary>
        private List<TchatLine> UnsavedTchat { get; }
        /// <summary>
        /// Reset on every broadcast chat message. It is true only for delayed games on a non-local
        /// server, and then SaveTchat also records each saved line in TchatLastMessagesStore.
        /// </summary>
        private bool TrackTchatLastMessages { get; set; }

        /// <summary>
        /// Maps a player id to the round number at which that player asked to abandon while the
        /// room was between rounds. ApplyPendingRoundAbandons uses the entry once the next round
        /// has started.
        /// </summary>
        private Dictionary<string, int> PendingRoundAbandons { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Each match gets its own SQLite file in this folder, named after the match id.
        /// </summary>
        public static string GetTchatDbFolder => System.IO.Path.Combine(FileTool.BaseAppDataSystemFolder, "server",
            "tchat");

        /// <summary>
        /// These three members serialize chat file work. Under the lock, each new operation is
        /// chained after PendingTchatBackupOperation, and once the stopped flag is set, new
        /// operations are dropped.
        /// </summary>
        private bool TchatBackupOperationsStopped { get; set; }
        private object TchatBackupOperationsLock { get; } = new object();
        private Task PendingTchatBackupOperation { get; set; } = Task.CompletedTask;

        /// <summary>
        /// Clears match-level state before handing over to the base. If the chosen starting player
        /// is no longer a non-spectating room member, the choice is dropped and the room is told,
        /// so the next start does not put an absent player first. On a local server with bots, the
        /// local backup keyed by the first bot id is deleted.
        /// </summary>
        protected override void EndGenerateGame(bool newGameAsked, IServer server, bool success)
        {
            MatchId = 0;
            IsGameAdjourned = false;
            IsMatchStateEnded = false;
            PlayersEloEvol.Clear();

            if (StartingPlayerId != null)
            {
                if (!Players.Values
                        .Where(player => !player.IsSpectating)
                        .Select(player => player.PlayerId)
                        .Contains(StartingPlayerId))
                {
                    StartingPlayerId = null;
                    BroadcastStartingPlayer(server);
                }
            }

            if (server.IsLocal && BotPlayerIds.Any())
            {
                LocalServerBackup.DeleteMatchBackup(BotPlayerIds.First());
            }

            base.EndGenerateGame(newGameAsked, server, success);
        }

        /// <summary>
        /// Base cleanup runs first, then the queued backup callbacks are cancelled.
        /// </summary>
        public override void DeletingRoom(IServer server)
        {
            base.DeletingRoom(server);

            ServerBackupHandler?.CancelCallbacksExecution();
        }

        /// <summary>
        /// A given hand replaces the stored one, or is added when none is stored. A TryAdd that
        /// fails right after the ContainsKey check means another writer inserted the key meanwhile,
        /// and it throws. A null hand leaves the map unchanged.
        /// </summary>
        protected override void TryInitStartGameHandLetters(string playerId, HandLetters handLetters)
        {
            base.TryInitStartGameHandLetters(playerId, handLetters);

            if (handLetters != null)
            {
                if (PlayersHandLetters.ContainsKey(playerId))
                {
                    PlayersHandLetters[playerId] = new HandLetters(handLetters);
                }
                else if (!PlayersHandLetters.TryAdd(playerId, new HandLetters(handLetters)))
                {
                    throw new Exception("HandLetters was not added to PlayersHandLetters");
                }
            }
        }

        /// <summary>
        /// Under the Players lock, a non-local ClassicServer that is in maintenance or preparing
        /// for it answers CANT_START_GAME with the matching text. The player is then not marked
        /// ready.
        /// </summary>
        public override void SetPlayerReadyToStartGame(IServer server, string playerId, HandLetters handLetters = null)
        {
            lock (Players)
            {
                if (!server.IsLocal && server is ClassicServer classicServer &&
                    (classicServer.IsRennetoServerInMaintenance || classicServer.IsPreparingRennetoMaintenance))
                {
                    var errorMessage = classicServer.IsRennetoServerInMaintenance
                        ? "Le serveur est en maintenance."
                        : "La maintenance du serveur RenneTo va commencer. Veuillez réessayer plus tard.";
                    var message = new Message(MessageType.CANT_START_GAME, server.Id,
                        ErrorMessagePayload.Build(errorMessage));
                    server.TrySendMessage(playerId, message);
                    return;
                }

                base.SetPlayerReadyToStartGame(server, playerId, handLetters);
            }
        }

        /// <summary>
        /// Refusals return a message string. A non-local server in maintenance refuses every join.
        /// Pending maintenance refuses joins only to non-delayed rooms, and this check does not
        /// look at IsLocal. Otherwise the base decides.
        /// </summary>
        public override string TryAddPlayer(IServer server, OnlinePlayer player,
            JoiningRoomPlayerState joiningRoomPlayerState, bool moveToCloneRoom = false)
        {
            lock (Players)
            {
                if (server is ClassicServer classicServer)
                {
                    if (!classicServer.IsLocal && classicServer.IsRennetoServerInMaintenance)
                    {
                        return "Le serveur est en maintenance.";
                    }

                    if (!IsDelayedGame && classicServer.IsPreparingRennetoMaintenance)
                    {
                        return "La maintenance du serveur RenneTo va commencer. Veuillez réessayer plus tard.";
                    }
                }

                return base.TryAddPlayer(server, player, joiningRoomPlayerState, moveToCloneRoom);
            }
        }

        /// <summary>
        /// Resets the bag to the full base set, then clears hands, turn index, extra minute,
        /// forfeits, pending abandons and rank changes, all before base.StartGame runs.
        /// </summary>
        protected override void StartGame(IServer server)
        {
            ResetGameLettersPull();

            PlayersHandLetters.Clear();
            PlayerTurnIndex = 0;
            AdditionalMinuteCurrentlyTriggered = false;
            ForfeitPlayerIds.Clear();
            PendingRoundAbandons.Clear();

            PlayersEloEvol.Clear();

            base.StartGame(server);
        }

        /// <summary>
        /// Refills the bag from BaseLettersPull.GetBase. DynamicGameLettersPull starts from the
        /// same base, and TmpCheckLettersPull relies on that.
        /// </summary>
        private void ResetGameLettersPull()
        {
            GameLettersPull.Clear();
            GameLettersPull.AddRange(BaseLettersPull.GetBase);
        }

        /// <summary>
        /// Changes the starting player only while no game is running. During a game, only the
        /// requester gets STARTING_PLAYER_CANT_BE_UPDATED. Locks Players and then RoundNumLock, the
        /// same order as the other methods here that take both.
        /// </summary>
        public void TryUpdateStartingPlayer(IServer server, string playerId, string startingPlayerId)
        {
            Logger.TryLogLockInfo(RoomId + " Players 1", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 1", false);
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 12", true);
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 12", false);
                    if (!IsGameInProgress)
                    {
                        StartingPlayerId = startingPlayerId;
                        BroadcastStartingPlayer(server);
                    }
                    else
                    {
                        var message = new Message(MessageType.STARTING_PLAYER_CANT_BE_UPDATED, server.Id,
                            GameRoomIdPayload.Build(RoomId));
                        server.TrySendMessage(playerId, message);
                    }
                }

                Logger.TryLogLockInfo(RoomId + " RoundNumLock 12", Logger.LockState.Release);
            }

            Logger.TryLogLockInfo(RoomId + " Players 1", Logger.LockState.Release);
        }

        /// <summary>
        /// Sent to every room member. After EndGenerateGame drops an absent player, the id sent is
        /// null.
        /// </summary>
        private void BroadcastStartingPlayer(IServer server)
        {
            var message = new Message(MessageType.STARTING_PLAYER_ID, server.Id,
                new ClassicChooseStartingPlayerPayload(StartingPlayerId, RoomId));
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Order matters: the turn order is fixed first, hands are then drawn in that order, the
        /// start backup is queued, and only then is START_GAME sent with the ordered infos and a
        /// dictionary snapshot of the hands.
        /// </summary>
        protected override void SendGameStartMessage(IServer server)
        {
            ShufflePlayersOrder();
            InitPlayersHandLetters();

            TrySendBackupStartGame((ClassicServer)server);

            var message = new Message(MessageType.START_GAME, server.Id,
                new ClassicStartGamePayload(GetOrderedPersistentGamePlayersInfos,
                    new Dictionary<string, HandLetters>(PlayersHandLetters)));
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Follows PlayersOrder, so clients receive the players in turn order.
        /// </summary>
        private IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> GetOrderedPersistentGamePlayersInfos =>
            PlayersOrder.Select(playerId => PersistentGamePlayersInfos[playerId]);

        /// <summary>
        /// Each player gets a fresh hand drawn from the bag, with nothing excluded. StartGame
        /// cleared the map, so an entry already present makes TryAdd fail and throw.
        /// </summary>
        private void InitPlayersHandLetters()
        {
            foreach (var playerId in PlayersOrder)
            {
                if (!PlayersHandLetters.TryAdd(playerId, TryGenerateNewHand("", new List<char>())))
                {
                    throw new Exception("HandLetters was not added to PlayersHandLetters");
                }
            }
        }

        /// <summary>
        /// Rebuilds PlayersOrder from the game infos: the subclass shuffle runs first, then the
        /// starting player moves to index 0. Example: shuffled [B, C, A] with StartingPlayerId A
        /// gives [A, B, C]. StartingPlayerId must be a key of PersistentGamePlayersInfos or the
        /// indexer throws.
        /// </summary>
        private void ShufflePlayersOrder()
        {
            PlayersOrder.Clear();

            var playersInfo = PersistentGamePlayersInfos.Values.ToList();
            ShufflePlayersOrder(playersInfo);

            if (StartingPlayerId != null)
            {
                var startingPlayerInfo = PersistentGamePlayersInfos[StartingPlayerId];
                playersInfo.Remove(startingPlayerInfo);
                playersInfo.Insert(0, startingPlayerInfo);
            }

            foreach (var playerInfo in playersInfo)
            {
                PlayersOrder.Add(playerInfo.Id);
            }
        }

        /// <summary>
        /// Called once the match record exists. It stores the id, forwards ranks when given, tells
        /// the room the id, and flushes chat that could not be saved while MatchId was 0. Returns
        /// null here; overrides may return an error text.
        /// </summary>
        public virtual string MatchCreationSuccessful(ClassicServer server, int matchId,
            Dictionary<string, int> playersRank)
        {
            MatchId = matchId;
            if (playersRank != null)
            {
                server.RanksRetrieved(playersRank);
            }

            SendMatchId(server, matchId);
            SaveAllTchat();

            return null;
        }

        private void SendMatchId(ClassicServer server, int matchId)
        {
            var message = new Message(MessageType.MATCH_ID_UPDATE, server.Id, new MatchIdPayload(matchId));
            server.TrySendMessage(message, RoomPlayerIds);
        }

        private void TrySendBackupStartGame(ClassicServer server)
        {
            ServerBackupHandler?.AddCallbackToQueue(() => SendBackupStartGame(server));
        }

        /// <summary>
        /// Builds a hand from the given letters with PulledLettersNumber slots. It fills the hand
        /// from the bag only when the bag has letters and the hand holds fewer than
        /// PulledLettersNumber letters. excludedLetters is passed to the draw;
        /// GoToNextRoundOrEndGame passes the letters that were just switched back into the bag.
        /// </summary>
        private HandLetters TryGenerateNewHand(string handLettersStr, IEnumerable<char> excludedLetters)
        {
            var newHandLetters = new HandLetters(handLettersStr, GameSettings.PulledLettersNumber);

            if (GameLettersPull.Any() && newHandLetters.LettersNumber < GameSettings.PulledLettersNumber)
            {
                newHandLetters.GenerateRandomClassicHand(GameLettersPull, IsJokerGame, excludedLetters);
            }

            return newHandLetters;
        }

        /// <summary>
        /// Swaps in a chosen hand while keeping the bag consistent. Every old letter goes back,
        /// then one bag occurrence of each new letter is removed, since List.Remove drops the first
        /// match. Example: old "AB", new "AC": the bag gains A and B, then loses A and C. The new
        /// hand is returned as given.
        /// </summary>
        private HandLetters TryUpdateForcedNewHand(HandLetters oldHandLetters, HandLetters newHandLetters)
        {
            GameLettersPull.AddRange(oldHandLetters.GetEnumerableLetters);
            foreach (var letter in newHandLetters.GetEnumerableLetters)
            {
                GameLettersPull.Remove(letter);
            }

            return newHandLetters;
        }

        protected override ClassicRoundPlayerInfo CreateReadyForNextRoundInfo()
        {
            return ClassicRoundPlayerInfo.BuildIsReadyForNextRound();
        }

        /// <summary>
        /// Time left per player in ms, without extra minutes. Every player gets 0 when the chrono
        /// is off. Null infos are logged and skipped.
        /// </summary>
        protected Dictionary<string, int> PlayersLeftTimeMs
        {
            get
            {
                var playersLeftTime = new Dictionary<string, int>();
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    if (playerInfo == null || playerInfo.Player == null)
                    {
                        Logger.Log("CLASSIC ERROR: player should not be null");
                        continue;
                    }

                    playersLeftTime.Add(playerInfo.Id, UseChrono ? GetPlayerTimeLeft(playerInfo.Id, false) : 0);
                }

                return playersLeftTime;
            }
        }

        /// <summary>
        /// Closes the turn before the base moves the round on. The incoming previousTurnPlayerIndex
        /// is replaced by PlayerTurnIndex, the player who just played. Switched letters return to
        /// the bag and are excluded from that player's redraw. The hand is refilled, or replaced by
        /// chosenHandLetters, only if the player still plays and has time left.
        /// </summary>
        protected override void GoToNextRoundOrEndGame(IServer server, string playerId, int previousTurnPlayerIndex,
            HandLetters chosenHandLetters)
        {
            previousTurnPlayerIndex = PlayerTurnIndex;

            var turnPlayerId = PlayersOrder[PlayerTurnIndex];
            var lettersSwitched = new List<char>();
            if (RoundsResults[CurrentPlayedRoundNum].HasLettersBeenSwitched)
            {
                foreach (var usedLetter in RoundsResults[CurrentPlayedRoundNum].SwitchedLetters)
                {
                    GameLettersPull.Add(usedLetter);
                    lettersSwitched.Add(usedLetter);
                }
            }

            if (IsPlaying(turnPlayerId) && HasPlayerTimeLeft(turnPlayerId))
            {
                var handLetters = PlayersHandLetters[turnPlayerId];
                PlayersHandLetters[turnPlayerId] = chosenHandLetters == null
                    ? TryGenerateNewHand(handLetters.ToString(), lettersSwitched)
                    : TryUpdateForcedNewHand(handLetters, new HandLetters(chosenHandLetters));
            }

            // The bag must match the recomputed value before the turn moves; a mismatch throws.
            TmpCheckLettersPull();

            // Moves to the next player who is still playing, wrapping around. Example: order [A,
            // B, C], index 2, A forfeited: (2+1)%3 = 0 is A and is skipped, so the index becomes 1
            // and it is B's turn.
            do
            {
                PlayerTurnIndex = (PlayerTurnIndex + 1) % PlayersOrder.Count;
            } while (!IsPlaying(PlayersOrder[PlayerTurnIndex]));

            // The extra minute and the forfeit list belong to the turn that just ended, so both
            // are reset here.
            AdditionalMinuteCurrentlyTriggered = false;
            ForfeitPlayerIds.Clear();

            base.GoToNextRoundOrEndGame(server, playerId, previousTurnPlayerIndex, chosenHandLetters);

            // Pending abandons are applied only after the base has moved to the next round.
            // ApplyPendingRoundAbandons checks this by comparing round numbers.
            ApplyPendingRoundAbandons((ClassicServer)server);
        }

        /// <summary>
        /// Orders entries with IsTurnToPlay false before true, so players off turn abandon first
        /// and the turn player's abandon, which forces a skip, comes last. The list copy allows
        /// removal while looping. Each entry is dropped in every case. It is applied only if
        /// exactly one round has passed since it was stored (stored round = CurrentPlayedRoundNum -
        /// 1), the game still runs and the player still plays.
        /// </summary>
        private void ApplyPendingRoundAbandons(ClassicServer server)
        {
            foreach (var pendingAbandon in PendingRoundAbandons.OrderBy(entry => IsTurnToPlay(entry.Key)).ToList())
            {
                PendingRoundAbandons.Remove(pendingAbandon.Key);
                if (pendingAbandon.Value == CurrentPlayedRoundNum - 1 && IsGameInProgressAndNotEnded &&
                    IsPlaying(pendingAbandon.Key))
                {
                    AbandonGame(server, pendingAbandon.Key, CurrentPlayedRoundNum, 0);
                }
            }
        }

        /// <summary>
        /// A game whose current round can still be contested is not ended, even when IsGameEnded is
        /// true.
        /// </summary>
        protected override bool ShouldEndGame => !IsContestPossible(CurrentPlayedRoundNum) && IsGameEnded;

        /// <summary>
        /// Applies a reported hand for playerId in roundNum. The bag gets the old hand back and
        /// loses the new letters, the room receives DRAWN_LETTERS, and the next-round backup is
        /// queued with this player's index as the previous turn. A stale round number is only
        /// logged; an unknown player throws.
        /// </summary>
        public void PlayerLettersDrawn(ClassicServer server, string playerId, int roundNum, HandLetters handLetters)
        {
            Logger.TryLogLockInfo(RoomId + " Players 2", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 2", false);
                if (Players.ContainsKey(playerId))
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 13", true);
                    lock (RoundNumLock)
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 13", false);

                        if (roundNum == CurrentPlayedRoundNum)
                        {
                            if (IsPlaying(playerId) && HasPlayerTimeLeft(playerId))
                            {
                                var roundHandLetters = PlayersHandLetters[playerId];
                                PlayersHandLetters[playerId] =
                                    TryUpdateForcedNewHand(roundHandLetters, new HandLetters(handLetters));
                            }

                            TmpCheckLettersPull();
                            var message = new Message(MessageType.DRAWN_LETTERS, server.Id,
                                new ClassicDrawnLettersPayload(RoomId, playerId, CurrentPlayedRoundNum,
                                    handLetters));
                            server.TrySendMessage(message, RoomPlayerIds);

                            // HandleNextRoundServerBackup throws if round CurrentPlayedRoundNum -
                            // 1 was not played by this player.
                            HandleNextRoundServerBackup(server, PlayersOrder.IndexOf(playerId));
                        }
                        else
                        {
                            var str = "wrong RoundNum (" + roundNum + " vs " + CurrentPlayedRoundNum +
                                      ") when PlayerLettersDrawn\n" + playerId + " (" +
                                      string.Join(", ", Players.Keys) + ")";
                            Logger.LogError("CLASSIC ERROR | " + str);
                        }
                    }

                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 13", Logger.LockState.Release);
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 2-1", Logger.LockState.Release);
                    throw new Exception("Players should contain player's ID");
                }
            }

            Logger.TryLogLockInfo(RoomId + " Players 2-2", Logger.LockState.Release);
        }

        /// <summary>
        /// At game end the end-game backup is queued, otherwise the next-round backup. A finished
        /// game against a bot on a remote server also schedules an automatic new game.
        /// </summary>
        protected override Message HandleGoToNextRoundOrGameEndedMessage(IServer server, bool isGameEnded,
            int previousTurnPlayerIndex)
        {
            var type = GetNextRoundOrEndedGameMessageType(isGameEnded);
            var payload = CreateGoToNextRoundPayload(previousTurnPlayerIndex);
            if (isGameEnded)
            {
                SendBackupEndGame((ClassicServer)server, false);
            }
            else
            {
                HandleNextRoundServerBackup((ClassicServer)server, previousTurnPlayerIndex);
            }

            if (isGameEnded && !server.IsLocal && IsAgainstBot)
            {
                DelayForceStartNewGame(server);
            }

            return new Message(type, server.Id, payload);
        }

        protected virtual MessageType GetNextRoundOrEndedGameMessageType(bool isGameEnded)
        {
            return !isGameEnded ? MessageType.GO_TO_NEXT_ROUND : MessageType.GAME_ENDED;
        }

        /// <summary>
        /// Builds the next-round backup. The previous round must belong to
        /// PlayersOrder[previousTurnPlayerIndex], or this throws. The picked letters come from
        /// GetNewlyAddedLetters, comparing the round's unused letters with the current hand.
        /// </summary>
        private void HandleNextRoundServerBackup(ClassicServer server, int previousTurnPlayerIndex)
        {
            var roundInfoPlayerId = PlayersOrder[previousTurnPlayerIndex];
            var previousRoundResult = RoundsResults[CurrentPlayedRoundNum - 1];
            if (!previousRoundResult.PlayerId.Equals(roundInfoPlayerId))
            {
                throw new Exception("Current round player does not match previous turn player");
            }

            var reliquateHandLetters = previousRoundResult.HandLettersUnused;
            var newHandLetters = PlayersHandLetters[roundInfoPlayerId];
            var pickedHandLetters = reliquateHandLetters.GetNewlyAddedLetters(newHandLetters);

            var matchId = MatchId;
            var playerTurnIndex = PlayerTurnIndex;
            // Copied so that bag changes made after queueing do not reach the callback, which logs
            // and sends this copy.
            var gameLettersPull = new List<char>(GameLettersPull);

            Logger.Log("playerId: " + roundInfoPlayerId + " | reliquateHandLetters: " + reliquateHandLetters +
                       " | newHandLetters: " + newHandLetters + " | pickedHandLetters: " + pickedHandLetters +
                       " | playerTurnIndex: " + playerTurnIndex + " | gameLettersPull: " +
                       string.Join("", gameLettersPull));
            ServerBackupHandler?.AddCallbackToQueue(() =>
            {
                Logger.Log("playerTurnIndex2: " + playerTurnIndex + " | previousTurnPlayerIndex2: " +
                           previousTurnPlayerIndex + " | pickedHandLetters2: " + pickedHandLetters +
                           " | gameLettersPull2: " + string.Join("", gameLettersPull));
                return SendBackupNextRound(server, matchId, playerTurnIndex,
                    previousTurnPlayerIndex, pickedHandLetters, gameLettersPull);
            });
        }

        protected virtual Task SendBackupNextRound(ClassicServer server, int matchId,
            int playerTurnIndex, int previousTurnPlayerIndex, HandLetters pickedHandLetters,
            List<char> gameLettersPull)
        {
            return ServerBackupNextRound.Run(server, this, matchId, playerTurnIndex, previousTurnPlayerIndex,
                pickedHandLetters, gameLettersPull);
        }

        /// <summary>
        /// Only the first two entries of PlayersOrder reach the backup; playerId2 is null in a
        /// one-player game. The values are read now, before any later reset of the room.
        /// </summary>
        private void SendBackupEndGame(ClassicServer server, bool canceled = false)
        {
            var matchId = MatchId;
            var isRanked = Settings.IsRanked;
            var playerId1 = PlayersOrder[0];
            var playerId2 = PlayersOrder.Count > 1 ? PlayersOrder[1] : null;
            ServerBackupHandler?.AddCallbackToQueue(() =>
                SendBackupEndGame(server, matchId, isRanked, playerId1, playerId2, canceled));
        }

        protected virtual Task SendBackupEndGame(ClassicServer server, int matchId, bool isRanked,
            string playerId1, string playerId2, bool canceled)
        {
            return ServerBackupEndGame.Run(server, this, matchId, isRanked, playerId1, playerId2, canceled);
        }

        /// <summary>
        /// Asserts that someone still plays, then reports the new turn player together with the
        /// refreshed hand of the player who just played.
        /// </summary>
        protected virtual GoToNextClassicRoundPayload CreateGoToNextRoundPayload(
            int previousTurnPlayerIndex)
        {
            AssertTool.AssertIsTrue(IsStillPlayingPlayers);

            var previousTurnPlayerId = PlayersOrder[previousTurnPlayerIndex];
            return new GoToNextClassicRoundPayload(RoomId, CurrentPlayedRoundNum, PlayersOrder[PlayerTurnIndex],
                previousTurnPlayerId, PlayersHandLetters[previousTurnPlayerId]);
        }

        /// <summary>
        /// A given round can be contested only with manual contest, more than one playing player,
        /// and a recorded result still marked contestable. IsContestTime applies the same test to
        /// the round before the current one.
        /// </summary>
        private bool IsContestPossible(int roundNum)
        {
            return IsContestManual && PlayingPlayersNumber > 1 && RoundsResults.ContainsKey(roundNum) &&
                   RoundsResults[roundNum].CanBeContested;
        }

        private bool IsContestTime => IsContestManual && PlayingPlayersNumber > 1 &&
                                      RoundsResults.ContainsKey(CurrentPlayedRoundNum - 1) &&
                                      RoundsResults[CurrentPlayedRoundNum - 1].CanBeContested;

        /// <summary>
        /// A player counts as playing only while present in the game infos with IsPlaying set. An
        /// unknown id gives false instead of throwing.
        /// </summary>
        private bool IsPlaying(string playerId)
        {
            return IsPlaying(playerId, PersistentGamePlayersInfos);
        }

        private static bool IsPlaying(string playerId,
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos)
        {
            return persistentGamePlayersInfos.ContainsKey(playerId) &&
                   persistentGamePlayersInfos[playerId].IsPlaying;
        }

        protected override ClassicSpecPlayerInfo CreateSpecPlayerInfo(string playerId)
        {
            return new ClassicSpecPlayerInfo(playerId);
        }

        /// <summary>
        /// After the base call, waits 1000 ms and reads MatchId only then, so an id set meanwhile
        /// is used. With no match yet, nothing is sent.
        /// </summary>
        protected override void TrySendTchatBackup(IServer server, string playerId)
        {
            base.TrySendTchatBackup(server, playerId);

            ThreadTool.Delay(1000, () =>
            {
                var matchId = MatchId;
                if (matchId != 0)
                {
                    QueueTchatBackupOperation(() => SendTchatBackup(server, playerId, matchId), "sending tchat backup");
                }
            });
        }

        /// <summary>
        /// Chains the operation after the previous one with ContinueWith on the default scheduler,
        /// so chat file operations run one at a time in queue order. Exceptions are caught and
        /// logged inside the continuation, so the tail task does not fault. Once stopped, calls
        /// return without queuing anything.
        /// </summary>
        private void QueueTchatBackupOperation(Action operation, string operationName)
        {
            lock (TchatBackupOperationsLock)
            {
                if (TchatBackupOperationsStopped)
                {
                    return;
                }

                PendingTchatBackupOperation = PendingTchatBackupOperation.ContinueWith(_ =>
                {
                    try
                    {
                        operation.Invoke();
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Error while " + operationName + ": " + e);
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Blocks new operations and returns the current tail, which completes after every
        /// operation already queued.
        /// </summary>
        public Task StopTchatBackupOperations()
        {
            lock (TchatBackupOperationsLock)
            {
                TchatBackupOperationsStopped = true;
                return PendingTchatBackupOperation;
            }
        }

        /// <summary>
        /// Returns a completed task when there is no handler.
        /// </summary>
        public Task StopBackupCallbacksExecution()
        {
            return ServerBackupHandler?.StopCallbacksExecution() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Opens the match file without creating it. If the file or the table is missing, or holds
        /// no lines, nothing is sent. All stored lines go to that one player, with a flag saying
        /// whether the player supports the precise history. The connection is closed in finally
        /// even if reading or sending throws.
        /// </summary>
        private void SendTchatBackup(IServer server, string playerId, int matchId)
        {
            var dbConnection = GetTchatBackupDb(matchId, false);
            if (dbConnection == null) return;

            try
            {
                if (DatabaseTool.DoesTableExist(dbConnection, "tchat_backup"))
                {
                    var messages = SqliteHelper.Table<TchatLine>(dbConnection);
                    if (messages.Any())
                    {
                        var supportsPreciseHistory = server is ClassicServer classicServer &&
                                              classicServer.SupportsPreciseTchatHistory(playerId);
                        var message = new Message(MessageType.TCHAT_BACKUP, server.Id,
                            new TchatBackupPayload(
                                matchId,
                                messages,
                                supportsPreciseHistory));
                        server.TrySendMessage(playerId, message);
                    }
                }
            }
            finally
            {
                DatabaseTool.CloseReadOnlyDatabase(dbConnection);
            }
        }

        /// <summary>
        /// Returns an open connection to &lt;chat folder&gt;/&lt;matchId&gt;.db, or null. Without
        /// tryCreate, both the folder and the file must already exist. With tryCreate, the folder
        /// is created when missing and the file path is opened whether or not the file exists. A
        /// failed folder creation is logged.
        /// </summary>
        private SqliteConnection GetTchatBackupDb(int matchId, bool tryCreate)
        {
            var tchatDbFolder = GetTchatDbFolder;

            if (FileTool.DoesFolderExist(tchatDbFolder) || (tryCreate && FileTool.CreateDirectory(tchatDbFolder)))
            {
                var matchIdDbFileName = matchId + ".db";
                var matchIdDbFilePath = System.IO.Path.Combine(tchatDbFolder, matchIdDbFileName);

                if (FileTool.DoesFileExist(matchIdDbFilePath) || tryCreate)
                {
                    return DatabaseTool.OpenDb(matchIdDbFilePath, true, 30);
                }
            }
            else if (tryCreate)
            {
                Logger.Log("Folder " + tchatDbFolder + " can't be created");
            }

            return null;
        }

        /// <summary>
        /// Handles a player who started the game reconnecting while it runs. It queues the
        /// reconnection backup and, if no round clock is set, rebuilds StartRoundTimeMs from the
        /// time spent stored at disconnection; e.g. 20000 ms spent at tick 500000 gives 480000. A
        /// non-delayed game stays paused while anyone has left the room. Otherwise an adjourned
        /// game is un-adjourned with a continue backup and resumed. The stored time spent is
        /// cleared afterwards.
        /// </summary>
        protected override void HandleJoinRoomPersistentPlayerState(IServer server, string playerId)
        {
            base.HandleJoinRoomPersistentPlayerState(server, playerId);

            if (PersistentGamePlayersInfos[playerId].PlayerGameState == PlayerGameState.STARTED_GAME &&
                IsGameInProgressAndNotEnded)
            {
                TrySendServerBackupPlayerReconnected(server, playerId);
                var currentTime = StopwatchUtils.CurrentTickTimeMillis();
                StartRoundTimeMs ??= currentTime - (PersistentGamePlayersInfos[playerId].TimeMsSpentInCurrentRound ?? 0);

                if (!IsDelayedGame)
                {
                    if (AreThereDisconnectedPlayers)
                    {
                        TryPauseGame(currentTime);
                    }
                    else
                    {
                        if (IsGameAdjourned)
                        {
                            IsGameAdjourned = false;
                            TrySendBackupContinueMatch(server);
                        }

                        ResumeGame(currentTime);
                        WaitReconnectionStartTimeMs = null;
                    }
                }

                PersistentGamePlayersInfos[playerId].TimeMsSpentInCurrentRound = null;
            }
        }

        protected virtual void TrySendServerBackupPlayerReconnected(IServer server, string playerId)
        {
            var matchId = MatchId;
            var playerIndex = PlayersOrder.IndexOf(playerId);
            ServerBackupHandler?.AddCallbackToQueue(() =>
                ServerBackupPlayerReconnects(server, matchId, playerIndex));
        }

        protected virtual Task ServerBackupPlayerReconnects(IServer server, int matchId, int playerIndex)
        {
            return ServerBackupPlayerReconnected.Run(server, this, matchId, playerIndex);
        }

        protected virtual void TrySendBackupContinueMatch(IServer server)
        {
            var matchId = MatchId;
            ServerBackupHandler?.AddCallbackToQueue(() => ServerBackupSendContinueMatch(server, matchId));
        }

        protected virtual Task ServerBackupSendContinueMatch(IServer server, int matchId)
        {
            return ServerBackupContinueMatch.Run(server, this, matchId);
        }

        /// <summary>
        /// A started player who has left the room counts as disconnected.
        /// </summary>
        private bool AreThereDisconnectedPlayers =>
            PersistentGamePlayersInfos.Values.Any(playerInfo =>
                playerInfo.PlayerGameState == PlayerGameState.LEFT_ROOM);

        /// <summary>
        /// Rounds are sent sorted by number. Spectator details go only to spectating or waiting
        /// players. The turn player id is read only during a game, since PlayerTurnIndex can still
        /// be -1 otherwise.
        /// </summary>
        protected override void SendJoinRoomSuccessMessage(string playerId, IServer server, PlayerState playerState,
            bool isFirstPlayer, bool movedToCloneRoom)
        {
            var roundsResults = RoundsResults.Keys.ToList().OrderBy(roundNum => roundNum).ToList()
                .Select(roundNum => RoundsResults[roundNum]).ToList();
            var specPlayersInfo = playerState == PlayerState.SPECTATING || playerState == PlayerState.WAITING_FOR_NEW_GAME
                ? new Dictionary<string, ClassicSpecPlayerInfo>(SpecPlayersInfo)
                : null;
            var isGameEnded = IsGameInProgress && IsGameEnded;
            var playerTurnId = IsGameInProgress ? PlayersOrder[PlayerTurnIndex] : null;
            var waitForPlayersNextRoundReady = GetWaitForPlayersNextRoundReady;
            var payload = CreateJoinClassicRoomPayload(movedToCloneRoom, roundsResults, isGameEnded, playerTurnId,
                waitForPlayersNextRoundReady, specPlayersInfo);
            var message = new Message(JoinRoomSuccessMessageType, server.Id, payload);
            server.TrySendMessage(playerId, message);
        }

        /// <summary>
        /// Lazy, so it is recomputed on every enumeration. Only while a game runs and the result
        /// count equals the current round number, that is between rounds, does it yield the playing
        /// players not yet marked ready for the next round. Otherwise it yields nothing.
        /// </summary>
        private IEnumerable<string> GetWaitForPlayersNextRoundReady
        {
            get
            {
                if (IsGameInProgress && CurrentPlayedRoundNum == RoundsResults.Count)
                {
                    foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                    {
                        if (playerInfo.IsPlaying)
                        {
                            if (!RoundInfo.ContainsKey(playerInfo.Id) || !RoundInfo[playerInfo.Id].IsReadyForNextRound)
                            {
                                yield return playerInfo.Id;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Current round time minus pause time; null while StartRoundTimeMs is null. Example: start
        /// at 10000, paused since 40000, now 50000 gives 50000 - 10000 - 10000 = 30000.
        /// </summary>
        protected int? RoundSpentTimeMs
        {
            get
            {
                var currentTime = StopwatchUtils.CurrentTickTimeMillis();
                var pauseSpentTimeMs = (int)(currentTime - RoundStartPauseTimeMs).GetValueOrDefault();
                return (int?)(currentTime - StartRoundTimeMs - pauseSpentTimeMs);
            }
        }

        /// <summary>
        /// Null while the room is not waiting for a reconnection.
        /// </summary>
        protected int? WaitReconnectionSpentTimeMs =>
            (int?)(StopwatchUtils.CurrentTickTimeMillis() - WaitReconnectionStartTimeMs);

        protected bool IsTurnToPlay(string playerId)
        {
            return PlayersOrder[PlayerTurnIndex].Equals(playerId);
        }

        /// <summary>
        /// Ends the round with no word and no switch. switchingToSpectate must be false.
        /// sendDgNextRoundMessage is passed through to HandleRoundEndedLateStuff.
        /// </summary>
        public void RoundSkipped(IServer server, string playerId, int roundNum, int roundTimeMs,
            bool stopPlaying = false, bool switchingToSpectate = false, bool forfeited = false,
            bool sendDgNextRoundMessage = true)
        {
            AssertTool.AssertIsTrue(!switchingToSpectate);

            RoundEnded(server, playerId, roundNum, null, null, null, roundTimeMs, stopPlaying, null, forfeited,
                sendDgNextRoundMessage);
        }

        /// <summary>
        /// Checks the word against the player's hand and the board before ending the round. A
        /// failed check only sends ROOM_ERROR to that player, and the round stays open.
        /// </summary>
        public void WordValidated(IServer server, string playerId, int roundNum, OnlineWord word,
            List<int> lettersOnBoardYetIndices, int roundTimeMs, List<string> invalidWords)
        {
            var message = CheckWordToValidate(PlayersHandLetters[playerId], word, lettersOnBoardYetIndices);
            if (!string.IsNullOrWhiteSpace(message))
            {
                var errorMessage = new Message(MessageType.ROOM_ERROR, server.Id,
                    ErrorMessagePayload.Build(message));
                server.TrySendMessage(playerId, errorMessage);
                return;
            }

            RoundEnded(server, playerId, roundNum, word, lettersOnBoardYetIndices, null,
                roundTimeMs, invalidWords: invalidWords);
        }

        /// <summary>
        /// A refused switch only sends ROOM_ERROR to that player, and the round stays open.
        /// </summary>
        public void SwitchLetters(IServer server, string playerId, int roundNum, IEnumerable<char> lettersToSwitch,
            int roundTimeMs)
        {
            var message = CheckLettersToSwitch(PlayersHandLetters[playerId], lettersToSwitch);
            if (!string.IsNullOrWhiteSpace(message))
            {
                var errorMessage = new Message(MessageType.ROOM_ERROR, server.Id, ErrorMessagePayload.Build(message));
                server.TrySendMessage(playerId, errorMessage);
                return;
            }

            RoundEnded(server, playerId, roundNum, null, null, lettersToSwitch, roundTimeMs);
        }

        /// <summary>
        /// Walks the word square by square from its starting square. Indices in
        /// lettersOnBoardYetIndices must match the board letter there. Each joker index uses up one
        /// ' ' from a copy of the hand, and each other letter uses up a matching hand letter.
        /// Example: hand A, T, ' ' and word "CHAT" with index 0 on the board as C and joker index
        /// 1: C matches the board, H takes the joker, A and T come from the hand. Returns null when
        /// valid, else an error text.
        /// </summary>
        private string CheckWordToValidate(HandLetters playersHandLetter, OnlineWord word,
            ICollection<int> lettersOnBoardYetIndices)
        {
            var handLettersUsed = new HandLetters(playersHandLetter);
            var squareMove = new SquareMove(word.StartingSquare);
            for (var i = 0; i < word.Word.Length; i++)
            {
                var currChar = word.Word[i];
                var isJoker = word.JokerIndices.Contains(i);
                if (lettersOnBoardYetIndices.Contains(i))
                {
                    if (GetBoardLetterAt(squareMove) != currChar)
                    {
                        return "Le mot entré est invalide.";
                    }
                }
                else if (isJoker)
                {
                    if (handLettersUsed.JokersNumber > 0)
                    {
                        handLettersUsed.Remove(' ');
                    }
                    else
                    {
                        // The message tells apart a hand with no joker from a hand with too few
                        // jokers.
                        return playersHandLetter.JokersNumber > 0
                            ? "La main ne contient pas assez de jokers."
                            : "La main ne contient pas de joker.";
                    }
                }
                else if (handLettersUsed.Contains(currChar))
                {
                    handLettersUsed.Remove(currChar);
                }
                else
                {
                    return playersHandLetter.Contains(currChar)
                        ? "La main ne contient pas assez de fois la lettre [" + currChar + "]."
                        : "La main ne contient pas de [" + currChar + "].";
                }

                squareMove.GoNext();
            }

            return null;
        }

        /// <summary>
        /// Returns the letter at the square from any validated word that was not rightly contested,
        /// or null for an empty square. Null never equals a word letter, so a claimed board letter
        /// on an empty square fails.
        /// </summary>
        private char? GetBoardLetterAt(Square square)
        {
            foreach (var round in RoundsResults.Values)
            {
                if (round.HasWordBeenValidated && !round.HasBeenRightlyContested)
                {
                    var currSquare = new SquareMove(round.Word.StartingSquare);
                    var word = round.Word.Word;
                    for (var i = 0; i < word.Length; i++)
                    {
                        var currChar = word[i];
                        if (currSquare.LineIndex == square.LineIndex && currSquare.ColIndex == square.ColIndex)
                        {
                            return currChar;
                        }

                        currSquare.GoNext();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A switch needs at least PulledLettersNumber letters in the bag. Letters are checked
        /// against a copy of the hand and used up one by one, so switching "EE" needs two E's.
        /// Missing letters produce a singular or a plural message.
        /// </summary>
        private string CheckLettersToSwitch(HandLetters handLetters, IEnumerable<char> lettersToSwitch)
        {
            var lettersPullCount = GameLettersPull.Count;
            if (lettersPullCount < GameSettings.PulledLettersNumber)
            {
                return "Il ne reste plus assez de lettres dans le sac (" + lettersPullCount +
                       ") pour en échanger.";
            }

            var availableHandLetters = new HandLetters(handLetters);
            var lettersNotFound = new List<char>();
            foreach (var letterToSwitch in lettersToSwitch)
            {
                if (!availableHandLetters.Contains(letterToSwitch))
                {
                    lettersNotFound.Add(letterToSwitch);
                    continue;
                }

                availableHandLetters.Remove(letterToSwitch);
            }

            if (lettersNotFound.Count == 1)
            {
                return "La lettre [" + lettersNotFound.First() +
                       "] ne peut pas être échangée car elle n'est pas dans la main.";
            }

            if (lettersNotFound.Count > 1)
            {
                return "Les lettres [" + string.Join(", ", lettersNotFound) +
                       "] ne peuvent pas être échangées car elle ne sont pas dans la main.";
            }

            return null;
        }

        /// <summary>
        /// A null round time marks the round as expired in RoundEnded.
        /// </summary>
        public void TimeExpired(IServer server, string playerId, int roundNum)
        {
            RoundEnded(server, playerId, roundNum, null, null, null, null);
        }

        /// <summary>
        /// Records the end of the current round for playerId. stopPlaying lets a forced skip end
        /// the round of a player who is no longer in Players. A RoundInfo entry per player guards
        /// against ending the same round twice: the duplicate is logged and ignored, and so is a
        /// second result for the same round number.
        /// </summary>
        private void RoundEnded(IServer server, string playerId, int roundNum, OnlineWord word,
            List<int> lettersOnBoardYetIndices, IEnumerable<char> lettersToSwitch,
            int? roundTimeMs, bool stopPlaying = false, List<string> invalidWords = null, bool forfeited = false,
            bool sendDgNextRoundMessage = true)
        {
            Logger.TryLogLockInfo(RoomId + " Players 3", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 3", false);
                if (IsDelayedGame && BackupFailure != null)
                {
                    // A release log is written before each early return or throw, so every exit
                    // from a lock is logged.
                    Logger.TryLogLockInfo(RoomId + " Players 3", Logger.LockState.Release);
                    return;
                }

                if (stopPlaying || Players.ContainsKey(playerId))
                {
                    if (roundNum == CurrentPlayedRoundNum)
                    {
                        // A null roundTimeMs (from TimeExpired) means the clock ran out, and the
                        // round is then charged all the time left, or 0 without chrono. Example:
                        // 600000 ms allowed and 540000 spent before, so 60000 ms are charged.
                        var hasTimeExpired = roundTimeMs == null;
                        var timeMs = UseChrono ? roundTimeMs ?? GetPlayerTimeLeft(playerId) : 0;

                        Logger.TryLogLockInfo(RoomId + " RoundInfo 1", true);
                        lock (RoundInfo)
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundInfo 1", false);
                            if (!RoundInfo.ContainsKey(playerId))
                            {
                                if (!RoundInfo.TryAdd(playerId, ClassicRoundPlayerInfo.BuildRoundEnded()))
                                {
                                    Logger.TryLogLockInfo(RoomId + " RoundInfo 1-1", Logger.LockState.Release);
                                    Logger.TryLogLockInfo(RoomId + " Players 3-1", Logger.LockState.Release);
                                    throw new Exception("Round info was not added in RoundInfo");
                                }
                            }
                            else
                            {
                                Logger.Log("CLASSIC ERROR: Round info has been registered yet for " + playerId);
                                Logger.TryLogLockInfo(RoomId + " RoundInfo 1-2", Logger.LockState.Release);
                                Logger.TryLogLockInfo(RoomId + " Players 3-2", Logger.LockState.Release);
                                return;
                            }
                        }

                        Logger.TryLogLockInfo(RoomId + " RoundInfo 1-3", Logger.LockState.Release);


                        Logger.TryLogLockInfo(RoomId + " RoundsResults 3", true);
                        lock (RoundsResults)
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundsResults 3", false);

                            // Ending a new round closes the contest window of the previous round
                            // if it was still open.
                            if (RoundsResults.ContainsKey(roundNum - 1))
                            {
                                var previousRoundResult = RoundsResults[roundNum - 1];
                                if (previousRoundResult.CanBeContested)
                                {
                                    previousRoundResult.ContestState = ContestState.NOT_CONTESTED;
                                }
                            }

                            // A new HandLetters built from the hand as it stood at the start of
                            // the round. Letters are removed from the stored hand only below.
                            var playerHandLetter = new HandLetters(PlayersHandLetters[playerId]);
                            // Converts the tick-based round start into wall-clock time by shifting
                            // now by (StartRoundTimeMs - current tick). Example: start tick 1000
                            // and current tick 46000 give a start 45 seconds before now. Reads
                            // StartRoundTimeMs.Value whenever the chrono is used.
                            var roundStartDate = UseChrono
                                ? (DateTime?)DateTime.Now.AddMilliseconds(StartRoundTimeMs.Value -
                                                                          StopwatchUtils
                                                                              .CurrentTickTimeMillis())
                                : null;
                            // New results start contestable only in manual contest mode. This
                            // turn's extra-minute flag and a copy of the forfeit list are fixed
                            // into the result.
                            var roundResult = new ClassicRoundResult(playerId, roundStartDate, word, playerHandLetter,
                                lettersOnBoardYetIndices, lettersToSwitch, timeMs,
                                invalidWords, IsContestManual ? ContestState.CAN_BE_CONTESTED : ContestState.NOT_CONTESTED,
                                AdditionalMinuteCurrentlyTriggered, hasTimeExpired,
                                new List<string>(ForfeitPlayerIds));

                            if (!RoundsResults.ContainsKey(CurrentPlayedRoundNum))
                            {
                                if (!RoundsResults.TryAdd(CurrentPlayedRoundNum, roundResult))
                                {
                                    Logger.TryLogLockInfo(RoomId + " RoundsResults 3-2", Logger.LockState.Release);
                                    Logger.TryLogLockInfo(RoomId + " Players 3-3", Logger.LockState.Release);
                                    throw new Exception("Round result was not added in RoundsResults");
                                }
                            }
                            else
                            {
                                Logger.Log("CLASSIC ERROR: Round result has been registered yet for round " +
                                           CurrentPlayedRoundNum);
                                Logger.TryLogLockInfo(RoomId + " RoundsResults 3-1", Logger.LockState.Release);
                                Logger.TryLogLockInfo(RoomId + " Players 3-4", Logger.LockState.Release);
                                return;
                            }

                            // The hand loses the word letters taken from it, or the switched
                            // letters. On a forfeit, all its letters go back to the bag. A plain
                            // skip or an expired round keeps the hand.
                            if (word != null)
                            {
                                PlayersHandLetters[playerId].RemoveLetters(roundResult.HandWordLettersUsed);
                            }
                            else if (lettersToSwitch != null)
                            {
                                PlayersHandLetters[playerId].RemoveLetters(lettersToSwitch);
                            }
                            else if (forfeited)
                            {
                                HandlePlayerForfeitHandLetters(playerId);
                            }

                            // Runs inside the RoundsResults lock, so the backup and the broadcast
                            // work on the result just added.
                            HandleRoundEndedLateStuff(server, playerId, roundResult, hasTimeExpired,
                                sendDgNextRoundMessage);
                        }

                        Logger.TryLogLockInfo(RoomId + " RoundsResults 3-3", Logger.LockState.Release);
                    }
                    else
                    {
                        Logger.TryLogLockInfo(RoomId + " Players 3-5", Logger.LockState.Release);
                        throw new Exception("Bad RoundNum");
                    }
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 3-6", Logger.LockState.Release);
                    throw new Exception("Players should contain player's ID");
                }
            }

            Logger.TryLogLockInfo(RoomId + " Players 3-7", Logger.LockState.Release);
        }

        /// <summary>
        /// Subclasses extend this; here it only backs up the round and broadcasts it.
        /// </summary>
        protected virtual void HandleRoundEndedLateStuff(IServer server, string playerId, ClassicRoundResult roundResult,
            bool hasTimeExpired, bool sendDgNextRoundMessage)
        {
            BroadcastRoundEndedInfo(server, roundResult, hasTimeExpired);
        }

        /// <summary>
        /// The backup is queued before the message goes out.
        /// </summary>
        private void BroadcastRoundEndedInfo(IServer server, ClassicRoundResult classicRoundResult, bool hasTimeExpired)
        {
            SendBackupRoundEnded(server, classicRoundResult, hasTimeExpired);
            CreateAndSendRoundEndedMessage(server, classicRoundResult);
        }

        protected virtual void CreateAndSendRoundEndedMessage(IServer server, ClassicRoundResult roundResult)
        {
            var payload = new ClassicRoundEndedPayload(RoomId, CurrentPlayedRoundNum, roundResult.Word,
                roundResult.HandLetters, roundResult.LettersOnBoardYetIndices, roundResult.SwitchedLetters,
                roundResult.TimeMs, roundResult.InvalidWords, roundResult.HasTimeExpired,
                roundResult.ForfeitPlayerIds, roundResult.PlayerId);
            var message = new Message(MessageType.CLASSIC_ROUND_ENDED_INFO, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// The hand captured here is the hand after RoundEnded removed the used or switched letters
        /// and before any refill.
        /// </summary>
        private void SendBackupRoundEnded(IServer server, ClassicRoundResult classicRoundResult, bool hasTimeExpired)
        {
            var matchId = MatchId;
            var playerTurnIndex = PlayerTurnIndex;
            var roundNum = CurrentPlayedRoundNum;
            var playerHandLetters = new HandLetters(PlayersHandLetters[classicRoundResult.PlayerId]);
            ServerBackupHandler?.AddCallbackToQueue(() =>
                BackupRoundEnded(server, classicRoundResult, matchId, playerTurnIndex, roundNum,
                    playerHandLetters, hasTimeExpired));
        }

        protected virtual Task BackupRoundEnded(IServer server, ClassicRoundResult classicRoundResult,
            int matchId, int playerTurnIndex, int roundNum, HandLetters playerHandLetters,
            bool hasTimeExpired)
        {
            return ServerBackupRecordRoundGame.Run((ClassicServer)server, this, matchId, classicRoundResult.StartDate,
                playerTurnIndex,
                roundNum, classicRoundResult.Word, classicRoundResult.InvalidWords,
                classicRoundResult.LettersOnBoardYetIndices, classicRoundResult.SwitchedLetters,
                classicRoundResult.HasRoundBeenSkipped, classicRoundResult.TimeMs, playerHandLetters,
                hasTimeExpired);
        }

        /// <summary>
        /// Asks the players returned by StillInRoomPlayingPlayerIds(playerId). When there are none,
        /// the new game starts at once.
        /// </summary>
        public void AskStartNewGame(IServer server, string playerId, AskCancelAdjournOrNewGamePayload payload)
        {
            var notPlayingPlayers = StillInRoomPlayingPlayerIds(playerId);
            if (notPlayingPlayers.Any())
            {
                var message = new Message(MessageType.ASK_START_NEW_GAME, server.Id, payload);
                server.TrySendMessage(message, notPlayingPlayers);
            }
            else
            {
                AcceptStartNewGame(server);
            }
        }

        /// <summary>
        /// Runs after a bot game ends on a remote server. Room members other than the first non-bot
        /// game player are told a new game is coming, and 10000 ms later AcceptStartNewGame runs
        /// without waiting for any answer.
        /// </summary>
        private void DelayForceStartNewGame(IServer server)
        {
            var humanPlayerId = PersistentGamePlayerIds.FirstOrDefault(playerId => !OnlineBotHelper.IsBot(playerId));
            var message = new Message(MessageType.NEW_GAME_STARTS_SOON, server.Id, null);
            server.TrySendMessage(message, RoomPlayerIdsExcept(humanPlayerId));

            ThreadTool.Delay(10000, () => AcceptStartNewGame(server));
        }

        /// <summary>
        /// Players whose game ended or who forfeited, and who are still in the room and not
        /// spectating, are switched to waiting for the next game. A new game is then tried and the
        /// player states are broadcast.
        /// </summary>
        public void AcceptStartNewGame(IServer server)
        {
            Logger.TryLogLockInfo(RoomId + " Players 4", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 4", false);
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    if (playerInfo.PlayerGameState == PlayerGameState.ENDED_GAME ||
                        playerInfo.PlayerGameState == PlayerGameState.FORFEIT)
                    {
                        if (Players.ContainsKey(playerInfo.Id) && !Players[playerInfo.Id].IsSpectating)
                        {
                            Players[playerInfo.Id].SetWaitingForNextGame();
                        }
                    }
                }

                TryTriggerNewGame(server);
                BroadcastPlayersState(server, false);
            }

            Logger.TryLogLockInfo(RoomId + " Players 4", Logger.LockState.Release);
        }

        public void DeclineStartNewGame(IServer server, DeclineCancelAdjournOrNewGamePayload payload)
        {
            var message = new Message(MessageType.DECLINE_NEW_GAME, server.Id, payload);
            server.TrySendMessage(message, StillInRoomPlayingPlayerIds());
        }

        /// <summary>
        /// Pauses first. With several game players, the others are asked; with only one, the cancel
        /// is accepted at once.
        /// </summary>
        public void TryAskCancelGame(ClassicServer server, AskCancelAdjournOrNewGamePayload payload)
        {
            TryPauseGame(StopwatchUtils.CurrentTickTimeMillis());

            if (PersistentGamePlayerIds.Count() > 1)
            {
                AskCancelGame(server, payload);
            }
            else
            {
                AcceptCancelGame(server);
            }
        }

        protected virtual void AskCancelGame(ClassicServer server, AskCancelAdjournOrNewGamePayload payload)
        {
            AskingGameFutureState = AskingOnlineGameFutureState.CANCEL;
            BroadcastAskCancelGame(server, payload);
        }

        protected virtual void BroadcastAskCancelGame(ClassicServer server, AskCancelAdjournOrNewGamePayload payload)
        {
            var message = new Message(MessageType.ASK_CANCEL_GAME, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIdsExcept(payload.PlayerId));
        }

        /// <summary>
        /// Queues the end-game backup flagged as canceled before CancelGame runs, so the backup
        /// captures the match id and the first two players of the game being cancelled.
        /// </summary>
        public virtual void AcceptCancelGame(ClassicServer server, bool tryTriggerNewGame = true)
        {
            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
            SendBackupEndGame(server, true);
            CancelGame(server, tryTriggerNewGame);
        }

        /// <summary>
        /// Clears the pending request and resumes the clock that was paused when the cancel was
        /// asked.
        /// </summary>
        public virtual void DeclineCancelGame(IServer server, DeclineCancelAdjournOrNewGamePayload payload)
        {
            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
            ResumeGame(StopwatchUtils.CurrentTickTimeMillis());
            BroadcastDeclineCancelGame(server, payload);
        }

        protected virtual void BroadcastDeclineCancelGame(IServer server, DeclineCancelAdjournOrNewGamePayload payload)
        {
            var message = new Message(MessageType.DECLINE_CANCEL_GAME, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Same flow as cancelling: pauses, then asks every room member except the requester, or
        /// accepts at once when only one player is in the game.
        /// </summary>
        public void AskAdjournGame(ClassicServer server, string playerId, AskCancelAdjournOrNewGamePayload payload)
        {
            TryPauseGame(StopwatchUtils.CurrentTickTimeMillis());

            if (PersistentGamePlayerIds.Count() > 1)
            {
                AskingGameFutureState = AskingOnlineGameFutureState.ADJOURN;
                var message = new Message(MessageType.ASK_ADJOURN_GAME, server.Id, payload);
                server.TrySendMessage(message, RoomPlayerIdsExcept(playerId));
            }
            else
            {
                AcceptAdjournGame(server);
            }
        }

        /// <summary>
        /// Marks the game adjourned, queues the backup, then broadcasts. TryTriggerNewGame does
        /// nothing while IsGameAdjourned stays true.
        /// </summary>
        public void AcceptAdjournGame(ClassicServer server)
        {
            MarkGameAdjourned(server);
            TrySendBackupAdjournGame(server);
            BroadcastGameAdjourned(server);
        }

        /// <summary>
        /// Also refreshes each room member's last activity time on the server.
        /// </summary>
        private void MarkGameAdjourned(ClassicServer server)
        {
            IsGameAdjourned = true;
            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
            foreach (var playerId in RoomPlayerIds)
            {
                server.UpdateLastActivityTime(playerId);
            }
        }

        private void BroadcastGameAdjourned(ClassicServer server)
        {
            var message = new Message(MessageType.ADJOURN_GAME, server.Id, null);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        private void TrySendBackupAdjournGame(ClassicServer server)
        {
            ServerBackupHandler?.AddCallbackToQueue(() => SendBackupAdjournGame(server));
        }

        /// <summary>
        /// Acts only on a running game that is not already adjourned, and pauses its clock. A bot
        /// game is cancelled without triggering a new one. Otherwise a callback awaits
        /// saveAdjournment and marks the game adjourned only when it returns true, taking the
        /// Players lock again inside the callback. The returned task covers the handler's pending
        /// callbacks, or is already completed when there is no handler.
        /// </summary>
        internal Task PrepareForRennetoMaintenance(ClassicServer server,
            Func<Task<bool>> saveAdjournment)
        {
            lock (Players)
            {
                if (IsGameInProgressAndNotEnded && !IsGameAdjourned)
                {
                    TryPauseGame(StopwatchUtils.CurrentTickTimeMillis());

                    if (IsAgainstBot)
                    {
                        AcceptCancelGame(server, false);
                    }
                    else
                    {
                        ServerBackupHandler?.AddCallbackToQueue(async () =>
                        {
                            if (await saveAdjournment())
                            {
                                lock (Players)
                                {
                                    MarkGameAdjourned(server);
                                }
                            }
                        });
                    }
                }

                return ServerBackupHandler?.GetPendingCallbacks() ?? Task.CompletedTask;
            }
        }

        internal bool IsAdjournedForMaintenance => IsGameAdjourned;

        /// <summary>
        /// Resumes the clock that was paused when the adjournment was asked.
        /// </summary>
        public void DeclineAdjournGame(IServer server, DeclineCancelAdjournOrNewGamePayload payload)
        {
            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
            ResumeGame(StopwatchUtils.CurrentTickTimeMillis());
            var message = new Message(MessageType.DECLINE_ADJOURN_GAME, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Entry point for an abandon. An unknown player or a wrong round throws, and a player
        /// already out is ignored. Between rounds the abandon cannot run at once. With
        /// forceOpponentAbandon, every waiting player is marked ready and nothing is abandoned.
        /// Otherwise the request is stored in PendingRoundAbandons and the player is marked ready,
        /// so it is applied when the next round starts. During a round it is applied now.
        /// </summary>
        public void TryAbandonGame(ClassicServer server, string playerId, int roundNum, int roundTimeMs,
            bool forceOpponentAbandon)
        {
            lock (Players)
            {
                lock (RoundNumLock)
                {
                    if (!PersistentGamePlayerIds.Contains(playerId))
                    {
                        throw new Exception("Players should contain player's ID");
                    }

                    if (roundNum != CurrentPlayedRoundNum)
                    {
                        throw new Exception("Bad RoundNum");
                    }

                    if (!IsPlaying(playerId))
                    {
                        return;
                    }

                    var playersWaitingForNextRound = GetWaitForPlayersNextRoundReady.ToList();
                    if (playersWaitingForNextRound.Any())
                    {
                        if (forceOpponentAbandon)
                        {
                            Logger.Log("CLASSIC | Force opponent abandon while between two rounds");
                            foreach (var waitingPlayerId in playersWaitingForNextRound)
                            {
                                ReadyForNextRound(server, waitingPlayerId, roundNum, null, true);
                            }

                            return;
                        }

                        PendingRoundAbandons[playerId] = roundNum;
                        ReadyForNextRound(server, playerId, roundNum, null, true);
                    }
                    else
                    {
                        AbandonGame(server, playerId, roundNum, roundTimeMs);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the player FORFEIT and adds them to the current forfeit list. On their own turn,
        /// the round is forced to end as a forfeited skip, which also returns their letters. Off
        /// turn, their letters go back to the bag, and if only one player is left the round is
        /// forced to end too. In delayed games both forced cases then try to move on. A lock on
        /// RoundNumLock re-enters when the same thread already holds it, as TryAbandonGame does.
        /// </summary>
        private void AbandonGame(ClassicServer server, string playerId, int roundNum, int roundTimeMs)
        {
            if (PersistentGamePlayerIds.Contains(playerId))
            {
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 15", true);
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 15", false);
                    if (roundNum == CurrentPlayedRoundNum)
                    {
                        HandlePlayerStoppedPlaying(server, playerId);

                        SpecPlayersInfo.TryRemove(playerId, out _);
                        PersistentGamePlayersInfos[playerId].PlayerGameState = PlayerGameState.FORFEIT;
                        ForfeitPlayerIds.Add(playerId);

                        BroadcastPersistentGamePlayersInfosUpdateMessage(server);

                        var mightEndGameSoon = false;
                        if (IsStillPlayingPlayers)
                        {
                            var isTurnToPlay = IsTurnToPlay(playerId);
                            if (isTurnToPlay)
                            {
                                mightEndGameSoon = true;
                                TryForceTriggerNextRound(server, roundTimeMs, true);
                            }
                            else if (PlayingPlayersNumber == 1)
                            {
                                HandlePlayerForfeitHandLetters(playerId);
                                mightEndGameSoon = true;
                                TryForceTriggerNextRound(server, roundTimeMs);
                            }
                            else
                            {
                                HandlePlayerForfeitHandLetters(playerId);
                            }
                        }
                        else
                        {
                            Logger.LogError(" ERROR | Some players should still be playing");
                        }

                        SendForfeitToBackupServer(server, playerId);

                        if (mightEndGameSoon && IsDelayedGame)
                        {
                            TryGoToNextRoundOrEndGame(server, playerId);
                        }
                    }
                    else
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 15-1", Logger.LockState.Release);
                        throw new Exception("Bad RoundNum");
                    }
                }

                Logger.TryLogLockInfo(RoomId + " RoundNumLock 15-2", Logger.LockState.Release);
            }
            else
            {
                throw new Exception("Players should contain player's ID");
            }
        }

        /// <summary>
        /// Only game players may cancel, and only with the current round number; anything else
        /// throws.
        /// </summary>
        public void TryCancelPreviousRound(ClassicServer server, string playerId, int roundNum)
        {
            if (PersistentGamePlayerIds.Contains(playerId))
            {
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 16", true);
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 16", false);
                    if (roundNum == CurrentPlayedRoundNum)
                    {
                        CancelPreviousRound(server);
                    }
                    else
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 16-1", Logger.LockState.Release);
                        throw new Exception("Bad RoundNum");
                    }
                }

                Logger.TryLogLockInfo(RoomId + " RoundNumLock 16-2", Logger.LockState.Release);
            }
            else
            {
                throw new Exception("Players should contain player's ID");
            }
        }

        /// <summary>
        /// Undoes the last recorded round: its result is removed and the round number goes back by
        /// one. If its word counted, the letters drawn after it return to the bag. If it was a
        /// switch, the current hand goes back to the bag and the hand from before the switch is
        /// taken out again. The player's hand becomes the round's starting hand, and the turn
        /// returns to that player with a fresh clock.
        /// </summary>
        private void CancelPreviousRound(ClassicServer server)
        {
            var roundNumToCancel = CurrentPlayedRoundNum - 1;

            Logger.TryLogLockInfo(RoomId + " RoundsResults 4", true);
            lock (RoundsResults)
            {
                Logger.TryLogLockInfo(RoomId + " RoundsResults 4", false);
                if (!RoundsResults.TryRemove(roundNumToCancel, out var roundResult))
                {
                    throw new Exception("Round was not removed from RoundsResults");
                }

                CurrentPlayedRoundNum--;

                if (roundResult.HasWordBeenValidated)
                {
                    if (!roundResult.HasBeenRightlyContested)
                    {
                        foreach (var addedLetter in roundResult.HandLettersUnused
                                     .GetNewlyAddedLetters(PlayersHandLetters[roundResult.PlayerId])
                                     .GetEnumerableLetters)
                        {
                            GameLettersPull.Add(addedLetter);
                        }
                    }
                }
                else if (roundResult.HasLettersBeenSwitched)
                {
                    foreach (var goneLetter in PlayersHandLetters[roundResult.PlayerId].GetEnumerableLetters)
                    {
                        GameLettersPull.Add(goneLetter);
                    }

                    foreach (var backLetter in roundResult.HandLetters.GetEnumerableLetters)
                    {
                        GameLettersPull.Remove(backLetter);
                    }
                }

                PlayersHandLetters[roundResult.PlayerId] = new HandLetters(roundResult.HandLetters);

                // Reopening reads round CurrentPlayedRoundNum - 1 among the remaining results and
                // makes it contestable again in manual mode if its word still counts.
                if (RoundsResults.Any())
                {
                    var prevRoundResult = RoundsResults[CurrentPlayedRoundNum - 1];
                    if (IsContestManual && prevRoundResult.HasWordBeenValidated &&
                        !prevRoundResult.HasBeenRightlyContested)
                    {
                        prevRoundResult.ContestState = ContestState.CAN_BE_CONTESTED;
                    }
                }

                TmpCheckLettersPull();
                PlayerTurnIndex = PlayersOrder.IndexOf(roundResult.PlayerId);
            }

            Logger.TryLogLockInfo(RoomId + " RoundsResults 4", Logger.LockState.Release);

            StartRoundTimeMs = StopwatchUtils.CurrentTickTimeMillis();
            RoundStartPauseTimeMs = null;

            // Resets the spectator word display for each game player that has spectator info.
            foreach (var playerInfo in PersistentGamePlayersInfos.Values)
            {
                if (SpecPlayersInfo.ContainsKey(playerInfo.Id))
                {
                    TryGetAddSpecPlayerInfo(playerInfo.Id).ResetWordValues();
                }
            }

            BroadcastCancelPreviousRoundMessage(server);

            var matchId = MatchId;
            // These values are captured when the callback is queued, so they reflect the state
            // right after the cancel. The round number given is the cancelled round plus one.
            var roundNum = CurrentPlayedRoundNum + 1;
            var gameLettersPull = new List<char>(GameLettersPull);
            var playersHandLetters = PlayersOrder.Select(playerId => new HandLetters(PlayersHandLetters[playerId]))
                .ToList();
            ServerBackupHandler?.AddCallbackToQueue(() =>
            {
                // On a local server this callback should never run; AssertTool.ShouldNotBeCalled
                // flags it and nothing is sent.
                if (server.IsLocal)
                {
                    AssertTool.ShouldNotBeCalled();
                    return Task.CompletedTask;
                }

                return ServerBackupCancelPreviousRound.Run(server, this, matchId, roundNum, playersHandLetters,
                    gameLettersPull);
            });
        }

        private void BroadcastCancelPreviousRoundMessage(IServer server)
        {
            var payload = new RoundNumPayload(RoomId, CurrentPlayedRoundNum);
            var message = new Message(MessageType.CANCEL_PREVIOUS_ROUND, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Captures the forfeiting player's index and a copy of the bag after that player's letters
        /// were returned to it.
        /// </summary>
        private void SendForfeitToBackupServer(ClassicServer server, string playerId)
        {
            var matchId = MatchId;
            var playerIndex = PlayersOrder.IndexOf(playerId);
            var gameLettersPull = new List<char>(GameLettersPull);
            ServerBackupHandler?.AddCallbackToQueue(() =>
                ServerBackupSendForfeit(server, matchId, playerIndex, gameLettersPull));
        }

        protected virtual Task ServerBackupSendForfeit(ClassicServer server, int matchId,
            int playerIndex, List<char> gameLettersPull)
        {
            return ServerBackupForfeit.Run(server, this, matchId, playerIndex, gameLettersPull);
        }

        /// <summary>
        /// Consistency check: the bag recomputed from rounds and hands must hold the same letters
        /// as GameLettersPull, ignoring order. Otherwise it throws with both contents, showing
        /// jokers as '?'.
        /// </summary>
        private void TmpCheckLettersPull()
        {
            var lettersPull1 = DynamicGameLettersPull;
            var lettersPull2 = new List<char>(GameLettersPull);
            lettersPull1.Sort();
            lettersPull2.Sort();

            if (!lettersPull1.SequenceEqual(lettersPull2))
            {
                throw new Exception("DynamicGameLettersPull != GameLettersPull:" +
                                    "\n" +
                                    string.Join("", lettersPull1).Replace(' ', '?') +
                                    "\n" +
                                    string.Join("", lettersPull2).Replace(' ', '?'));
            }
        }

        /// <summary>
        /// The base set, minus the letters of every word that counted (validated and not rightly
        /// contested), minus all current hands in PlayersOrder. Switched letters need no entry,
        /// since GoToNextRoundOrEndGame puts them back in the bag. List.Remove drops one occurrence
        /// per letter.
        /// </summary>
        private List<char> DynamicGameLettersPull
        {
            get
            {
                var lettersPull = BaseLettersPull.GetBase;
                foreach (var roundResult in RoundsResults.Values)
                {
                    if (roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested)
                    {
                        foreach (var wordLetterUsed in roundResult.HandWordLettersUsed)
                        {
                            lettersPull.Remove(wordLetterUsed);
                        }
                    }
                }

                foreach (var playerHandLetters in PlayersOrder.Select(playerId => PlayersHandLetters[playerId]))
                {
                    foreach (var handLetter in playerHandLetters.GetEnumerableLetters)
                    {
                        lettersPull.Remove(handLetter);
                    }
                }

                return lettersPull;
            }
        }

        /// <summary>
        /// Time left in ms: PlayerTime seconds times 1000, plus extra minutes when asked for, minus
        /// all time recorded in this player's past rounds; the current round is not subtracted.
        /// Example: PlayerTime 600, one extra minute and 450000 ms in past rounds give 600000 +
        /// TimeTool.MinToMs(1) - 450000.
        /// </summary>
        protected virtual int GetPlayerTimeLeft(string playerId, bool includeAdditionalMinute = true)
        {
            return TimeSettings.PlayerTime * 1000 +
                   (includeAdditionalMinute ? GetAdditionalMinuteMs(playerId) : 0) -
                   GetPastRoundsSpentTimeMs(playerId);
        }

        private int GetPastRoundsSpentTimeMs(string playerId)
        {
            return RoundsResults.Values.Where(roundResult => roundResult.PlayerId.Equals(playerId))
                .Sum(roundResult => roundResult.TimeMs);
        }

        private bool HasPlayerTimeLeft(string playerId)
        {
            return !UseChrono || GetPlayerTimeLeft(playerId) > 0;
        }

        /// <summary>
        /// True without chrono. Otherwise true when any playing player has time left.
        /// </summary>
        private bool HasSomePlayerTimeLeft =>
            !UseChrono || PlayersOrder.Where(IsPlaying).Any(
                playerId => GetPlayerTimeLeft(playerId) > 0);

        /// <summary>
        /// Whether the chrono is used depends only on IsDelayedGame, through
        /// ClassicClient.StaticUseChrono.
        /// </summary>
        private bool UseChrono => ClassicClient.StaticUseChrono(IsDelayedGame);

        /// <summary>
        /// Counts one minute if it is this player's turn and the extra minute is active, plus one
        /// for each of their past rounds that had it. Example: two such past rounds and one active
        /// now give TimeTool.MinToMs(3).
        /// </summary>
        private int GetAdditionalMinuteMs(string playerId)
        {
            var allAdMinusTime = IsTurnToPlay(playerId) && AdditionalMinuteCurrentlyTriggered ? 1 : 0;
            allAdMinusTime += RoundsResults.Values.Where(roundResult => roundResult.PlayerId.Equals(playerId)).Sum(
                roundResult => roundResult.AdditionalMinuteTriggered ? 1 : 0);
            return TimeTool.MinToMs(allAdMinusTime);
        }

        /// <summary>
        /// Resolves the contest window of previousRoundNum, which must be the round just before the
        /// current one. A contest of an invalid round undoes it for its player: the letters drawn
        /// after it return to the bag and the hand goes back to the round's starting hand. Whatever
        /// the outcome, the contest state is set, a contest or timeout backup is queued, and the
        /// result is broadcast.
        /// </summary>
        public void HandleContestResult(IServer server, string playerId, int previousRoundNum, bool contest)
        {
            Logger.TryLogLockInfo(RoomId + " Players 5", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 5", false);

                if (Players.ContainsKey(playerId))
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 17", true);
                    lock (RoundNumLock)
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 17", false);
                        if (previousRoundNum == CurrentPlayedRoundNum - 1)
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundsResults 5", true);
                            lock (RoundsResults)
                            {
                                Logger.TryLogLockInfo(RoomId + " RoundsResults 5", false);
                                if (!RoundsResults.ContainsKey(previousRoundNum))
                                {
                                    Logger.TryLogLockInfo(RoomId + " RoundsResults 5-1", Logger.LockState.Release);
                                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 17-2", Logger.LockState.Release);
                                    Logger.TryLogLockInfo(RoomId + " Players 5-1", Logger.LockState.Release);
                                    throw new Exception("RoundsResults should contain previousRoundNum");
                                }

                                var roundResult = RoundsResults[previousRoundNum];

                                if (contest && roundResult.IsInvalid)
                                {
                                    var playerHandLetters = PlayersHandLetters[roundResult.PlayerId];
                                    var newLettersPicked = roundResult.HandLettersUnused.GetNewlyAddedLetters(playerHandLetters);
                                    PlayersHandLetters[roundResult.PlayerId] = new HandLetters(roundResult.HandLetters);
                                    GameLettersPull.AddRange(newLettersPicked.ToString());
                                }

                                roundResult.ContestState = contest ? ContestState.CONTESTED : ContestState.NOT_CONTESTED;

                                if (contest)
                                {
                                    ServerBackupHandler?.AddCallbackToQueue(() =>
                                        SendBackupContest(server, playerId, roundResult));
                                }
                                else
                                {
                                    ServerBackupHandler?.AddCallbackToQueue(() => SendBackupContestTimeout(server));
                                }

                                BroadcastContestResultInfo(server, contest);
                            }

                            Logger.TryLogLockInfo(RoomId + " RoundsResults 5-2", Logger.LockState.Release);
                        }
                        else
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundNumLock 17-3", Logger.LockState.Release);
                            Logger.TryLogLockInfo(RoomId + " Players 5-2", Logger.LockState.Release);
                            throw new Exception("Bad RoundNum");
                        }
                    }

                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 17-1", Logger.LockState.Release);
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 5-3", Logger.LockState.Release);
                    throw new Exception("Players should contain player's ID");
                }
            }

            Logger.TryLogLockInfo(RoomId + " Players 5-4", Logger.LockState.Release);
        }


        /// <summary>
        /// The round reported is the one just before the current round, the one whose contest
        /// window closed.
        /// </summary>
        private void BroadcastContestResultInfo(IServer server, bool contested)
        {
            var payload = new ClassicContestResultPayload(RoomId, CurrentPlayedRoundNum - 1, contested);
            var message = new Message(MessageType.CONTEST_TIME_ENDED_INFO, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        private void BroadcastAdditionalMinuteInfo(IServer server, string playerId)
        {
            var payload = new AdditionalMinuteInfoPayload(RoomId, CurrentPlayedRoundNum, playerId);
            var message = new Message(MessageType.ADDITIONAL_MINUTE_INFO, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Sets the extra minute for the current turn. It stays active until GoToNextRoundOrEndGame
        /// clears it, and RoundEnded saves it into the round result. playerId is only checked for
        /// presence and named in the broadcast.
        /// </summary>
        public void AddAdditionalMinute(IServer server, string playerId, int roundNum)
        {
            Logger.TryLogLockInfo(RoomId + " Players 6", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 6", false);
                if (Players.ContainsKey(playerId))
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 18", true);
                    lock (RoundNumLock)
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 18", false);
                        if (roundNum == CurrentPlayedRoundNum)
                        {
                            AdditionalMinuteCurrentlyTriggered = true;
                            ServerBackupHandler?.AddCallbackToQueue(() => SendBackupAdditionalMinute(server));
                            BroadcastAdditionalMinuteInfo(server, playerId);
                        }
                        else
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundNumLock 18-2", Logger.LockState.Release);
                            Logger.TryLogLockInfo(RoomId + " Players 6-1", Logger.LockState.Release);
                            throw new Exception("Bad RoundNum");
                        }
                    }

                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 18-1", Logger.LockState.Release);
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 6-2", Logger.LockState.Release);
                    throw new Exception("Players should contain player's ID");
                }
            }

            Logger.TryLogLockInfo(RoomId + " Players 6-3", Logger.LockState.Release);
        }

        /// <summary>
        /// Time spent in the current round, given only for a player in STARTED_GAME while the game
        /// runs; otherwise null. A null RoundSpentTimeMs is logged but still returned.
        /// </summary>
        protected override int? GetRoundSpentTimeMs(string playerId)
        {
            int? timeMsSpentInCurrentRound = null;
            if (IsGameInProgressAndNotEnded && PersistentGamePlayersInfos.ContainsKey(playerId) &&
                PersistentGamePlayersInfos[playerId].PlayerGameState == PlayerGameState.STARTED_GAME)
            {
                if (RoundSpentTimeMs == null)
                {
                    Logger.LogError("CLASSICERROR | RoundSpentTimeMs must not be null");
                }

                timeMsSpentInCurrentRound = RoundSpentTimeMs;
            }

            return timeMsSpentInCurrentRound;
        }

        /// <summary>
        /// A disconnect backup is queued only while the game runs, before the base removes the
        /// player.
        /// </summary>
        protected override void RemovePlayer(IServer server, OnlinePlayer onlinePlayer, bool isRoomMaster,
            int? roundSpentTimeMs)
        {
            if (IsGameInProgressAndNotEnded)
            {
                ServerBackupDisconnectPlayer(server, onlinePlayer.Id, roundSpentTimeMs);
            }

            base.RemovePlayer(server, onlinePlayer, isRoomMaster, roundSpentTimeMs);
        }

        /// <summary>
        /// On the first disconnect in a round, the time spent so far is stored on every game player
        /// so that a reconnection can rebuild the round clock; later disconnects leave it as is.
        /// The wait-for-reconnection clock also starts only once.
        /// </summary>
        protected override void HandlePlayingPlayerDisconnected(string playerId, int? roundSpentTimeMs)
        {
            base.HandlePlayingPlayerDisconnected(playerId, roundSpentTimeMs);

            if (!PersistentGamePlayersInfos[playerId].TimeMsSpentInCurrentRound.HasValue)
            {
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    playerInfo.TimeMsSpentInCurrentRound = roundSpentTimeMs;
                }
            }

            if (!WaitReconnectionStartTimeMs.HasValue)
            {
                WaitReconnectionStartTimeMs = StopwatchUtils.CurrentTickTimeMillis();
            }
        }

        protected override void HandlePlayerStoppedPlaying(IServer server, string playerId)
        {
            base.HandlePlayerStoppedPlaying(server, playerId);
        }

        /// <summary>
        /// Skips the current round for the turn player only if the round has no result yet.
        /// stopPlaying lets the skip go through when that player has left, and no delayed-game
        /// next-round message is requested.
        /// </summary>
        protected override void TryForceTriggerNextRound(IServer server,
            int roundTimeMs = 0, bool forfeited = false)
        {
            if (!RoundsResults.ContainsKey(CurrentPlayedRoundNum))
            {
                RoundSkipped(server, PlayersOrder[PlayerTurnIndex], CurrentPlayedRoundNum, roundTimeMs,
                    true, false, forfeited, false);
            }
        }

        /// <summary>
        /// Every occupied slot goes back to the bag and the player gets an empty hand of
        /// PulledLettersNumber slots, so DynamicGameLettersPull stays in step.
        /// </summary>
        private void HandlePlayerForfeitHandLetters(string playerId)
        {
            var playerHandLetters = PlayersHandLetters[playerId];
            foreach (var letter in playerHandLetters.LettersTable)
            {
                if (letter.HasValue)
                {
                    GameLettersPull.Add(letter.Value);
                }
            }

            PlayersHandLetters[playerId] = new HandLetters(GameSettings.PulledLettersNumber);
        }

        protected override void SendStartSpectateMessage(IServer server, string playerId)
        {
            var message = new Message(MessageType.ACCEPT_SPECTATE, server.Id,
                new ClassicSpecPlayersInfoPayload(RoomId,
                    new Dictionary<string, ClassicSpecPlayerInfo>(SpecPlayersInfo)));
            server.TrySendMessage(playerId, message);
        }

        /// <summary>
        /// No new game starts while the game is adjourned.
        /// </summary>
        protected override void TryTriggerNewGame(IServer server)
        {
            if (!IsGameAdjourned)
            {
                base.TryTriggerNewGame(server);
            }
        }

        /// <summary>
        /// Stamps the message with the server time, formatted with milliseconds and parsed back, so
        /// the payload time comes from the same string that is saved with the line. In delayed
        /// remote games that have a match id, it also records the last message time and notifies
        /// the game's players.
        /// </summary>
        public override void BroadcastTchatMessage(IServer server, TchatMessagePayload tchatMessagePayload)
        {
            var serverTimestamp = DateTools.ParseTchatTimestamp(
                DateTools.DateToString(DateTime.Now, "yyyy-MM-dd HH:mm:ss.fff"));
            TrackTchatLastMessages = IsDelayedGame && !server.IsLocal;
            tchatMessagePayload.ServerTimestamp = serverTimestamp;
            base.BroadcastTchatMessage(server, tchatMessagePayload);
            TrySaveTchat(new TchatLine(tchatMessagePayload.Player.Id,
                DateTools.DateToString(serverTimestamp, "yyyy-MM-dd HH:mm:ss.fff"),
                tchatMessagePayload.Text));

            if (IsDelayedGame
                && server is ClassicServer classicServer
                && !server.IsLocal
                && MatchId > 0)
            {
                TchatLastMessagesStore.Record(MatchId, tchatMessagePayload.Player.Id, serverTimestamp);
                classicServer.NotifyDgTchat(MatchId, tchatMessagePayload.Player.Id, serverTimestamp,
                    PlayersOrder, RoomPlayerIds);
            }
        }

        /// <summary>
        /// True when the stored match state said ended; otherwise computed by StaticIsGameEnded
        /// from the current state.
        /// </summary>
        protected override bool IsGameEnded =>
            IsMatchStateEnded || StaticIsGameEnded(PersistentGamePlayersInfos, RoundsResults, PlayersOrder,
                PlayersHandLetters, GameLettersPull, GetWaitForPlayersNextRoundReady, IsContestTime,
                HasSomePlayerTimeLeft);

        /// <summary>
        /// Checks run in this order. A multi-player game with one player left ends. Players still
        /// to confirm the next round, or an open contest, keep it going. No time left for anyone
        /// ends it, and so do three skips in a row for each playing player. Otherwise it ends when
        /// LettersHelper says no letters remain.
        /// </summary>
        private static bool StaticIsGameEnded(
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos,
            ConcurrentDictionary<int, ClassicRoundResult> roundResults,
            List<string> playersOrder, ConcurrentDictionary<string, HandLetters> playersHandLetters,
            IEnumerable<char> gameLettersPull, IEnumerable<string> waitForPlayersNextRoundReady, bool isContestTime,
            bool hasSomePlayerTimeLeft)
        {
            if (persistentGamePlayersInfos.Count > 1 &&
                GetPlayingPlayersNumber(persistentGamePlayersInfos) == 1)
            {
                return true;
            }

            if (waitForPlayersNextRoundReady.Any())
            {
                return false;
            }

            if (isContestTime)
            {
                return false;
            }

            if (!hasSomePlayerTimeLeft)
            {
                return true;
            }

            if (WereLast3RoundsSkipped(persistentGamePlayersInfos, roundResults, playersOrder))
            {
                return true;
            }

            return AreThereNoMoreLetters(playersHandLetters, gameLettersPull);
        }

        private static bool AreThereNoMoreLetters(ConcurrentDictionary<string, HandLetters> playersHandLetters,
            IEnumerable<char> gameLettersPull)
        {
            var localPlayersHandLetters = playersHandLetters.Values.ToList();
            return LettersHelper.IsTheEndOfClassicGame(gameLettersPull, localPlayersHandLetters);
        }

        /// <summary>
        /// Walks back from the highest round number as long as rounds were skipped, counting skips
        /// per playing player, and returns true as soon as every playing player has exactly 3.
        /// Example: players A and B with rounds 5 to 10 skipped alternately: at round 5 both counts
        /// reach 3. Fewer than 3 results, or a round that was not skipped, gives false.
        /// </summary>
        private static bool WereLast3RoundsSkipped(
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos,
            ConcurrentDictionary<int, ClassicRoundResult> roundResults, List<string> playersOrder)
        {
            if (roundResults.Count >= 3)
            {
                var playersSkippedRoundNumber = playersOrder.Where(playerId => IsPlaying(playerId, persistentGamePlayersInfos))
                    .ToDictionary(playerId => playerId, playerId => 0);
                for (var roundNum = roundResults.Keys.Max(); roundNum >= 1; roundNum--)
                {
                    if (!roundResults[roundNum].HasRoundBeenSkipped)
                    {
                        break;
                    }

                    var playerId = roundResults[roundNum].PlayerId;
                    if (playersSkippedRoundNumber.ContainsKey(playerId))
                    {
                        playersSkippedRoundNumber[playerId] += 1;
                        if (playersSkippedRoundNumber.Values.All(skippedRoundNumber => skippedRoundNumber == 3))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Restores a room from a retrieved match. Match state, turn index, extra-minute flag and
        /// round number are set first. Without a game context, the round is the number of recorded
        /// rounds plus one, e.g. 12 rounds give round 13. Players must load before rounds, because
        /// round results refer to players by their PlayersOrder index. Returns null on success or
        /// an error text.
        /// </summary>
        public string LoadRoom<Gsb>(ClassicServer server, RetrievedBaseClassicMatchInfo<Gsb, Msb, Cs> match,
            int botLevel = 0) where Gsb : GameWithRoundSettingsBackupJson
        {
            Logger.Log("Loading room with MatchId = " + match.MatchId + "...");

            MatchId = match.MatchId;
            IsGameAdjourned = match.State == MatchState.ADJOURNED;
            IsMatchStateEnded = match.State == MatchState.ENDED;
            UpdateLoadRoomAskingGameFutureState(match);
            UpdateWaitForOpponentAcceptRoomLoad(match.State);

            var recRoundsNumber = match.GameSettingsBackup.Rounds?.Count ?? 0;

            var gameContext = match.GameContext;
            PlayerTurnIndex = gameContext?.PlayerIndex ?? 0;
            AdditionalMinuteCurrentlyTriggered = gameContext?.HasAdditionalMinuteBeenTriggered ?? false;
            CurrentPlayedRoundNum = gameContext?.RoundNum ?? recRoundsNumber + 1;

            if (gameContext != null)
            {
                // Bag letters are stored with '?' for jokers, which the room holds as ' '.
                var lettersPull = gameContext.LettersPull;
                foreach (var letter in lettersPull)
                {
                    GameLettersPull.Add(letter == '?' ? ' ' : letter);
                }

                // The round clock restarts from the time already spent, or from now on the first
                // round of a bot game. Otherwise it stays unset until a reconnection sets it.
                var isFirstRound = botLevel > 0 && CurrentPlayedRoundNum == 1 && recRoundsNumber == 0 &&
                                   gameContext.RoundTimeSpentMs <= 0;
                if (gameContext.RoundTimeSpentMs > 0 || isFirstRound)
                {
                    StartRoundTimeMs = StopwatchUtils.CurrentTickTimeMillis() -
                                       Math.Max(0, gameContext.RoundTimeSpentMs);
                }
                else
                {
                    StartRoundTimeMs = null;
                }
            }

            UpdateLoadRoomPlayerAskingForCancelIndex(gameContext);

            var errorMsg = LoadRoomPlayersInfo(server, match, PlayersOrder, PersistentGamePlayersInfos,
                PlayersHandLetters, ForfeitPlayerIds, CurrentPlayedRoundNum);
            if (errorMsg != null)
            {
                Logger.Log("Room loading failed (MatchId = " + MatchId + "): " + errorMsg);
                return errorMsg;
            }

            var recMatchSettings = match.MatchSettings;
            Settings = recMatchSettings.ClassicSettings;
            TimeSettings = GetTimeSettings(recMatchSettings);

            var gameSettings = (GameWithRoundSettingsBackupJson)match.GameSettingsBackup;
            GameSettings = gameSettings.GameSettings;
            IsJokerGame = gameSettings.IsJokerGame;
            OdsNum = gameSettings.OdsNum;

            var roundResultErrorMsg = LoadRoomRoundResults(match, RoundsResults, PlayersOrder);
            if (roundResultErrorMsg == null)
            {
                Logger.Log("Room loaded (MatchId = " + MatchId + ")");
            }
            else
            {
                Logger.Log("Room loading failed (MatchId = " + MatchId + ")");
            }

            // Bot games replace the bag with the value recomputed from rounds and hands.
            if (botLevel > 0)
            {
                GameLettersPull.Clear();
                GameLettersPull.AddRange(DynamicGameLettersPull);
            }

            return roundResultErrorMsg;
        }

        protected virtual void UpdateLoadRoomPlayerAskingForCancelIndex(GameContextBackupJson gameContext)
        {
        }

        protected virtual void UpdateWaitForOpponentAcceptRoomLoad(MatchState matchState)
        {
        }

        protected virtual void UpdateLoadRoomAskingGameFutureState<Gsb>(RetrievedBaseClassicMatchInfo<Gsb, Msb, Cs> match)
            where Gsb : GameWithRoundSettingsBackupJson
        {
            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
        }

        /// <summary>
        /// Adds each stored player, in order, to PlayersOrder, the infos and the hands, reading '?'
        /// as the joker ' '. A player with no id becomes the placeholder "virtual_mm" in
        /// STARTED_GAME. Returns an error text when a player cannot be instantiated or no longer
        /// exists. Players whose forfeit round is the current round go into the forfeit list.
        /// </summary>
        private static string LoadRoomPlayersInfo<Gsb>(ClassicServer server, RetrievedBaseClassicMatchInfo<Gsb, Msb, Cs> match,
            List<string> playersOrder,
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos,
            ConcurrentDictionary<string, HandLetters> playersHandLetters, List<string> forfeitPlayerIds,
            int currentPlayedRoundNum) where Gsb : GameWithRoundSettingsBackupJson
        {
            foreach (var player in match.Players)
            {
                var isMatchmakingPlayer = string.IsNullOrEmpty(player.Id);
                var playerId = isMatchmakingPlayer ? "virtual_mm" : player.Id;

                ClassicOnlinePlayer classicOnlinePlayer;
                if (isMatchmakingPlayer)
                {
                    classicOnlinePlayer = ClassicOnlinePlayer.InstantiateMatchmakingPlayer();
                }
                else
                {
                    if (!server.TryInstantiatePlayerFromId(playerId, out classicOnlinePlayer,
                            player.FirstName, player.LastName, false, "backup-game-restoration"))
                    {
                        return "La base des licencié(e)s est temporairement indisponible. Veuillez réessayer dans quelques instants.";
                    }

                    if (classicOnlinePlayer == null)
                    {
                        return "Les informations d'une personne dans cette partie ne sont plus disponibles.";
                    }
                }

                // Time already spent in the round is stored only when it is positive.
                int? timeMsSpentInCurrentRound =
                    match.GameContext?.RoundTimeSpentMs > 0 ? match.GameContext.RoundTimeSpentMs : null;
                var playerState = isMatchmakingPlayer ? PlayerGameState.STARTED_GAME : player.PlayerState;
                var persistentPlayerClassicInfo = new PersistentPlayerInfo<ClassicOnlinePlayer>(classicOnlinePlayer,
                    playerState, teamId: null, player.Color, timeMsSpentInCurrentRound);

                playersOrder.Add(playerId);
                persistentGamePlayersInfos.TryAdd(playerId, persistentPlayerClassicInfo);
                playersHandLetters.TryAdd(playerId,
                    new HandLetters(player.HandLetters.Replace('?', ' '), match.GameSettingsBackup.PulledLetterNumber));

                if (player.ForfeitRoundNum == currentPlayedRoundNum)
                {
                    forfeitPlayerIds.Add(player.Id);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one result per stored round, resolving PlayerIndex through PlayersOrder. An empty
        /// word gives no word, and a null or empty swap string gives no swap. Any exception while
        /// building a result stops loading and returns its text.
        /// </summary>
        private static string LoadRoomRoundResults<Gsb>(RetrievedBaseClassicMatchInfo<Gsb, Msb, Cs> match,
            ConcurrentDictionary<int, ClassicRoundResult> roundsResults, List<string> playersOrder)
            where Gsb : GameWithRoundSettingsBackupJson
        {
            if (match.GameSettingsBackup.Rounds != null)
            {
                foreach (var kvPair in match.GameSettingsBackup.Rounds)
                {
                    var roundNum = kvPair.Key;
                    var roundBackup = kvPair.Value;

                    var word = !string.IsNullOrEmpty(roundBackup.Word)
                        ? OnlineWord.BuildFromServerInfo(roundBackup.Word, roundBackup.Position, roundBackup.Score,
                            roundBackup.IsScrabble)
                        : null;
                    List<char> switchedLetters = null;
                    // A swap saved as ">" or its HTML-escaped form "&gt;" is treated as no swap.
                    var isInvalidSwitchedLetters = roundBackup.SwitchedLetters is ">" or "&gt;";

                    if (!string.IsNullOrEmpty(roundBackup.SwitchedLetters) && !isInvalidSwitchedLetters)
                    {
                        switchedLetters = roundBackup.SwitchedLetters.ToList();
                    }

                    var lettersOnBoardYetIndices = new List<int>();
                    if (roundBackup.LettersOnBoardYetIndices != null)
                    {
                        lettersOnBoardYetIndices.AddRange(roundBackup.LettersOnBoardYetIndices);
                    }

                    var invalidWords = roundBackup.InvalidWords != null
                        ? new List<string>(roundBackup.InvalidWords)
                        : null;
                    var forfeitPlayerIds = match.Players.Where(player => player.ForfeitRoundNum == roundNum)
                        .Select(player => player.Id).ToList();
                    var startDate = !string.IsNullOrEmpty(roundBackup.StartDate)
                        ? (DateTime?)DateTools.ConvertToDateTime(roundBackup.StartDate, "yyyy-MM-dd HH:mm:ss")
                        : null;
                    try
                    {
                        var roundResult = new ClassicRoundResult(playersOrder[roundBackup.PlayerIndex], startDate, word,
                            new HandLetters(roundBackup.HandLetters.Replace('?', ' '),
                                match.GameSettingsBackup.GameSettings.PulledLettersNumber),
                            lettersOnBoardYetIndices, switchedLetters, roundBackup.TimeMs, invalidWords,
                            roundBackup.ContestState, roundBackup.AdditionalMinuteTriggered,
                            roundBackup.HasTimeExpired, forfeitPlayerIds);
                        roundsResults.TryAdd(roundNum, roundResult);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("CLASSIC ERROR: " + roundBackup.HandLetters + " - " +
                                   match.GameSettingsBackup.GameSettings.PulledLettersNumber);
                        return e.ToString();
                    }
                }
            }

            return null;
        }

        public void HandleBackupProblem(IServer server, string action, string errorMessage)
        {
            var message = new Message(MessageType.BACKUP_GAME_ERROR, server.Id,
                ErrorMessagePayload.Build("Problème lors de l'action [" + action + "] : " + errorMessage));
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Pause and resume messages go only to bot players.
        /// </summary>
        public void PauseGame(IServer server)
        {
            var message = new Message(MessageType.PAUSE_GAME, server.Id, GameRoomIdPayload.Build(RoomId));
            server.TrySendMessage(message, BotPlayerIds);
        }

        public void ResumeGame(IServer server)
        {
            var message = new Message(MessageType.RESUME_GAME, server.Id, GameRoomIdPayload.Build(RoomId));
            server.TrySendMessage(message, BotPlayerIds);
        }

        /// <summary>
        /// A positive seconds value counts as time spent in both branches. On the player's turn,
        /// the round start moves earlier. Otherwise the last round, which must be theirs, gets the
        /// time added. Example: 10 seconds adds 10000 ms spent. Unknown players are ignored.
        /// </summary>
        public void TryModifyTime(ClassicServer server, string playerId, int seconds)
        {
            Logger.TryLogLockInfo(RoomId + " Players 7", true);
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 7", false);
                if (Players.ContainsKey(playerId))
                {
                    var addedTimeMs = seconds * 1000;
                    var isTurnToPlay = IsTurnToPlay(playerId);
                    if (isTurnToPlay)
                    {
                        StartRoundTimeMs -= addedTimeMs;
                    }
                    else
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundsResults 6", true);
                        lock (RoundsResults)
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundsResults 6", false);
                            var lastRoundResult = RoundsResults[CurrentPlayedRoundNum - 1];
                            AssertTool.AssertIsTrue(lastRoundResult.PlayerId.Equals(playerId));
                            lastRoundResult.TimeMs += addedTimeMs;
                        }

                        Logger.TryLogLockInfo(RoomId + " RoundsResults 6", Logger.LockState.Release);
                    }

                    BroadcastModifyTimeMessage(server, playerId, seconds);
                }
            }

            Logger.TryLogLockInfo(RoomId + " Players 7", Logger.LockState.Release);
        }

        private void BroadcastModifyTimeMessage(IServer server, string playerId, int seconds)
        {
            var payload = new ModifyPlayerTimePayload(RoomId, playerId, seconds);
            var message = new Message(MessageType.MODIFY_PLAYER_TIME, server.Id, payload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Keeps only players of this game, and sends ELO_UPDATE when at least one remains.
        /// </summary>
        public void TryUpdatePlayersElo(ClassicServer server, Dictionary<string, int> updatedPlayersElo)
        {
            var playersEloUpdate = new Dictionary<string, int>();
            Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 2", true);
            lock (PersistentGamePlayersInfos)
            {
                Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 2", false);
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    if (updatedPlayersElo.ContainsKey(playerInfo.Id))
                    {
                        playersEloUpdate.Add(playerInfo.Id, updatedPlayersElo[playerInfo.Id]);
                    }
                }
            }

            Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 2", Logger.LockState.Release);

            if (playersEloUpdate.Any())
            {
                var message = new Message(MessageType.ELO_UPDATE, server.Id,
                    new EloUpdatePayload(playersEloUpdate));
                server.TrySendMessage(message, RoomPlayerIds);
            }
        }

        /// <summary>
        /// Replaces the stored changes. A null map leaves them cleared and sends nothing.
        /// </summary>
        private void RefreshEloEvol(IServer server, Dictionary<string, int> playersEloEvol)
        {
            PlayersEloEvol.Clear();
            if (playersEloEvol != null)
            {
                foreach (var playerEloEvol in playersEloEvol)
                {
                    if (!PlayersEloEvol.TryAdd(playerEloEvol.Key, playerEloEvol.Value))
                    {
                        Logger.Log("Player's rank evolution of " + playerEloEvol.Key + " was not added to " +
                                   "PlayersEloEvol");
                    }
                }

                BroadcastEloEvol(server, playersEloEvol);
            }
        }

        private void BroadcastEloEvol(IServer server, Dictionary<string, int> playersEloEvol)
        {
            var serverMessage = new Message(MessageType.ELO_EVOL_UPDATE, server.Id,
                new EloUpdatePayload(playersEloEvol));
            server.TrySendMessage(serverMessage, RoomPlayerIds);
        }

        /// <summary>
        /// Ranked games forward ranks and rank changes; then a human facing a bot may be moved to a
        /// clone room.
        /// </summary>
        public void BackupEndGameSuccess(ClassicServer server, EndMatchResponse endMatchResponse, bool isRanked)
        {
            if (isRanked)
            {
                server.RanksRetrieved(endMatchResponse.PlayersElo);
                RefreshEloEvol(server, endMatchResponse.PlayersEloEvol);
            }

            TryMovePlayerToCloneRoom(server);
        }

        /// <summary>
        /// Works only on a remote server. It picks a non-bot game player still in the room (the
        /// last one found) and requires a bot that is still playing. No move happens during
        /// maintenance or while it is being prepared.
        /// </summary>
        private void TryMovePlayerToCloneRoom(ClassicServer server)
        {
            string playerId = null;
            var isBotPresent = false;
            if (!server.IsLocal)
            {
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    if (OnlineBotHelper.IsBot(playerInfo.Id))
                    {
                        if (playerInfo.IsPlaying)
                        {
                            isBotPresent = true;
                        }
                    }
                    else if (Players.ContainsKey(playerInfo.Id))
                    {
                        playerId = playerInfo.Id;
                    }
                }
            }

            if (playerId != null && isBotPresent && !server.IsRennetoServerInMaintenance &&
                !server.IsPreparingRennetoMaintenance)
            {
                server.MoveToCloneRoom(playerId, RoomId);
            }
        }

        /// <summary>
        /// A running game against a bot is cancelled without starting a new one; any other running
        /// game is adjourned.
        /// </summary>
        public void ServerUpdateShutdown(ClassicServer server)
        {
            if (IsGameInProgressAndNotEnded)
            {
                if (IsAgainstBot)
                {
                    AcceptCancelGame(server, false);
                }
                else
                {
                    AcceptAdjournGame(server);
                }
            }
        }

        private void SaveAllTchat()
        {
            if (UnsavedTchat.Any())
            {
                TrySaveTchat(UnsavedTchat.ToArray());
                UnsavedTchat.Clear();
            }
        }

        /// <summary>
        /// Lines are buffered while MatchId is 0. Otherwise the match id and a copy of the lines
        /// are captured, and saving runs on the chat task chain.
        /// </summary>
        private void TrySaveTchat(params TchatLine[] tchatLines)
        {
            if (MatchId == 0)
            {
                UnsavedTchat.AddRange(tchatLines);
                return;
            }

            var matchId = MatchId;
            var tchatLinesToSave = tchatLines.ToArray();
            QueueTchatBackupOperation(() => SaveTchat(matchId, tchatLinesToSave), "logging tchat line");
        }

        /// <summary>
        /// Creates the folder and file as needed and inserts all lines in one transaction, creating
        /// the table on first use. For tracked games it then records the line times in
        /// TchatLastMessagesStore. The connection is closed in finally.
        /// </summary>
        private void SaveTchat(int matchId, TchatLine[] tchatLines)
        {
            var dbConnection = GetTchatBackupDb(matchId, true);
            if (dbConnection == null) return;

            try
            {
                using (var transaction = dbConnection.BeginTransaction())
                {
                    if (!DatabaseTool.DoesTableExist(dbConnection, "tchat_backup"))
                    {
                        SqliteHelper.CreateTable<TchatLine>(dbConnection);
                    }

                    foreach (var tchatLine in tchatLines)
                    {
                        SqliteHelper.Insert(dbConnection, tchatLine);
                    }

                    transaction.Commit();
                }

                if (TrackTchatLastMessages)
                {
                    foreach (var tchatLine in tchatLines)
                    {
                        TchatLastMessagesStore.Record(matchId, tchatLine.PlayerId,
                            DateTools.ParseTchatTimestamp(tchatLine.Timestamp));
                    }
                }
            }
            finally
            {
                DatabaseTool.CloseReadOnlyDatabase(dbConnection);
            }
        }
    }
}
