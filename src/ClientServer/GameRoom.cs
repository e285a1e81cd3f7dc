/*
 * Runs one multiplayer game room on a server. It tracks who is in the room, each entry's state
 * (not ready, ready, waiting, spectating), colors and teams, the room settings, and a round
 * counter where zero means no game has started. Joining and leaving go through TryAddPlayer and
 * TryRemovePlayer. SetPlayerReadyToStartGame starts the game once every non-spectating entry is
 * ready. ReadyForNextRound moves to the next round, or ends the game, once every playing
 * participant has reported. Public entry points lock Players first, then RoundNumLock, then
 * GameAndTimeSettingsLock or RoundInfo, and log each lock step; derived classes supply payloads,
 * messages, the end-of-game test and the forced next round.
 */
using Board;
using TalreLia.connection.clientserver;
using Game;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tools;
using UnityEngine;
using Utils;

namespace ClientServer
{
    /// <summary>
    /// The type parameters let each game mode plug in its own settings, time settings, per-round
    /// info, round results, spectator info, payload and player types, while the room flow shared by
    /// all modes stays in this class.
    /// </summary>
    public abstract class GameRoom<Ogs, Ts, Rpi, Rr, Spi, Bwup, Gsp, Op> : IGameRoom 
        where Ogs : OnlineGameSettings
        where Ts : TimeSettings
        where Rpi : BaseRoundPlayerInfo
        where Rr : BaseRoundResult
        where Spi : BaseSpecPlayerInfo
        where Bwup : BestWordPayload
        where Gsp : GameSettingsPayload
        where Op : OnlinePlayer
    {
        /// <summary>
        /// Guards CurrentPlayedRoundNum and the decision to start a game. In every method here that
        /// takes both locks, Players is locked first and this one second; callers that nest them
        /// must keep that order.
        /// </summary>
        protected object RoundNumLock { get; } = new object();
        /// <summary>
        /// Serializes background game generation (TriggerNewGame) with game and time settings
        /// updates, so a game is never generated while those settings are being replaced.
        /// </summary>
        protected object GameAndTimeSettingsLock { get; } = new object();

        /// <summary>
        /// Ordered palette: GetFirstUnusedColor walks it front to back and returns the first entry
        /// no room entry currently holds.
        /// </summary>
        protected abstract List<Color> PlayerColors { get; }
        /// <summary>
        /// PlayerJoinTeam indexes this map directly with the client's team id, so a team id missing
        /// from the map throws KeyNotFoundException.
        /// </summary>
        protected abstract Dictionary<string, Color> TeamsColor { get; }
        
        /// <summary>
        /// Stores the initial settings and creates empty collections. Every piece of per-game state
        /// starts empty.
        /// </summary>
        protected GameRoom(string roomId, string roomName, 
            GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel, Ts timeSettings, ChronoOptions chronoOptions,
            Ogs settings)
        {
            RoomId = roomId;
            RoomName = roomName;
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
            VocLevel = vocLevel;
            TimeSettings = timeSettings;
            ChronoOptions = chronoOptions;
            Settings = settings;
            Players = new ConcurrentDictionary<string, GameRoomPlayer>();
            PersistentGamePlayersInfos = new ConcurrentDictionary<string, PersistentPlayerInfo<Op>>();
            RoundInfo = new ConcurrentDictionary<string, Rpi>();
            RoundsResults = new ConcurrentDictionary<int, Rr>();
            SpecPlayersInfo = new ConcurrentDictionary<string, Spi>();
            // Zero makes IsGameInProgress false, so the room starts in lobby mode where settings,
            // teams and readiness can change.
            CurrentPlayedRoundNum = 0;
        }

        /// <summary>
        /// When true, RemovePlayer leaves a departing participant in STARTED_GAME instead of
        /// LEFT_ROOM and keeps AskingGameFutureState unchanged.
        /// </summary>
        public virtual bool IsDelayedGame => false;
        public virtual bool CanDeleteEmptyRoom => true;

        public string RoomId { get; }
        public string RoomName { get; }
        /// <summary>
        /// Every entry in the room, players and spectators alike, keyed by player id; this object
        /// is also the lock that most public methods take first.
        /// </summary>
        public ConcurrentDictionary<string, GameRoomPlayer> Players { get; }
        /// <summary>
        /// Snapshot of who took part in the current game. It is rebuilt from ready entries in
        /// StartGame and cleared when a new game is generated. Entries stay after their player
        /// leaves, which is what lets CanReconnect and TryAddPlayer recognise a returning
        /// participant.
        /// </summary>
        protected ConcurrentDictionary<string, PersistentPlayerInfo<Op>> PersistentGamePlayersInfos { get; }
        /// <summary>
        /// Keyed by round number. In TryAddPlayer, a result already stored for the current round
        /// marks the pause between turns, and newcomers are refused then.
        /// </summary>
        protected ConcurrentDictionary<int, Rr> RoundsResults { get; }
        /// <summary>
        /// One entry per player for the current round only; cleared in StartGame and on every round
        /// advance.
        /// </summary>
        protected ConcurrentDictionary<string, Rpi> RoundInfo { get; }
        /// <summary>
        /// Filled lazily by TryGetAddSpecPlayerInfo; cleared at game start, game generation and
        /// game end, and per entry when someone leaves or ends the game.
        /// </summary>
        protected ConcurrentDictionary<string, Spi> SpecPlayersInfo { get; }
        /// <summary>
        /// 0 means no game; StartGame sets 1 and GoToNextRoundOrEndGame increments it even when the
        /// game ends. The value therefore stays above zero after the end until EndGenerateGame
        /// resets it, which is why IsGameEnded is needed alongside IsGameInProgress.
        /// </summary>
        public int CurrentPlayedRoundNum { get; protected set; }
        /// <summary>
        /// Tick time in milliseconds when the current round began. It is null before a game and
        /// after its end, and ResumeGame shifts it forward by the length of a pause.
        /// </summary>
        protected long? StartRoundTimeMs { get; set; }
        /// <summary>
        /// Cleared at game start, at each round change and on game generation.
        /// </summary>
        protected long? WaitReconnectionStartTimeMs { get; set; }
        /// <summary>
        /// Tick time when the current pause began. TryPauseGame only sets it while it is null, so
        /// with overlapping pauses the earliest one wins.
        /// </summary>
        protected long? RoundStartPauseTimeMs { get; set; }
        protected AskingOnlineGameFutureState AskingGameFutureState { get; set; }
        /// <summary>
        /// Counts every room entry, spectators included, so a spectating bot also makes this true.
        /// </summary>
        protected bool IsAgainstBot => Players.Any(player => OnlineBotHelper.IsBot(player.Value.PlayerId));

        protected Ogs Settings { get; set; }
        protected Ts TimeSettings { get; set; }
        protected ChronoOptions ChronoOptions { get; set; }
        protected GameSettings GameSettings { get; set; }
        protected bool IsJokerGame { get; set; }
        protected int OdsNum { get; set; }
        protected VocLevel VocLevel { get; set; }

        /// <summary>
        /// Stays true after the last round has ended, until a new game is generated; use
        /// IsGameInProgressAndNotEnded for a game that is still being played.
        /// </summary>
        protected bool IsGameInProgress => CurrentPlayedRoundNum > 0;
        public bool IsGameInProgressAndNotEnded => IsGameInProgress && !IsGameEnded;

        /// <summary>
        /// Lazy query over the concurrent dictionary, re-evaluated on each enumeration.
        /// </summary>
        public IEnumerable<string> PersistentGamePlayerIds => PersistentGamePlayersInfos.Values.Select(player => player.Id);

        /// <summary>
        /// Compares against every room entry's color, spectators included; spectators normally hold
        /// null after StartSpectate. Example: palette [red, blue] with one player already red
        /// returns blue. When the whole palette is taken it returns black, so several players can
        /// then share black.
        /// </summary>
        private Color GetFirstUnusedColor()
        {
            foreach (var color in PlayerColors)
            {
                if (!Players.Values.Any(player => player.Color.Equals(color)))
                {
                    return color;
                }
            }
            return Color.black;
        }

        /// <summary>
        /// Public rooms admit anyone. Private rooms admit players that SecurityTool allows, or
        /// those listed in the current game's persistent infos so they can come back.
        /// </summary>
        public virtual bool CanPlayerJoin(string playerId)
        {
            return IsPublic || SecurityTool.CanJoinPrivateRoom(playerId) || CanReconnect(playerId);
        }

        /// <summary>
        /// The newcomer is left out because TryAddPlayer has already sent it its own join-success
        /// message before this broadcast.
        /// </summary>
        private void BroadcastPlayerJoinedRoomMessage(IServer server, GameRoomPlayer newPlayer)
        {
            var payload = new RoomPlayerPayload(RoomId, newPlayer);
            Message message = new Message(MessageType.SOME_PLAYER_JOINED_ROOM, server.Id, payload);
            var playersExceptNewPlayer = Players.Values.Where(player => !newPlayer.PlayerId.Equals(player.PlayerId))
                .Select(player => player.PlayerId);
            server.TrySendMessage(message, playersExceptNewPlayer);
        }

        /// <summary>
        /// Called after the leaving player was removed from Players, so RoomPlayerIds no longer
        /// includes it.
        /// </summary>
        private void BroadcastPlayerLeftRoom(IServer server, OnlinePlayer player, string newRoomMasterId)
        {
            Message message = new Message(MessageType.SOME_PLAYER_LEFT_ROOM, server.Id, new PlayerLeftRoomPayload(RoomId, player, newRoomMasterId));
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// The same full player list is sent either as TEAMS_UPDATED or as PLAYERS_STATE,
        /// depending on teamsUpdated.
        /// </summary>
        protected void BroadcastPlayersState(IServer server, bool teamsUpdated = false)
        {
            // Every room entry receives the whole list, so clients can replace their state with it
            // rather than apply deltas.
            Message message = new Message(teamsUpdated ? MessageType.TEAMS_UPDATED : MessageType.PLAYERS_STATE, server.Id, 
                new RoomPlayersPayload(RoomId, Players.Values.ToList()));
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Acts only while a round number is set. If no entry is still playing, non-spectators are
        /// reset to not ready, colors are reassigned and a new game is generated. With no entries
        /// at all the loop finds nobody playing, so the result is also true.
        /// </summary>
        private void TriggerNewGameIfAllPlayersWaiting(IServer server)
        {
            bool allPlayersWaiting = true;
            if (IsGameInProgress)
            {
                foreach (var player in Players.Values)
                {
                    if (!player.IsSpectatingOrWaitingForNewGame)
                    {// player is playing
                        allPlayersWaiting = false;
                        break;
                    }
                }
            }
            else
            {
                // No game has started, so there is nothing to replace with a new one.
                allPlayersWaiting = false;
            }

            if (allPlayersWaiting)
            {
                foreach (var player in Players.Values)
                {
                    if (!player.IsSpectating)
                    {
                        player.SetNotReadyToPlay();
                    }
                }

                RefreshPlayersColor(server);
                TriggerNewGame(true, server);
            }
        }

        /// <summary>
        /// Generation runs on a thread-pool task, so the caller returns without waiting. The task
        /// holds only GameAndTimeSettingsLock, not Players or RoundNumLock, which lets callers
        /// already holding those locks schedule it without nesting.
        /// </summary>
        protected void TriggerNewGame(bool newGameAsked, IServer server)
        {
            Task.Run(() =>
            {
                Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 1");
                lock (GameAndTimeSettingsLock)
                {
                    Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 1", Logger.LockState.Acquire);
                    GenerateAndBroadcastNewGame(newGameAsked, server);
                }
                Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 1", Logger.LockState.Release);
            });
        }

        /// <summary>
        /// StartGenerateGame returns null when it succeeds; any other value is passed back and
        /// makes EndGenerateGame run with success set to false. EndGenerateGame runs in both cases.
        /// </summary>
        private string GenerateAndBroadcastNewGame(bool newGameAsked, IServer server)
        {
            string r = StartGenerateGame(newGameAsked, server);
            EndGenerateGame(newGameAsked, server, r == null);
            return r;
        }

        /// <summary>
        /// Clears the previous game's participants and spectator data. When a new game was asked
        /// for, it tells every room entry a new game is starting and refreshes their activity time.
        /// The base version always succeeds by returning null.
        /// </summary>
        protected virtual string StartGenerateGame(bool newGameAsked, IServer server)
        {
            ResetPersistentGamePlayersInfos();

            SpecPlayersInfo.Clear();

            if (newGameAsked)
            {
                SendNewGameStarting(server, RoomPlayerIds);
                foreach (var playerId in RoomPlayerIds)
                {
                    server.UpdateLastActivityTime(playerId);
                }
            }
            return null;
        }

        /// <summary>
        /// Resets the timers, the round results and the future-state request, and sets the round
        /// number to 0, which puts the room back into lobby mode. Room lists are refreshed only
        /// when the game was asked for, not for the silent first generation.
        /// </summary>
        protected virtual void EndGenerateGame(bool newGameAsked, IServer server, bool success)
        {
            StartRoundTimeMs = null;
            WaitReconnectionStartTimeMs = null;
            RoundStartPauseTimeMs = null;
            CurrentPlayedRoundNum = 0;

            RoundsResults.Clear();

            AskingGameFutureState = AskingOnlineGameFutureState.NONE;

            if (newGameAsked)
            {
                server.RoomsListUpdated();
                server.RoomPlayerInfosUpdated();
            }
        }

        /// <summary>
        /// On a local server, bots present in the room are destroyed along with it; other servers
        /// leave them alone.
        /// </summary>
        public virtual void DeletingRoom(IServer server)
        {
            if (server.IsLocal)
            {
                foreach (var player in Players.Values)
                {
                    if (OnlineBotHelper.IsBot(player.PlayerId))
                    {
                        server.DestroyBot(player.PlayerId);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every color before reassigning. Without that, GetFirstUnusedColor would treat
        /// each player's current color as taken, and players would drift along the palette instead
        /// of packing from its start.
        /// </summary>
        private void RefreshPlayersColor(IServer server)
        {
            foreach (var player in Players.Values)
            {
                player.SetColor(null);
            }

            AssignPlayerColors(server);
        }

        /// <summary>
        /// Moves every participant still present and playing to waiting-for-next-game. Once nobody
        /// plays, TryTriggerNewGame sees every entry waiting and starts a new game, unless
        /// tryTriggerNewGame is false.
        /// </summary>
        protected virtual void CancelGame(IServer server, bool tryTriggerNewGame = true)
        {
            Logger.TryLogLockInfo(RoomId + " Players 13");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 13", Logger.LockState.Acquire);
                // StillInRoomPlayingPlayerIds returns a fresh list, so setting states inside the
                // loop cannot disturb the enumeration.
                foreach (var remainingPlayerId in StillInRoomPlayingPlayerIds())
                {
                    Players[remainingPlayerId].SetWaitingForNextGame();
                }

                if (tryTriggerNewGame)
                {
                    TryTriggerNewGame(server);
                }
                
                BroadcastPlayersState(server);
            }
            Logger.TryLogLockInfo(RoomId + " Players 13", Logger.LockState.Release);
        }

        /// <summary>
        /// Marks the player ready, lets a derived room store its chosen hand letters, broadcasts
        /// states, then tries to start. TryBroadcastStartGame throws if a game is already running.
        /// A player id not in the room throws.
        /// </summary>
        public virtual void SetPlayerReadyToStartGame(IServer server, string playerId, HandLetters handLetters = null)
        {
            Logger.TryLogLockInfo(RoomId + " Players 14");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 14", Logger.LockState.Acquire);
                if (Players.TryGetValue(playerId, out GameRoomPlayer valueFromUpdatedDictionary))
                {
                    valueFromUpdatedDictionary.SetReadyToPlay();
                    TryInitStartGameHandLetters(playerId, handLetters);
                    BroadcastPlayersState(server);
                    TryBroadcastStartGame(server);
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 14-1", Logger.LockState.Release);
                    throw new Exception("Players should contain client's ID");
                }
            }
            Logger.TryLogLockInfo(RoomId + " Players 14-2", Logger.LockState.Release);
        }

        /// <summary>
        /// Hook for modes whose players pick letters before the start; the base ignores them.
        /// </summary>
        protected virtual void TryInitStartGameHandLetters(string playerId, HandLetters handLetters)
        {
        }

        public void SetPlayerNotReadyToStartGame(IServer server, string playerId)
        {
            Logger.TryLogLockInfo(RoomId + " Players 15");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 15", Logger.LockState.Acquire);
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 1");
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 1", Logger.LockState.Acquire);
                    // During a game the player was already moved to waiting, so a late not-ready
                    // request is ignored.
                    if (!IsGameInProgress)
                    {// else player was already set waiting for new game
                        
                        
                        if (Players.TryGetValue(playerId, out GameRoomPlayer valueFromUpdatedDictionary))
                        {
                            valueFromUpdatedDictionary.SetNotReadyToPlay();
                            BroadcastPlayersState(server);
                        }
                        else
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundNumLock 1-2", Logger.LockState.Release);
                            Logger.TryLogLockInfo(RoomId + " Players 15-1", Logger.LockState.Release);
                            throw new Exception("Players should contain client's ID");
                        }
                    }
                }
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 1-1", Logger.LockState.Release);
            }
            Logger.TryLogLockInfo(RoomId + " Players 15-2", Logger.LockState.Release);
        }

        /// <summary>
        /// Called with the Players lock held. It starts the game when every non-spectating entry is
        /// READY_TO_PLAY. Example: A ready, B ready, C spectating starts it; A ready with B
        /// NOT_READY does not. Calling it while a game is running throws.
        /// </summary>
        private void TryBroadcastStartGame(IServer server)
        {
            Logger.TryLogLockInfo(RoomId + " RoundNumLock 2");
            lock (RoundNumLock)
            {
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 2", Logger.LockState.Acquire);
                if (IsGameInProgress)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 2-2", Logger.LockState.Release);
                    throw new Exception("CLASSIC ERROR | Game should not be started yet");
                }
                        
                bool everyPlayerReadyToPlay = true;
                foreach (var player in Players.Values)
                {
                    if (player.State != PlayerState.READY_TO_PLAY && !player.IsSpectating)
                    {
                        everyPlayerReadyToPlay = false;
                        break;
                    }
                }
                        
                if (everyPlayerReadyToPlay)
                {
                    StartGame(server);
                }
            }
            Logger.TryLogLockInfo(RoomId + " RoundNumLock 2-1", Logger.LockState.Release);
        }

        /// <summary>
        /// Sets round 1 first, so IsGameInProgress is true from here on. Then it snapshots the
        /// ready entries as participants, starts the round clock with no pause, and only after that
        /// lets the derived class send the start message. It then refreshes activity times and room
        /// lists.
        /// </summary>
        protected virtual void StartGame(IServer server)
        {
            RoundInfo.Clear();
            SpecPlayersInfo.Clear();
                    
            CurrentPlayedRoundNum = 1;
            RefreshPersistentGamePlayersInfos(server);
            StartRoundTimeMs = StopwatchUtils.CurrentTickTimeMillis();
            RoundStartPauseTimeMs = null;
            WaitReconnectionStartTimeMs = null;
            SendGameStartMessage(server);
            foreach (var playerId in RoomPlayerIds)
            {
                server.UpdateLastActivityTime(playerId);
            }
            server.RoomsListUpdated();
            server.RoomPlayerInfosUpdated();
        }

        protected abstract void SendGameStartMessage(IServer server);

        /// <summary>
        /// Only READY_TO_PLAY entries become participants, keeping their room color and team. Each
        /// must resolve through the server to an online player of type Op; a missing or mistyped
        /// player throws and leaves the snapshot partly filled.
        /// </summary>
        protected virtual void RefreshPersistentGamePlayersInfos(IServer server)
        {
            ResetPersistentGamePlayersInfos();
            foreach (var player in Players.Values)
            {
                if (player.IsReadyToPlay)
                {
                    Op onlinePlayer = server.GetOnlinePlayerFromId(player.PlayerId) as Op;
                    if (onlinePlayer == null)
                    {
                        throw new Exception("OnlinePlayer should not be null");
                    }
                    AddPersistentPlayerInfo(onlinePlayer, player.Color, player.TeamId);
                }
            }
        }

        /// <summary>
        /// New infos start in STARTED_GAME. A null color takes the first unused palette color.
        /// Adding the same id twice throws, so each player appears at most once.
        /// </summary>
        protected void AddPersistentPlayerInfo(Op player, Color? color = null, string teamId = null)
        {
            PersistentPlayerInfo<Op> playerInfo = new PersistentPlayerInfo<Op>(player, PlayerGameState.STARTED_GAME, teamId, color ?? GetFirstUnusedColor(), null);
            if (!PersistentGamePlayersInfos.TryAdd(player.Id, playerInfo))
            {
                throw new Exception("Player was not added to PersistentGamePlayersInfos");
            }
        }

        private void ResetPersistentGamePlayersInfos()
        {
            PersistentGamePlayersInfos.Clear();
        }

        /// <summary>
        /// Sent to every id passed in, only when a new game is explicitly asked for.
        /// </summary>
        protected virtual void SendNewGameStarting(IServer server, IEnumerable<string> playerIds)
        {
            Message message = new Message(MessageType.NEW_GAME_STARTING, server.Id, GameRoomIdPayload.Build(RoomId));
            server.TrySendMessage(message, playerIds);
        }

        /// <summary>
        /// Allowed only between games; during a game the requester alone is told the settings
        /// cannot change. Turning teams off clears every team and reassigns palette colors. Turning
        /// teams on clears colors, which PlayerJoinTeam later sets from the chosen team.
        /// </summary>
        public void TryUpdateSettings(IServer server, string playerId, OnlineGameSettings settings)
        {
            Logger.TryLogLockInfo(RoomId + " Players 16");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 16", Logger.LockState.Acquire);
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 3");
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 3", Logger.LockState.Acquire);
                    if (!IsGameInProgress)
                    {
                        bool playersUpdated = false;
                        if (Settings.PlayInTeam && !settings.PlayInTeam)
                        {
                            playersUpdated = true;
                            foreach (var player in Players.Values)
                            {
                                player.TeamId = null;
                            }
                            RefreshPlayersColor(server);
                        }
                        else if (!Settings.PlayInTeam && settings.PlayInTeam)
                        {
                            playersUpdated = true;
                            foreach (var player in Players.Values)
                            {
                                player.SetColor(null);
                            }
                        }

                        // The cancel call is written first so it runs even when playersUpdated is
                        // already true; the other order would short-circuit and skip it. Any
                        // settings change makes human players confirm readiness again.
                        playersUpdated = TryCancelPlayersReadyState() || playersUpdated;
                        
                        if (playersUpdated)
                        {
                            BroadcastPlayersState(server);
                        }

                        // Read before Settings is replaced; only a change of the public flag needs
                        // the wider player-infos refresh.
                        var isRoomPublicUpdated = Settings.IsRoomPublic != settings.IsRoomPublic;
                        Settings = settings as Ogs;
                        BroadcastSettings(server);
                        server.RoomsListUpdated();
                        if (isRoomPublicUpdated)
                        {
                            server.RoomPlayerInfosUpdated();
                        }
                    }
                    else
                    {
                        Message messageSettingsCantBeUpdated = new Message(MessageType.ONLINE_SETTINGS_CANT_BE_UPDATED, server.Id, GameRoomIdPayload.Build(RoomId));
                        server.TrySendMessage(playerId, messageSettingsCantBeUpdated);
                    }
                }
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 3", Logger.LockState.Release);
            }
            Logger.TryLogLockInfo(RoomId + " Players 16", Logger.LockState.Release);
        }

        /// <summary>
        /// Bots are colored first, by level, whether or not they spectate. Non-bot, non-spectating
        /// entries then take palette colors in dictionary order. Because bot colors are set first,
        /// a bot color that is also in the palette is already taken when humans are served.
        /// </summary>
        private void AssignPlayerColors(IServer server)
        {
            foreach (var player in Players.Values)
            {
                if (OnlineBotHelper.IsBot(player.PlayerId))
                {// assign player color for local bot
                    player.SetColor(OnlineBotHelper.GetBotColor(server.IsLocal, OnlineBotHelper.GetBotLevel(player.PlayerId)));
                }
            }

            foreach (var player in Players.Values)
            {
                if (!OnlineBotHelper.IsBot(player.PlayerId) && !player.IsSpectating)
                {// randomize color of real players
                    player.SetColor(GetFirstUnusedColor());
                }
            }
        }

        /// <summary>
        /// Same guard as TryUpdateSettings. It also takes GameAndTimeSettingsLock, so a background
        /// generation cannot run halfway through the change.
        /// </summary>
        public void TryUpdateTimeSettings(IServer server, string playerId, TimeSettings timeSettings, ChronoOptions chronoOptions)
        {
            Logger.TryLogLockInfo(RoomId + " Players 17");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 17", Logger.LockState.Acquire);
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 4");
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 4", Logger.LockState.Acquire);
                    if (!IsGameInProgress)
                    {
                        Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 2");
                        lock (GameAndTimeSettingsLock)
                        {
                            Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 2", Logger.LockState.Acquire);
                            // A time settings object that is not a Ts is stored as null by the as
                            // cast.
                            UpdateTimeSettings(timeSettings as Ts, chronoOptions);

                            if (TryCancelPlayersReadyState())
                            {
                                BroadcastPlayersState(server);
                            }

                            BroadcastTimeSettings(server);
                            server.RoomsListUpdated();
                        }
                        Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 2", Logger.LockState.Release);
                    }
                    else
                    {
                        Message messageSettingsCantBeUpdated =
                            new Message(MessageType.TIME_SETTINGS_CANT_BE_UPDATED, server.Id, GameRoomIdPayload.Build(RoomId));
                        server.TrySendMessage(playerId, messageSettingsCantBeUpdated);
                    }
                }
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 4", Logger.LockState.Release);
            }
            Logger.TryLogLockInfo(RoomId + " Players 17", Logger.LockState.Release);
        }

        private void UpdateTimeSettings(Ts timeSettings, ChronoOptions chronoOptions)
        {
            TimeSettings = timeSettings;
            ChronoOptions = chronoOptions;
        }

        /// <summary>
        /// Same guarded flow as TryUpdateTimeSettings, for the board and vocabulary options;
        /// changing them cancels human readiness and broadcasts the new values.
        /// </summary>
        public void TryUpdateGameSettings(IServer server, string playerId, GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel)
        {
            Logger.TryLogLockInfo(RoomId + " Players 18");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 18", Logger.LockState.Acquire);
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 5");
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 5", Logger.LockState.Acquire);
                    if (!IsGameInProgress)
                    {
                        Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 3");
                        lock (GameAndTimeSettingsLock)
                        {
                            Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 3", Logger.LockState.Acquire);
                            UpdateGameSettings(gameSettings, isJokerGame, odsNum, vocLevel);
                            if (TryCancelPlayersReadyState())
                            {
                                BroadcastPlayersState(server);
                            }

                            BroadcastGameSettings(server);
                            server.RoomsListUpdated();
                        }
                        Logger.TryLogLockInfo(RoomId + " GameAndTimeSettingsLock 3", Logger.LockState.Release);
                    }
                    else
                    {
                        Message messageSettingsCantBeUpdated =
                            new Message(MessageType.GAME_SETTINGS_CANT_BE_UPDATED, server.Id, GameRoomIdPayload.Build(RoomId));
                        server.TrySendMessage(playerId, messageSettingsCantBeUpdated);
                    }
                }
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 5", Logger.LockState.Release);
            }
            Logger.TryLogLockInfo(RoomId + " Players 18", Logger.LockState.Release);
        }

        /// <summary>
        /// Overridable so derived rooms can react to or keep extra game options.
        /// </summary>
        protected virtual void UpdateGameSettings(GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel)
        {
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
            VocLevel = vocLevel;
        }

        /// <summary>
        /// force skips the room-membership check, so a player who already left can still be counted
        /// for the round. A round number other than the current one is logged and ignored rather
        /// than thrown. Otherwise the player's round info is created or flagged ready, and the room
        /// advances if every playing participant is ready.
        /// </summary>
        public void ReadyForNextRound(IServer server, string playerId, int roundNum, HandLetters chosenHandLetters, bool force = false)
        {
            Logger.TryLogLockInfo(RoomId + " Players 19");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 19", Logger.LockState.Acquire);
                if (force || Players.ContainsKey(playerId))
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 6");
                    lock (RoundNumLock)
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 6", Logger.LockState.Acquire);
                        if (roundNum == CurrentPlayedRoundNum)
                        {
                            Logger.TryLogLockInfo(RoomId + " RoundInfo 5");
                            lock (RoundInfo)
                            {
                                Logger.TryLogLockInfo(RoomId + " RoundInfo 5", Logger.LockState.Acquire);
                                // The advance check reads IsReadyForNextRound, so a newly created
                                // entry only counts if CreateReadyForNextRoundInfo builds it with
                                // that flag set.
                                if (!RoundInfo.ContainsKey(playerId))
                                {
                                    if (!RoundInfo.TryAdd(playerId, CreateReadyForNextRoundInfo()))
                                    {
                                        Logger.TryLogLockInfo(RoomId + " RoundInfo 5-2", Logger.LockState.Release);
                                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 6-2", Logger.LockState.Release);
                                        Logger.TryLogLockInfo(RoomId + " Players 19-1", Logger.LockState.Release);
                                        throw new Exception("Round info was not added in RoundInfo");
                                    }
                                }
                                else
                                {
                                    RoundInfo[playerId].IsReadyForNextRound = true;
                                }

                                TryGoToNextRoundOrEndGame(server, playerId, chosenHandLetters);
                            }
                            Logger.TryLogLockInfo(RoomId + " RoundInfo 5-1", Logger.LockState.Release);
                        }
                        else
                        {
                            var logString = "wrong RoundNum (" + roundNum + " vs " + CurrentPlayedRoundNum + ") when ReadyForNextRound\n";
                            logString += playerId + " (" + string.Join(", ", Players.Keys) + ")";
                            Logger.LogError("CLASSIC ERROR | " + logString);
                        }
                    }
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 6-1", Logger.LockState.Release);
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 19-2", Logger.LockState.Release);
                    throw new Exception("Players should contain player's ID");
                }
            }
            Logger.TryLogLockInfo(RoomId + " Players 19-3", Logger.LockState.Release);
        }

        /// <summary>
        /// Only participants whose IsPlaying is true are checked; each needs a round info flagged
        /// ready. Example: A and B playing, only A ready means wait; once B reports, the room
        /// advances. With no playing participants the loop finds nobody missing and the room
        /// advances. -1 means no previous turn index is known.
        /// </summary>
        protected void TryGoToNextRoundOrEndGame(IServer server, string playerId, HandLetters chosenHandLetters = null)
        {
            bool goToNextRoundOrEndGame = true;
            foreach (var playerInfo in PersistentGamePlayersInfos.Values)
            {
                if (playerInfo.IsPlaying)
                {
                    if (!RoundInfo.ContainsKey(playerInfo.Id) || !RoundInfo[playerInfo.Id].IsReadyForNextRound)
                    {
                        goToNextRoundOrEndGame = false;
                        break;
                    }
                }
            }

            if (goToNextRoundOrEndGame)
            {
                GoToNextRoundOrEndGame(server, playerId, -1, chosenHandLetters);
            }
        }

        /// <summary>
        /// Advances the round, or closes the game when ShouldEndGame says so. The round number is
        /// incremented in both cases. A new round restarts the clock and keeps spectators with
        /// their word values reset. An ending game stops the clock, drops spectator data, and flags
        /// every STARTED_GAME participant as ENDED_GAME.
        /// </summary>
        protected virtual void GoToNextRoundOrEndGame(IServer server, string playerId, int previousTurnPlayerIndex, HandLetters chosenHandLetters)
        {
            // Evaluated before the increment, so ShouldEndGame sees the number of the round that
            // just finished.
            bool isGameEnded = ShouldEndGame;
            CurrentPlayedRoundNum++;
            StartRoundTimeMs = isGameEnded ? (long?)null : StopwatchUtils.CurrentTickTimeMillis();
            RoundStartPauseTimeMs = null;
            WaitReconnectionStartTimeMs = null;

            RoundInfo.Clear();
            if (isGameEnded)
            {
                SpecPlayersInfo.Clear();
            }
            else
            {
                foreach (var specPlayerInfo in SpecPlayersInfo.Values)
                {
                    ResetSpecPlayerInfo(specPlayerInfo);
                }
            }
            
            // The derived class builds the round-change or game-end message. It is sent to every
            // room entry, spectators included.
            Message message = HandleGoToNextRoundOrGameEndedMessage(server, isGameEnded, previousTurnPlayerIndex);
            server.TrySendMessage(message, RoomPlayerIds);

            if (isGameEnded)
            {
                bool playersUpdated = false;
                foreach (var playerInfo in PersistentGamePlayersInfos.Values)
                {
                    if (playerInfo.PlayerGameState == PlayerGameState.STARTED_GAME)
                    {
                        playerInfo.PlayerGameState = PlayerGameState.ENDED_GAME;
                        playersUpdated = true;
                    }
                }

                // The persistent infos are rebroadcast only when at least one state actually
                // changed.
                if (playersUpdated)
                {
                    BroadcastPersistentGamePlayersInfosUpdateMessage(server);
                }

                foreach (var roomPlayerId in RoomPlayerIds)
                {
                    server.UpdateLastActivityTime(roomPlayerId);
                }
            }

            if (isGameEnded)
            {
                server.RoomsListUpdated();
                server.RoomPlayerInfosUpdated();
            }
        }

        protected virtual void ResetSpecPlayerInfo(Spi specPlayerInfo)
        {
            specPlayerInfo.ResetWordValues();
        }

        private void BroadcastSettings(IServer server)
        {
            SendSettings(server, RoomPlayerIds, CreateSettingsPayload());
        }

        private void BroadcastTimeSettings(IServer server)
        {
            SendTimeSettings(server, RoomPlayerIds);
        }

        private void BroadcastGameSettings(IServer server)
        {
            SendGameSettings(server, RoomPlayerIds);
        }

        private void SendSettings(IServer server, IEnumerable<string> playerIds, Payload settingsPayload)
        {
            Message message = new Message(GetSettingsMessageType(), server.Id, settingsPayload);
            server.TrySendMessage(message, playerIds);
        }

        protected virtual MessageType GetSettingsMessageType() => MessageType.SETTINGS;

        private void SendTimeSettings(IServer server, IEnumerable<string> playerIds)
        {
            Message message = new Message(MessageType.TIME_SETTINGS, server.Id, CreateTimeSettingsPayload());
            server.TrySendMessage(message, playerIds);
        }

        private void SendGameSettings(IServer server, IEnumerable<string> playerIds)
        {
            Gsp settingsPayload = CreateGameSettingsPayload();
            Message message = new Message(MessageType.GAME_SETTINGS, server.Id, settingsPayload);
            server.TrySendMessage(message, playerIds);
        }

        /// <summary>
        /// Creates and stores a spectator info the first time one is requested for a player, then
        /// returns the same instance on later calls.
        /// </summary>
        protected Spi TryGetAddSpecPlayerInfo(string playerId)
        {
            Spi returnValue = SpecPlayersInfo.GetValueOrDefault(playerId);
            if (returnValue == null)
            {
                returnValue = CreateSpecPlayerInfo(playerId);
                SpecPlayersInfo.TryAdd(playerId, returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null on success, a refusal text for the client, or throws if the id is already
        /// in the room. During a game, HandleInProgressGameJoiningPlayer decides whether the joiner
        /// is a returning participant and may force spectating. Returning participants ignore the
        /// room-full limit, keep their game color and come back READY_TO_PLAY.
        /// </summary>
        public virtual string TryAddPlayer(IServer server, OnlinePlayer player, JoiningRoomPlayerState joiningRoomPlayerState, bool moveToCloneRoom = false)
        {
            Logger.TryLogLockInfo(RoomId + " Players 21");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 21", Logger.LockState.Acquire);
                bool isPersistent = false;
                Color? color;
                if (IsGameInProgress)
                {
                    bool wasPlayingInRoom = PersistentGamePlayersInfos.ContainsKey(player.Id);
                    // A stored result for the current round while the game is still running marks
                    // the pause between turns; only newcomers are refused then.
                    if (!IsGameEnded && RoundsResults.ContainsKey(CurrentPlayedRoundNum) && !wasPlayingInRoom)
                    {
                        Logger.TryLogLockInfo(RoomId + " Players 21-1", Logger.LockState.Release);
                        return "Un match ne peut pas être rejoint entre deux coups, veuillez réessayer dans quelques instants ou contacter la RenneTo si le problème persiste.";
                    }

                    var isPersistentPair = HandleInProgressGameJoiningPlayer(server, player as Op, joiningRoomPlayerState);
                    isPersistent = isPersistentPair.first;
                    joiningRoomPlayerState = isPersistentPair.second;
                }

                if (isPersistent)
                {
                    color = PersistentGamePlayersInfos[player.Id].Color;
                }
                else
                {
                    // Only a non-spectating joiner in a lobby without teams gets a color now: bots
                    // by level, humans from the palette. In team mode the color comes from
                    // PlayerJoinTeam, and during a game newcomers wait without a color.
                    color = !IsGameInProgress && !Settings.PlayInTeam && joiningRoomPlayerState != JoiningRoomPlayerState.SPECTATOR ?
                        (player.IsBot ? OnlineBotHelper.GetBotColor(server.IsLocal, OnlineBotHelper.GetBotLevel(player.Id)) : GetFirstUnusedColor()) : null;
                }

                if (IsRoomFull && !isPersistent)
                {
                    Logger.TryLogLockInfo(RoomId + " Players 21-2", Logger.LockState.Release);
                    return "Le match est plein.";
                }

                Logger.TryLogLockInfo(RoomId + " RoundNumLock 8");
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 8", Logger.LockState.Acquire);
                    PlayerState startState;
                    // && binds tighter than ||, so this reads: asked to spectate while spectator
                    // slots remain, or player slots full. Example: with the player cap reached by
                    // present non-spectators, even a returning participant spectates. A spectator
                    // request with spectator slots full falls to the last branch.
                    if (joiningRoomPlayerState == JoiningRoomPlayerState.SPECTATOR && !IsRoomFullOfSpecs || IsRoomFullOfPlayers)
                    {
                        startState = PlayerState.SPECTATING;
                    }
                    else if (joiningRoomPlayerState == JoiningRoomPlayerState.DEFAULT)
                    {
                        if (isPersistent)
                        {
                            startState = PlayerState.READY_TO_PLAY;
                        }
                        else
                        {
                            startState = IsGameInProgress ? PlayerState.WAITING_FOR_NEW_GAME : PlayerState.NOT_READY;
                        }
                    }
                    else
                    {
                        startState = IsGameInProgress ? PlayerState.WAITING_FOR_NEW_GAME : PlayerState.NOT_READY;
                    }

                    // The first entry into an empty room, or one flagged FIRST_PLAYER, becomes
                    // room master.
                    bool isRoomMaster = Players.Count == 0 || joiningRoomPlayerState == JoiningRoomPlayerState.FIRST_PLAYER;
                    if (Players.TryAdd(player.Id, new GameRoomPlayer(player.Id, isRoomMaster, color, startState)))
                    {
                        var isFirstPlayer = joiningRoomPlayerState == JoiningRoomPlayerState.FIRST_PLAYER;
                        // Short-circuit: ready states are cancelled only when a later player joins
                        // a lobby, so the players already there confirm again with the newcomer
                        // present.
                        bool playersUpdated = !isFirstPlayer && !IsGameInProgress && TryCancelPlayersReadyState();
                        SendJoinRoomSuccessMessage(player.Id, server, startState, isFirstPlayer, moveToCloneRoom);

                        BroadcastPlayerJoinedRoomMessage(server, Players[player.Id]);
                        if (isFirstPlayer)
                        {
                            // The room creator triggers the initial game generation silently:
                            // newGameAsked is false, so no new-game message or room-list refresh
                            // is sent.
                            TriggerNewGame(false, server);
                        }
                        else
                        {
                            // A joining bot makes every color be reassigned, so bots get their
                            // level colors and humans are repacked around them.
                            if (OnlineBotHelper.IsBot(player.Id))
                            {
                                playersUpdated = true;
                                RefreshPlayersColor(server);
                            }

                            NotFirstPlayerAddedToRoom(server, player.Id);
                        }

                        if (playersUpdated)
                        {
                            BroadcastPlayersState(server);
                        }

                        if (isPersistent)
                        {
                            BroadcastPersistentGamePlayersInfosUpdateMessage(server);
                        }
                        
                        // Hook for derived rooms to replay earlier chat to the joiner; the base
                        // sends nothing.
                        TrySendTchatBackup(server, player.Id);
                        
                        server.RoomsListUpdated();
                        server.RoomPlayerInfosUpdated();
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 8-2", Logger.LockState.Release);
                        Logger.TryLogLockInfo(RoomId + " Players 21-3", Logger.LockState.Release);
                        return null;
                    }
                    else
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 8-1", Logger.LockState.Release);
                        Logger.TryLogLockInfo(RoomId + " Players 21-4", Logger.LockState.Release);
                        throw new Exception("Player was not added to Players list");
                    }
                }
            }
        }

        protected virtual void TrySendTchatBackup(IServer server, string playerId)
        {
            // nothing
        }

        /// <summary>
        /// A returning participant has its game state restored and joins as DEFAULT. A newcomer
        /// during a running game is forced to spectate. After the game has ended, a newcomer keeps
        /// the state it asked for. The pair returns both decisions to TryAddPlayer.
        /// </summary>
        protected virtual Pair<bool, JoiningRoomPlayerState> HandleInProgressGameJoiningPlayer(IServer server, Op player, JoiningRoomPlayerState joiningRoomPlayerState)
        {
            bool isPersistent = false;
            if (PersistentGamePlayersInfos.ContainsKey(player.Id))
            {
                isPersistent = true;
                HandleJoinRoomPersistentPlayerState(server, player.Id);
                joiningRoomPlayerState = JoiningRoomPlayerState.DEFAULT;
            }
            else if (!IsGameEnded)
            {
                joiningRoomPlayerState = JoiningRoomPlayerState.SPECTATOR;
            }
            return new Pair<bool, JoiningRoomPlayerState>(isPersistent, joiningRoomPlayerState);
        }

        protected virtual void HandleJoinRoomPersistentPlayerState(IServer server, string playerId)
        {
            UpdateStartedEndedPlayerState(playerId);
        }

        private void UpdateStartedEndedPlayerState(string playerId)
        {
            UpdateStartedEndedPlayerState(playerId, PersistentGamePlayersInfos, IsGameEnded);
        }

        /// <summary>
        /// Only infos whose IsPlaying is true change; they go back to ENDED_GAME or STARTED_GAME
        /// depending on whether the game is over.
        /// </summary>
        private static void UpdateStartedEndedPlayerState(string playerId, ConcurrentDictionary<string, PersistentPlayerInfo<Op>> persistentGamePlayersInfos, bool isGameEnded)
        {
            if (persistentGamePlayersInfos[playerId].IsPlaying)
            {
                persistentGamePlayersInfos[playerId].PlayerGameState =
                    isGameEnded ? PlayerGameState.ENDED_GAME : PlayerGameState.STARTED_GAME;
            }
        }

        protected virtual void NotFirstPlayerAddedToRoom(IServer server, string playerId)
        {
        }

        /// <summary>
        /// Counts players and spectators together against the combined cap, unlike the two checks
        /// below, which count each kind separately.
        /// </summary>
        private bool IsRoomFull => Players.Count >= ConnectorManager.Connector.MaxRoomPlayersAndSpecsNumber;

        public bool IsRoomFullOfPlayers => Players.Values.Count(player => !player.IsSpectating) >= ConnectorManager.Connector.MaxPlayersNumber;

        public bool IsRoomFullOfSpecs => Players.Values.Count(player => player.IsSpectating) >= ConnectorManager.Connector.MaxSpecsNumber;

        public bool IsPublic => Settings.IsRoomPublic;

        /// <summary>
        /// True only for players listed in the current game's persistent infos.
        /// </summary>
        public bool CanReconnect(string playerId)
        {
            return PersistentGamePlayerIds != null && PersistentGamePlayerIds.Contains(playerId);
        }

        /// <summary>
        /// Returns whether the room still holds anyone worth keeping; see IsStillPlayers. An id
        /// that is not in the room throws.
        /// </summary>
        public bool TryRemovePlayer(IServer server, OnlinePlayer onlinePlayer)
        {
            Logger.TryLogLockInfo(RoomId + " Players 22");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 22", Logger.LockState.Acquire);
                // there could already be a new player with the same id on this server (reconnection)
                //  in this case, we must remove the old player instance and let the new one in the room
                if (Players.ContainsKey(onlinePlayer.Id))
                {
                    if (Players.TryRemove(onlinePlayer.Id, out GameRoomPlayer roomPlayer))
                    {
                        // Only a participant still in STARTED_GAME during a running, unfinished
                        // game pauses the round clock.
                        if (CanPauseGame(onlinePlayer.Id))
                        {
                            TryPauseGame(StopwatchUtils.CurrentTickTimeMillis());
                        }
                        
                        // Read before RemovePlayer runs, since RemovePlayer changes the
                        // participant's game state.
                        var roundSpentTimeMs = GetRoundSpentTimeMs(onlinePlayer.Id);
                        SendLeavingPlayerGameSummary(server, onlinePlayer.Id);
                        RemovePlayer(server, onlinePlayer, roomPlayer.IsRoomMaster, roundSpentTimeMs);
                        
                        Logger.TryLogLockInfo(RoomId + " Players 22-1", Logger.LockState.Release);
                        return IsStillPlayers(server);
                    }
                    else
                    {
                        Logger.TryLogLockInfo(RoomId + " Players 22-2", Logger.LockState.Release);
                        throw new Exception("Player was not removed from Players list");
                    }
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 22-3", Logger.LockState.Release);
                    throw new Exception("Players should contain player ID");

                }
            }
        }

        protected virtual void SendLeavingPlayerGameSummary(IServer server, string playerId)
        {
            // nothing
        }

        /// <summary>
        /// On a local server, bots alone do not keep the room alive; elsewhere any remaining entry
        /// does.
        /// </summary>
        public bool IsStillPlayers(IServer server)
        {
            if (!server.IsLocal)
            {
                return Players.Any();
            }
            else
            {
                return Players.Any(gameRoomPlayer => !OnlineBotHelper.IsBot(gameRoomPlayer.Value.PlayerId));
            }
        }

        /// <summary>
        /// Pausing applies only to a started participant of a game that is running and not
        /// finished.
        /// </summary>
        private bool CanPauseGame(string playerId)
        {
            return IsGameInProgressAndNotEnded && PersistentGamePlayersInfos.ContainsKey(playerId) &&
                   PersistentGamePlayersInfos[playerId].PlayerGameState == PlayerGameState.STARTED_GAME;
        }

        protected virtual void TryPauseGame(long currentTickTimeMs)
        {
            if (!RoundStartPauseTimeMs.HasValue)
            {
                RoundStartPauseTimeMs = currentTickTimeMs;
            }
        }

        /// <summary>
        /// Example: with a round start at 10000, a pause at 15000 and a resume at 18000, the start
        /// becomes 13000. Elapsed time is then still 5000 at the moment of resume. A resume without
        /// a pause leaves the start as it is.
        /// </summary>
        protected virtual void ResumeGame(long currentTickTimeMs)
        {
            // If StartRoundTimeMs is null, the nullable addition leaves it null.
            StartRoundTimeMs += currentTickTimeMs - (RoundStartPauseTimeMs ?? currentTickTimeMs);
            RoundStartPauseTimeMs = null;
        }

        /// <summary>
        /// Base rooms do not track time spent, so RemovePlayer passes 0 on to PlayerStoppedPlaying.
        /// </summary>
        protected virtual int? GetRoundSpentTimeMs(string playerId)
        {
            return null;
        }

        /// <summary>
        /// Does nothing once the room is empty, so the last leaver causes no broadcasts or
        /// participant updates. Otherwise, under RoundNumLock, it settles lobby readiness and
        /// colors, and passes master rights to a random remaining entry (spectators included). It
        /// then announces the departure, may start a new game, and marks a started participant as
        /// gone.
        /// </summary>
        protected virtual void RemovePlayer(IServer server, OnlinePlayer onlinePlayer, bool isRoomMaster, int? roundSpentTimeMs)
        {
            if (Players.Any())
            {
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 9");
                lock (RoundNumLock)
                {
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 9", Logger.LockState.Acquire);
                    HandlePlayerStoppedPlaying(server, onlinePlayer.Id);
                    
                    string roomMasterPlayerId;
                    if (isRoomMaster)
                    {
                        // Any remaining entry can be picked, spectators and bots included.
                        KeyValuePair<string, GameRoomPlayer> firstRemainingPlayer = Players.ElementAt(ThreadSafeRandom.GetInt(0, Players.Count - 1));
                        firstRemainingPlayer.Value.IsRoomMaster = true;
                    }
                    SpecPlayersInfo.TryRemove(onlinePlayer.Id, out _);
                    // Read after the possible reassignment, so the left-room message names the
                    // current master.
                    roomMasterPlayerId = GameRoomHelper.GetRoomMasterPlayerId(Players);

                    BroadcastPlayerLeftRoom(server, onlinePlayer, roomMasterPlayerId);
                    // trigger new game after message PLAYER_LEFT_ROOM to ensure clients destroy the sub room
                    // before receiving the new game trigger
                    PlayerStoppedPlaying(server, false, roundSpentTimeMs ?? 0);
                    BroadcastPlayersState(server);

                    if (PersistentGamePlayersInfos.ContainsKey(onlinePlayer.Id) && PersistentGamePlayersInfos[onlinePlayer.Id].PlayerGameState == PlayerGameState.STARTED_GAME)
                    {
                        // In a game that is not delayed, a started participant who leaves becomes
                        // LEFT_ROOM and any pending future-state request is dropped; delayed games
                        // keep the participant STARTED.
                        if (!IsDelayedGame)
                        {
                            AskingGameFutureState = AskingOnlineGameFutureState.NONE;
                            PersistentGamePlayersInfos[onlinePlayer.Id].PlayerGameState = PlayerGameState.LEFT_ROOM;
                        }

                        HandlePlayingPlayerDisconnected(onlinePlayer.Id, roundSpentTimeMs);
                        
                        BroadcastPersistentGamePlayersInfosUpdateMessage(server);
                    }
                }
                Logger.TryLogLockInfo(RoomId + " RoundNumLock 9", Logger.LockState.Release);
            }
        }

        protected virtual void ServerBackupDisconnectPlayer(IServer server, string playerId, int? roundSpentTimeMs)
        {
        }

        protected virtual void HandlePlayingPlayerDisconnected(string playerId, int? roundSpentTimeMs)
        {
        }

        /// <summary>
        /// In a lobby, one player stopping cancels human readiness, and outside team mode repacks
        /// all colors. During a game nothing happens here.
        /// </summary>
        protected virtual void HandlePlayerStoppedPlaying(IServer server, string playerId)
        {
            if (!IsGameInProgress)
            {
                var playersUpdated = TryCancelPlayersReadyState();
                if (!Settings.PlayInTeam)
                {
                    playersUpdated = true;
                    RefreshPlayersColor(server);
                }
                if (playersUpdated)
                {
                    BroadcastPlayersState(server);
                }
            }
        }

        /// <summary>
        /// Forces the next round only when asked, while someone still plays and the game is not
        /// over. A new game is always attempted afterwards.
        /// </summary>
        protected void PlayerStoppedPlaying(IServer server, bool tryTriggerNextRound, int roundTimeMs = 0)
        {
            if (tryTriggerNextRound)
            {
                if (IsStillPlayingPlayers && !IsGameEnded)
                {
                    TryForceTriggerNextRound(server, roundTimeMs);
                }
            }

            TryTriggerNewGame(server);
        }

        protected abstract void TryForceTriggerNextRound(IServer server, int roundTimeMs = 0, bool forfeited = false);

        /// <summary>
        /// Turns an entry into a spectator, clearing its color and team, and runs the same lobby
        /// reset as a departure. A ready entry switching to spectating during a running game is
        /// reported as a case that must not happen. Players state may be broadcast twice here.
        /// </summary>
        public void StartSpectate(IServer server, string playerId)
        {
            Logger.TryLogLockInfo(RoomId + " Players 23");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 23", Logger.LockState.Acquire);
                if (Players.ContainsKey(playerId))
                {
                    bool wasReadyToPlay = Players[playerId].State == PlayerState.READY_TO_PLAY;
                    
                    Players[playerId].SetSpectating();
                    Players[playerId].SetColor(null);
                    Players[playerId].TeamId = null;
                    
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 10");
                    lock (RoundNumLock)
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 10", Logger.LockState.Acquire);
                        HandlePlayerStoppedPlaying(server, playerId);
                        if (wasReadyToPlay)
                        {
                            if (IsGameInProgressAndNotEnded)
                            {
                                AssertTool.ShouldNotBeCalled();
                            }
                            SpecPlayersInfo.TryRemove(playerId, out _);
                            if (!IsStillPlayingPlayers)
                            {
                                BroadcastPlayersState(server);
                            }
                        }
                        // trigger new game after message PLAYER_LEFT_ROOM to ensure clients destroy the sub room
                        // before receiving the new game trigger
                        TryTriggerNewGame(server);
                    }
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 10", Logger.LockState.Release);
                    
                    // Sent after the round lock is released, so the final list reflects any new
                    // game triggered above.
                    BroadcastPlayersState(server);
                    
                    server.RoomsListUpdated();
                    
                    SendStartSpectateMessage(server, playerId);
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 23-1", Logger.LockState.Release);
                    throw new Exception("Players should contain player ID");
                }
            }
            Logger.TryLogLockInfo(RoomId + " Players 23-2", Logger.LockState.Release);
        }

        protected abstract void SendStartSpectateMessage(IServer server, string playerId);

        protected void BroadcastPersistentGamePlayersInfosUpdateMessage(IServer server)
        {
            Message message = new Message(MessageType.UPDATE_PERSISTENT_PLAYERS_INFOS, server.Id, 
                new PersistentGamePlayersInfosPayload<Op>(PersistentGamePlayersInfos.Values.ToList()));

            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Bots stay ready, so only humans have to confirm again. The result is true when at least
        /// one entry changed, which callers use to decide whether to broadcast.
        /// </summary>
        protected bool TryCancelPlayersReadyState()
        {
            bool playersUpdated = false;
            foreach (var player in Players.Values)
            {
                if (player.State == PlayerState.READY_TO_PLAY && !OnlineBotHelper.IsBot(player.PlayerId))
                {
                    player.SetNotReadyToPlay();
                    playersUpdated = true;
                }
            }

            return playersUpdated;
        }

        /// <summary>
        /// During a game the entry waits for the next one. In a lobby it becomes not ready and,
        /// outside team mode, takes a palette color; its own color was cleared by StartSpectate, so
        /// it does not block itself.
        /// </summary>
        public void StopSpectate(IServer server, string playerId)
        {
            Logger.TryLogLockInfo(RoomId + " Players 24");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 24", Logger.LockState.Acquire);
                if (Players.ContainsKey(playerId))
                {
                    if (IsGameInProgress)
                    {
                        Players[playerId].SetWaitingForNextGame();
                    }
                    else
                    {
                        Players[playerId].SetNotReadyToPlay();
                        if (!Settings.PlayInTeam)
                        {
                            Players[playerId].SetColor(GetFirstUnusedColor());
                        }
                    }
                    
                    BroadcastPlayersState(server);

                    server.RoomsListUpdated();
                }
                else
                {
                    Logger.TryLogLockInfo(RoomId + " Players 24-1", Logger.LockState.Release);
                    throw new Exception("Players should contain player ID");
                }
            }
            Logger.TryLogLockInfo(RoomId + " Players 24-2", Logger.LockState.Release);
        }

        /// <summary>
        /// Overridable entry point for starting a new game after someone stops playing; the base
        /// waits until no entry is still playing.
        /// </summary>
        protected virtual void TryTriggerNewGame(IServer server)
        {
            TriggerNewGameIfAllPlayersWaiting(server);
        }

        public void TryBroadcastSpecCurrentWordUpdate(IServer server, CurrentWordUpdatePayload currentWordUpdatePayload)
        {
            // Includes entries waiting for a new game, and nothing is sent when there are none.
            var spectatorIds = SpectatorIds;
            if (spectatorIds.Any())
            {
                Message message = new Message(MessageType.SPEC_CURRENT_WORD_UPDATE, server.Id, currentWordUpdatePayload);
                server.TrySendMessage(message, spectatorIds);
            }
        }

        public virtual void BroadcastTchatMessage(IServer server, TchatMessagePayload payload)
        {
            TchatTimestampMessagePayload newPayload =
                new TchatTimestampMessagePayload(payload.GameRoomId, payload.Player, payload.Text, payload.ServerTimestamp ?? DateTime.Now);
            Message message = new Message(MessageType.BROADCAST_TCHAT_MESSAGE, server.Id, newPayload);
            server.TrySendMessage(message, RoomPlayerIds);
        }

        /// <summary>
        /// Participants still present in the room whose room entry is playing, optionally excluding
        /// one id. The result is a new list.
        /// </summary>
        protected List<string> StillInRoomPlayingPlayerIds(string exceptPlayerId = null)
        {
            var stillInPlayerIds = PersistentGamePlayersInfos.Values.Where(playerInfo => exceptPlayerId == null || !playerInfo.Id.Equals(exceptPlayerId))
                .Where(playerInfo => Players.ContainsKey(playerInfo.Id) && Players[playerInfo.Id].IsPlaying)
                .Select(playerInfo => playerInfo.Id);
            return stillInPlayerIds.ToList();
        }

        /// <summary>
        /// Counts waiting-for-new-game entries as spectators, matching who receives live word
        /// updates.
        /// </summary>
        protected IEnumerable<string> SpectatorIds => Players.Values
            .Where(player => player.IsSpectatingOrWaitingForNewGame)
            .Select(player => player.PlayerId).ToList();

        /// <summary>
        /// A fresh list on every read, safe to enumerate while the dictionary changes.
        /// </summary>
        public List<string> RoomPlayerIds => Players.Values.Select(player => player.PlayerId).ToList();
        public IEnumerable<string> BotPlayerIds => Players.Values.Where(player => OnlineBotHelper.IsBot(player.PlayerId)).Select(player => player.PlayerId);

        protected IEnumerable<string> RoomPlayerIdsExcept(string exceptPlayerId) => 
            Players.Values.Where(player => exceptPlayerId == null || !player.PlayerId.Equals(exceptPlayerId)).Select(player => player.PlayerId).ToList();

        protected IEnumerable<string> PersistentPlayerIdsExcept(string exceptPlayerId) =>
            PersistentGamePlayersInfos.Values.Where(info => exceptPlayerId == null || !info.Player.Id.Equals(exceptPlayerId)).Select(info => info.Player.Id).ToList();

        /// <summary>
        /// The id must be in the room, or the indexer throws KeyNotFoundException. The player's
        /// spectator data is dropped because it now only watches.
        /// </summary>
        public void PlayerEndedGame(IServer server, string playerId)
        {
            Logger.TryLogLockInfo(RoomId + " Players 25");
            lock (Players)
            {
                Logger.TryLogLockInfo(RoomId + " Players 25", Logger.LockState.Acquire);
                Players[playerId].SetEndedGame();
                SpecPlayersInfo.TryRemove(playerId, out _);
                BroadcastPlayersState(server);
            }
            Logger.TryLogLockInfo(RoomId + " Players 25", Logger.LockState.Release);
        }

        protected bool IsStillPlayingPlayers => PlayingPlayersNumber > 0;

        /// <summary>
        /// Counted from persistent infos, so participants who left but still count as playing are
        /// included.
        /// </summary>
        protected int PlayingPlayersNumber => PersistentGamePlayersInfos.Values.Count(player => player.IsPlaying);

        /// <summary>
        /// Static form of the count for any given participant dictionary.
        /// </summary>
        protected static int GetPlayingPlayersNumber(ConcurrentDictionary<string, PersistentPlayerInfo<Op>> persistentGamePlayersInfos) => persistentGamePlayersInfos.Values.Count(player => player.IsPlaying);

        /// <summary>
        /// Snapshot of the room for room lists. If the time settings are null, the time field is
        /// null.
        /// </summary>
        public GameRoomTransfer CreateGameRoomTransfer(IServer server)
        {
            return new GameRoomTransfer(RoomId, RoomName, RoomPlayerIds,
                IsPublic, IsRoomFullOfPlayers, IsRoomFullOfSpecs,
                IsGameInProgressAndNotEnded, GameSettings, IsJokerGame, OdsNum, VocLevel, (TimeSettings as TimeSettings)?.Time,
                Settings.PlayInTeam,
                PersistentGamePlayerIds, GetRoomPlayersElo(server));
        }

        /// <summary>
        /// During a game, including an ended one not yet replaced, this lists participants even if
        /// they have left. In a lobby it lists the non-spectating entries present.
        /// </summary>
        private Dictionary<string, int?> GetRoomPlayersElo(IServer server)
        {
            var returnValue = new Dictionary<string, int?>();
            if (IsGameInProgress)
            {
                foreach (var playerId in PersistentGamePlayerIds)
                {
                    returnValue.Add(playerId, server.GetPlayerElo(playerId));
                }
            }
            else
            {
                foreach (var player in Players.Values)
                {
                    if (!player.IsSpectating)
                    {
                        returnValue.Add(player.PlayerId, server.GetPlayerElo(player.PlayerId));
                    }
                }
            }

            return returnValue;
        }

        protected abstract SettingsPayload CreateSettingsPayload();
        protected abstract Payload CreateTimeSettingsPayload();
        protected abstract Gsp CreateGameSettingsPayload();
        protected abstract Rpi CreateReadyForNextRoundInfo();
        /// <summary>
        /// Read once per round advance, before the round number is incremented.
        /// </summary>
        protected abstract bool ShouldEndGame { get; }
        protected abstract Message HandleGoToNextRoundOrGameEndedMessage(IServer server, bool isGameEnded, int previousTurnPlayerIndex);
        protected abstract Spi CreateSpecPlayerInfo(string playerId);
        protected abstract void SendJoinRoomSuccessMessage(string playerId, IServer server, PlayerState playerState, bool isFirstPlayer, bool movedToCloneRoom);
        /// <summary>
        /// Tells an ended game from a running one while the round number is still above zero.
        /// </summary>
        protected abstract bool IsGameEnded { get; }

        /// <summary>
        /// Only valid in team mode; otherwise it throws. Teams can change only between games, and
        /// during a game the requester alone is told they cannot. Choosing a team also gives the
        /// player the team's color, and the list is broadcast as TEAMS_UPDATED. Ready states are
        /// not cancelled.
        /// </summary>
        public void PlayerJoinTeam(IServer server, string playerId, string teamId)
        {
            if (Settings.PlayInTeam)
            {
                Logger.TryLogLockInfo(RoomId + " Players 27");
                lock (Players)
                {
                    Logger.TryLogLockInfo(RoomId + " Players 27", Logger.LockState.Acquire);
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 11");
                    lock (RoundNumLock)
                    {
                        Logger.TryLogLockInfo(RoomId + " RoundNumLock 11", Logger.LockState.Acquire);
                        if (!IsGameInProgress)
                        {
                            Players[playerId].TeamId = teamId;
                            Players[playerId].SetColor(TeamsColor[teamId]);

                            BroadcastPlayersState(server, true);
                        }
                        else
                        {
                            Message messageSettingTeamNotPossible = new Message(MessageType.TEAMS_CANT_BE_UPDATED, server.Id, 
                                GameRoomIdPayload.Build(RoomId));
                            server.TrySendMessage(playerId, messageSettingTeamNotPossible);
                        }
                    }
                    Logger.TryLogLockInfo(RoomId + " RoundNumLock 11", Logger.LockState.Release);
                }
                Logger.TryLogLockInfo(RoomId + " Players 27", Logger.LockState.Release);
            }
            else
            {
                throw new Exception("Player should not be able to choose a team");
            }
        }
    }
}
