/*
 * Keeps the client side of an online room-based word game in step with a server, over a TCP socket
 * or through a local in-process dispatcher. Incoming messages enter MessageReceived, which routes
 * each type to a handler. The handlers update shared concurrent collections: connected players,
 * room players, per-game player infos, round results, spectator infos and chat messages. They then
 * queue a UI callback on OnlineUiManager. Outgoing requests are built as Message objects and all
 * go through AddMessageToQueue, which sends them to the socket or to the local server.
 * CurrentPlayedRoundNum drives the round cycle: StartGame sets it to 1, each game-ended or
 * next-round message moves it up by one, and ResetGame and LeaveGameRoom set it back to 0.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Board;
using Game;
using Managers.UiManager;
using Modal;
using Platforms;
using Tools;
using UnityEngine;
using Utils;
using Constants = Utils.Constants;
using Logger = Utils.Logger;

namespace ClientServer
{
    // NB: le type générique Ogs doit hériter de OnlineGameSettings avec à la fin le commentaire suivant
    // ////{Hérite de OnlineGameSettings} (voir Copier le type générique)
    // NB: le type générique Ts doit hériter de TimeSettings avec à la fin le commentaire suivant ////{Hérite de TimeSettings} (voir Copier le type générique)
    public abstract class BaseClient<Ogs, Sp, Jrp, Ts, Spi, Bwup, Rr, Tsp, Nrp, Sgp, Spip, Gsp, Rpip, Op> : MessagesHandler
        where Ogs : OnlineGameSettings ////{Même type générique que Ogs dans la déclaration de classe (voir Copier le type générique)}
        where Sp : SettingsPayload
        where Jrp : IJoinRoomPayload
        where Ts : ClassicTimeSettings ////{Même type générique que Ts dans la déclaration de classe (voir Copier le type générique)}
        where Spi : BaseSpecPlayerInfo
        where Bwup : BestWordPayload
        where Rr : BaseRoundResult
        where Tsp : TimeSettingsPayload
        where Nrp : GoToNextRoundPayload
        where Sgp : StartGamePayload<Op>
        where Spip : BaseSpecPlayersInfoPayload
        where Gsp : GameSettingsPayload
        where Rpip : RoomPlayerInfosPayload
        where Op : OnlinePlayer
    {
        /// <summary>
        /// Destination id passed with every socket send, both from the keep-alive loop and from
        /// AddMessageToQueue. StartSending is also started under this id in Init, so all outgoing
        /// traffic uses a single server channel.
        /// </summary>
        private const string DEFAULT_SERVER_ID = "server";

        /// <summary>
        /// Read once in the constructor to seed GameSettings before any GAME_SETTINGS or
        /// JOIN_ROOM_SUCCESS message overwrites it.
        /// </summary>
        protected abstract GameSettings DefaultGameSettings { get; }
        /// <summary>
        /// Read twice in the constructor, once for TimeSettings and once to build ChronoOptions, so
        /// an override that builds a new object on each get yields two separate instances.
        /// </summary>
        protected abstract Ts DefaultTimeSettings { get; }

        /// <summary>
        /// Supplies the player infos that JoinRoomSuccess loads through
        /// RefreshPersistentGamePlayersInfos. Each Id must be distinct or the refresh throws.
        /// </summary>
        protected abstract IEnumerable<PersistentPlayerInfo<Op>> GetPersistentGamePlayersInfos(Jrp joinRoomPayload);
        /// <summary>
        /// The list is read by position: element 0 becomes round 1, element 1 round 2, and so on.
        /// HandleJoinRoomPayload treats a null return as "no results".
        /// </summary>
        protected abstract List<Rr> GetRoundResults(Jrp joinRoomPayload);
        protected abstract void HandleTimeSettingsPayload(Tsp timeSettingsPayload);
        protected abstract Spi CreateSpecPlayerInfo(string playerId);
        protected abstract Ogs GetSettingsFromSettingsPayload(Sp settingsPayload);
        protected abstract void UpdateGameSettings(Gsp gameSettingsPayload);
        public abstract void RequestStartNewGame();

        protected abstract Payload CreateOnlinePlayerPayload(Op player);

        /// <summary>
        /// Read in the constructor and again in RoomLeft, so leaving a room puts the settings back
        /// to whatever this property returns at that moment.
        /// </summary>
        protected abstract Ogs StoredSettings { get; }
        public abstract float GetScore(string playerId, int untilRoundNum = -1);
        public abstract float GetTeamScore(string teamId);

        protected abstract Payload CreateSettingsPayload(Ogs settings);
        protected abstract Gsp CreateGameSettingsPayload(GameSettings gameSettings, bool isJokerGame, int odsNum);
        protected abstract BestWordPayload CreateBestWordUpdatePayload(OnlineWord word, int wordFoundTimeMs);
        public abstract void InvitePlayerToPlay(params ClassicOnlinePlayer[] playersToInvite);
        protected abstract Payload CreateCreateRoomPayload(string roomName, GameSettings gameSettings, bool isJokerGame, Ts timeSettings, ChronoOptions chronoOptions, int odsNum, Ogs settings, IEnumerable<Op> playerToInviteIds, int botLevel = 0, bool isDelayedGame = false);
        public abstract bool CanDisplayNewTchatMessage(string senderId);
        protected abstract Payload CreateTimeSettingsPayload(Ts timeSettings, ChronoOptions chronoOptions);

        #region Public attributes

        // Rappels :

        // PlayerId : Identifiant du joueur

        // GameRoomId : Identifiant de la room de jeu du joueur

        // GameRoomName : Nom de la room de jeu du joueur

        // GameRoomPlayers : l'ensemble des joueurs de la room de jeu

        public bool IsBeingManuallyDestructed { get; set; }

        public string PlayerId { get; }

        public string GameRoomId { get; private set; }

        public string GameRoomName { get; private set; }

        public ConcurrentDictionary<string, GameRoomPlayer> GameRoomPlayers { get; }

        // Connection réseau
        private Socket Socket { get; set; }
        /// <summary>
        /// Has the same expression as IsConnectedAsClient. A local client counts as alive whether
        /// or not its socket ever connected.
        /// </summary>
        public bool IsTransportConnectionAlive => IsLocal || (Socket != null && IsSocketConnected(Socket));
        public bool IsMatchEnabled { get; set; } = true;
        public bool IsRankedMatchEnabled { get; set; } = true;

        // Parties en cours de jeu
        public ConcurrentDictionary<string, Op> ConnectedPlayers { get; }
        /// <summary>
        /// Changed only by UpdateGameSettings, which runs on room join and on GAME_SETTINGS
        /// messages. Until then it keeps the default constant.
        /// </summary>
        public int OdsNum { get; set; } = Constants.DefaultUsedOdsVersion;
        /// <summary>
        /// Keyed by player id. Cleared and refilled on room join and game start, cleared on reset
        /// and on leaving, and patched state-by-state by UPDATE_PERSISTENT_PLAYERS_INFOS messages.
        /// GetOnlinePlayerFromId and GetPlayerColor read it before GameRoomPlayers and
        /// ConnectedPlayers.
        /// </summary>
        public ConcurrentDictionary<string, PersistentPlayerInfo<Op>> PersistentGamePlayersInfos { get; }
        /// <summary>
        /// Keys are 1-based round numbers, as filled by HandleJoinRoomPayload. Writers take a lock
        /// on the dictionary itself.
        /// </summary>
        public ConcurrentDictionary<int, Rr> RoundsResults { get; }
        /// <summary>
        /// Filled only by BROADCAST_TCHAT_MESSAGE and emptied by ResetTchatMessages, which runs on
        /// room join, on leaving and on RoomLeft.
        /// </summary>
        public ConcurrentQueue<TchatMessage> TchatMessages { get; }

        /// <summary>
        /// Entries are created on demand by TryGetAddSpecPlayerInfo. They are wiped between games
        /// but kept, with their word values reset, between rounds.
        /// </summary>
        protected ConcurrentDictionary<string, Spi> SpecPlayersInfo { get; }

        protected long? WaitReconnectionStartTimeMs { get; set; }

        // On garde l'information en mémoire après avoir reçu MAINTENANCE_STATE_CHANGE pour qu'elle soit prise en compte dans les futures paries (ex. relance une partie)
        public bool IsRennetoServerInMaintenance { get; set; }

        /// <summary>
        /// Public so code outside the class can take it. Here it guards changes to
        /// CurrentPlayedRoundNum through ResetGameState and JoinRoomSuccess, and the clearing of
        /// room state in RoomLeft.
        /// </summary>
        public object GameStateChangeLock { get; } = new object();
        private object OnlineSettingsLock { get; } = new object();
        private object GameSettingsLock { get; } = new object();
        private object TimeSettingsLock { get; } = new object();
        /// <summary>
        /// Not taken by any method here.
        /// </summary>
        protected object SpecLock { get; } = new object();

        #endregion

        #region Protected attributes

        // Options - Note: le bloc get permet de typer la propriété OnlineGameSetting avec un élément de type Ogs (ie. les classes-filles son censées cast leur OnlineGameSettings en Ogs)
        public OnlineGameSettings OnlineGameSettings { get => Settings; set => Settings = (Ogs)value; }

        /// <summary>
        /// OnlineGameSettings forwards to this property and casts on set, so assigning a settings
        /// object that is not an Ogs throws InvalidCastException.
        /// </summary>
        public Ogs Settings { get; set; }
        public ClassicTimeSettings TimeSettings { get; set; }

        public GameSettings GameSettings { get; set; }

        public ChronoOptions ChronoOptions { get; set; }

        public bool IsJokerGame { get; set; }

        /// <summary>
        /// Taken from the join-room payload in HandleJoinRoomPayload and not changed elsewhere
        /// here.
        /// </summary>
        public AskingOnlineGameFutureState AskingGameFutureState { get; protected set; }

        /// <summary>
        /// The message handler identifies itself by the player id given to the constructor.
        /// </summary>
        public override string Id => PlayerId;

        // NB: Si CurrentGameRoundNum = 0 alors il n'y a pas encore de partie ; Sinon CurrentGameRoundNum = le n° de la partie en cours ou le n° de la prochaine partie si aucune n'a été commencée
        public int CurrentPlayedRoundNum { get; protected set; }

        // NB: Ce flag vaut non null si le premier jeu a été lancé via l'ordre du serveur ou local
        public long? StartRoundTimeMs { get; protected set; }

        #endregion

        #region Private attributes

        /// <summary>
        /// Together with EndRoundInfoReceived, this forms a two-flag handshake.
        /// READY_FOR_NEXT_ROUND is sent only once both flags are true, and ResetGameState clears
        /// both at every round change.
        /// </summary>
        protected bool UiReadyForNextRound { get; set; }
        private bool EndRoundInfoReceived { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The body calls abstract members (StoredSettings, DefaultGameSettings,
        /// DefaultTimeSettings), so overrides in subclasses run before the subclass constructor
        /// body. Those overrides must not depend on fields that the subclass constructor sets.
        /// </summary>
        protected BaseClient(CommonUiManager onlineUiManager, string clientId, PayloadHelper payloadHelper, bool isLocal) : base(onlineUiManager, payloadHelper, isLocal)
        {
            StartupPerformanceTracker.Mark("game_server_base_client_constructor_started");
            {
                // Fixed for the client's lifetime. Every outgoing message uses it as the sender
                // id.
                this.PlayerId = clientId;

                // All collections are created before the settings properties are read, so nothing
                // reached from those properties finds a null collection.
                ConnectedPlayers = new ConcurrentDictionary<string, Op>();
                GameRoomPlayers = new ConcurrentDictionary<string, GameRoomPlayer>();
                this.PersistentGamePlayersInfos = new ConcurrentDictionary<string, PersistentPlayerInfo<Op>>();
                this.RoundsResults = new ConcurrentDictionary<int, Rr>();
                this.SpecPlayersInfo = new ConcurrentDictionary<string, Spi>();
                this.TchatMessages = new ConcurrentQueue<TchatMessage>();
                StartupPerformanceTracker.Mark("game_server_base_client_collections_initialized");

                this.Settings = StoredSettings;
                StartupPerformanceTracker.Mark("game_server_base_client_stored_settings_loaded");

                GameSettings = DefaultGameSettings;
                TimeSettings = DefaultTimeSettings;
                ChronoOptions = ChronoOptions.BuildDefaultFromTimeSettings(DefaultTimeSettings);
                StartupPerformanceTracker.Mark("game_server_base_client_default_settings_initialized");

                // A socket is created even for a local client. For a local client it is never
                // connected, because Init is the only place that connects.
                this.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                StartupPerformanceTracker.Mark("game_server_base_client_socket_created");

                // A local client exchanges messages through the dispatcher started here instead of
                // through the socket.
                if (isLocal)
                {
                    StartLocalDispatch();
                }
            }
        }

        /// <summary>
        /// Connects the socket to the given address and, on success, starts the read loop and the
        /// send queue. Outcomes: connected within the wait, timed out (socket closed but kept), or
        /// exception (socket closed and set to null). IPAddress.Parse throws on a malformed address
        /// before the try block is entered, so that case is not caught here.
        /// </summary>
        public void Init(string serverIpAddress, int port)
        {
            var remoteEndPoint = new IPEndPoint(IPAddress.Parse(serverIpAddress), port);
            try
            {
                ConnectionPerformanceTracker.Mark("game_server_tcp_connect_started");
                StartupPerformanceTracker.Mark("game_server_tcp_connect_started");
                var result = Socket.BeginConnect(remoteEndPoint, null, null);
                // Blocks the calling thread for up to 8000 ms. The connection is judged only by
                // Socket.Connected afterwards, so a connect that finishes just after the wait
                // counts as a timeout.
                result.AsyncWaitHandle.WaitOne(1000 * 8, true);
                if (Socket.Connected)
                {
                    // EndConnect is reached only after Connected is true, which completes the
                    // asynchronous operation started by BeginConnect.
                    Socket.EndConnect(result);
                    ConnectionPerformanceTracker.Mark("game_server_tcp_connected");
                    StartupPerformanceTracker.Mark("game_server_tcp_connected");
                    Logger.Log("Client socket connected to -> " + Socket.RemoteEndPoint);
                    // Listening starts before sending so that replies to the first queued messages
                    // are not missed.
                    StartListening(Socket);
                    StartSending(DEFAULT_SERVER_ID);
                }
                else
                {
                    // On timeout the socket is closed but left assigned. IsSocketConnected then
                    // reports false for it, and a later Init call would use the closed socket.
                    Socket.Close();
                    ConnectionPerformanceTracker.Mark("game_server_tcp_connect_timed_out");
                    Logger.Log("Problem while connecting to server: timeout expired");
                }
            }
            catch (Exception e)
            {
                Socket?.Close();
                // Setting the socket to null makes IsConnectedAsClient and
                // IsTransportConnectionAlive false for a non-local client.
                Socket = null;
                ConnectionPerformanceTracker.Mark("game_server_tcp_connect_failed_" + e.GetType().Name);
                Logger.Log("Problem while connecting to server: " + e);
            }
        }

        #endregion

        ///////////////////
        /// API getters ///
        ///////////////////

        #region Multi Instance

        public bool IsConnectedAsPlayer => IsConnectedAsClient && IsConnected(PlayerId);

        /// <summary>
        /// Reports presence in the server-pushed ConnectedPlayers list, not in the current room.
        /// </summary>
        public bool IsConnected(string playerId)
        {
            return ConnectedPlayers.ContainsKey(playerId);
        }

        // NB: impossible de se connecter en login non-licencié une fois qu'on s'est connecté en login licencié
        public bool IsConnectedAsClient => IsLocal || (Socket != null && IsSocketConnected(Socket));

        #endregion

        /// <summary>
        /// Reads this player's entry through the indexer, which throws KeyNotFoundException when
        /// the player is not in GameRoomPlayers. The property is only meaningful while in a room.
        /// </summary>
        public bool IsWaitingForNewGame => GameRoomPlayers[PlayerId].IsWaitingForNewGame;

        // Partie en ligne en attente ou démarrée

        public bool IsInRoom => !GameRoomPlayers.IsEmpty;

        //////////////////////////
        /// Room State Getters ///
        //////////////////////////

        // Pour tester si l'on est bien dans une des rooms de jeu (qui ne sont pas appelés GameRoom dans Classic)

        public bool IsRoomMaster => IsInRoom && GameRoomPlayers[PlayerId].IsRoomMaster;

        /// <summary>
        /// IsInRoom is checked first, so CurrentTeamId, which also uses the indexer, is not
        /// evaluated on an empty room.
        /// </summary>
        public bool IsInTeam => IsInRoom && CurrentTeamId != null;

        /// <summary>
        /// Checks for this player's entry first, so it returns false outside a room instead of
        /// throwing.
        /// </summary>
        public bool IsSpectatingOrWaitingForNewGame => GameRoomPlayers.ContainsKey(PlayerId) && GameRoomPlayers[PlayerId].IsSpectatingOrWaitingForNewGame;

        public bool IsSpectating => IsPlayerSpectating(PlayerId);

        /// <summary>
        /// True from round 1 onward. Both 0 (no game) and any reset through ResetGameState(0) make
        /// it false.
        /// </summary>
        public bool IsGameInProgress => CurrentPlayedRoundNum > 0;

        private static ClassicConnector Connector => ConnectorManager.Connector;

        /// <summary>
        /// Counts every non-spectator, including players waiting for a new game. Example: with a
        /// maximum of 4 and states READY, NOT_READY, WAITING and SPECTATING, 3 count as players, so
        /// the room is not full.
        /// </summary>
        private bool IsGameRoomFullOfPlayers => GameRoomPlayers.Values.Count(player => !player.IsSpectating) >= Connector.MaxPlayersNumber;

        public bool IsGameRoomFullOfSpecs => SpecsCount >= Connector.MaxSpecsNumber;

        public int SpecsCount => GameRoomPlayers.Values.Count(player => player.IsSpectating);

        /// <summary>
        /// Ids are resolved through GetOnlinePlayerFromId, so a spectator known neither in
        /// PersistentGamePlayersInfos nor in ConnectedPlayers shows up as null in the sequence.
        /// </summary>
        public IEnumerable<Op> SpecsList => GameRoomPlayers.Values.Where(player => player.IsSpectating).Select(player => GetOnlinePlayerFromId(player.PlayerId));

        /// <summary>
        /// Counts players and spectators together against the connector's combined limit.
        /// </summary>
        public bool IsGameRoomFull => GameRoomPlayers.Count >= Connector.MaxRoomPlayersAndSpecsNumber;

        private bool IsInGameRoom => GameRoomId != null;

        /// <summary>
        /// Used by TrySendNotReadyToStartGame so the not-ready message is sent only before a game
        /// starts and while this player is READY_TO_PLAY.
        /// </summary>
        private bool IsReadyToStartNewGame => !IsGameInProgress && GameRoomPlayers[PlayerId].State == PlayerState.READY_TO_PLAY;

        /// <summary>
        /// True only when every non-spectator has a team and both teams "1" and "2" have at least
        /// one member. Spectators are ignored. Example: players in teams 1, 1 and 2 plus one
        /// spectator with no team gives counts 2 and 1, so it returns true. A single player without
        /// a team makes it false at once.
        /// </summary>
        public bool AreTeamsValid
        {
            get
            {
                var teamIdToPlayersCount = new Dictionary<string, int> { { "1", 0 }, { "2", 0 } };
                {
                    foreach (var player in GameRoomPlayers.Values)
                    {
                        if (!player.IsSpectating)
                        {
                            if (player.TeamId == null)
                            {
                                return false;
                            }

                            teamIdToPlayersCount[player.TeamId]++;
                        }
                    }

                    return teamIdToPlayersCount["1"] > 0 && teamIdToPlayersCount["2"] > 0;
                }
            }
        }

        /// <summary>
        /// Reads the current Settings, which may be the stored settings or the last server-sent
        /// settings.
        /// </summary>
        public bool PlayInTeam => Settings.PlayInTeam;

        #region KeepAlive Task

        private CancellationTokenSource KeepAliveCts { get; set; }
        private Task KeepAliveTask { get; set; }

        /// <summary>
        /// Replaces any running loop. The old token is cancelled before a new source is created, so
        /// at most one loop keeps sending.
        /// </summary>
        private void StartKeepAlive()
        {
            KeepAliveCts?.Cancel();

            KeepAliveCts?.Dispose(); // Dispose le handle de la task, mais pas la task elle-même (évite la saturation mémoire)

            KeepAliveCts = new CancellationTokenSource();
            // The task is stored but not awaited. Its exceptions other than cancellation are not
            // observed here.
            KeepAliveTask = KeepAliveLoopAsync(KeepAliveCts.Token);
        }

        /// <summary>
        /// Safe to call when no loop is running, because every access is null-conditional.
        /// </summary>
        private void StopKeepAlive()
        {
            KeepAliveCts?.Cancel();
            KeepAliveCts?.Dispose();
            KeepAliveCts = null;
            KeepAliveTask = null;
        }

        /// <summary>
        /// Sends a KEEP_ALIVE carrying the current tick time every 5000 ms, until cancelled or
        /// until the client is local or the socket is no longer connected. Task.Delay throws on
        /// cancellation, and that exception is swallowed below, so stopping ends the task quietly.
        /// </summary>
        private async Task KeepAliveLoopAsync(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(5000, token);

                    // Checked after the delay, so a dropped connection ends the loop at the next
                    // tick instead of queuing messages to a dead socket.
                    if (IsLocal || !IsSocketConnected(Socket))
                    {
                        break;
                    }

                    // The timestamp lets the KEEP_ALIVE reply be turned into a latency value in
                    // KeepAliveMessageReceived.
                    var message = new Message(MessageType.KEEP_ALIVE, PlayerId, new LatencyPayload(StopwatchUtils.CurrentTickTimeMillis()));
                    AddMessageToQueue(Socket, message, DEFAULT_SERVER_ID);
                }
            }
            catch (OperationCanceledException)
            {
                // Do nothing
            }
        }

        #endregion

        #region Online Disconnection

        // Appeler DisconnectFromServer sur OnApplicationPause
        public virtual void DisconnectFromServer()
        {
            // The keep-alive is stopped first, so the loop does not queue another message onto the
            // socket being closed.
            StopKeepAlive();
            if (!IsLocal)
            {
                DisconnectSocket(Socket);
                // Called with null to cancel sending; what null selects is decided by the base
                // class.
                CancelMessageSending(null);
            }
        }

        /// <summary>
        /// Left empty so subclasses can react to maintenance changes. The maintenance flag above is
        /// not updated here.
        /// </summary>
        protected virtual void MaintenanceMessageReceived(MaintenanceStateChangePayload payload)
        {
        }

        #endregion

        #region Handle Online Message Received

        /// <summary>
        /// Each case pairs a message type with a type pattern on the payload. When the payload has
        /// another type, no case matches and the message falls to default, where it is logged as
        /// unhandled rather than thrown. Handlers run on whatever thread the base class uses to
        /// deliver messages, which is why they mutate concurrent collections and leave UI work to
        /// queued actions.
        /// </summary>
        protected override void MessageReceived(Socket srcSocket, Message message)
        {
            switch (message.MessageType)
            {
                case MessageType.KEEP_ALIVE:
                    KeepAliveMessageReceived(message);
                    break;
                case MessageType.NOT_WHITELISTED_PLAYER when message.Payload is NotWhitelistedPlayerPayload payload:
                    NotWhitelistedPlayerMessageReceivedUiUpdate(payload.ErrorMessage);
                    break;
                case MessageType.ALREADY_CONNECTED_PLAYER when message.Payload is PlayerIdPayload payload:
                    AlreadyConnectedPlayerMessageReceivedUiUpdate(payload.PlayerId);
                    break;
                case MessageType.PLAYER_CONNECTION_KO when message.Payload is PlayerIdPayload payload:
                    PlayerConnectionKoMessageReceivedUiUpdate(payload.PlayerId);
                    break;
                case MessageType.WRONG_ONLINE_MODE_VERSION when message.Payload is WrongVersionPayload payload:
                    WrongOnlineVersionMessageReceivedUiUpdate(payload.ClientVersion, payload.ServerVersion);
                    break;
                // TryAddConnectedPlayer throws if the id is already present, so a repeated
                // connection notice for the same player raises an exception in the receive path.
                case MessageType.NEW_CLIENT_CONNECTED when message.Payload is OnlinePlayerPayload<Op> payload:
                    TryAddConnectedPlayer(payload.Player);
                    break;
                case MessageType.CLIENT_DISCONNECTED when message.Payload is PlayerIdPayload payload:
                    TryRemoveConnectedPlayer(payload.PlayerId);
                    break;
                case MessageType.DISCONNECT_FOR_INACTIVITY:
                    // Closing the socket ends the listening loop, which reports the disconnection.
                    Connector.DisconnectingForInactivity = true;
                    // Besides closing the socket, this stops the keep-alive loop.
                    DisconnectFromServer();
                    break;
                case MessageType.SERVER_UPDATE when message.Payload is ServerUpdatePayload payload:
                    ServerUpdateMessageReceivedUiUpdate(payload.DelayTimeMs);
                    break;
                case MessageType.MAINTENANCE when message.Payload is MaintenanceStateChangePayload payload:
                    MaintenanceMessageReceived(payload);
                    break;
                case MessageType.ROOMS_LIST when message.Payload is RoomsListPayload payload:
                    RoomsListMessageReceivedUiUpdate(payload.Rooms);
                    break;
                case MessageType.ROOM_PLAYER_INFOS_LIST when message.Payload is Rpip payload:
                    RoomPlayerInfosMessageReceivedUiUpdate(payload.RoomPlayerInfos);
                    break;
                case MessageType.ROOM_CREATION_FAILED when message.Payload is ErrorMessagePayload payload:
                    RoomCreationFailedMessageReceivedUiUpdate(payload.ErrorMessage);
                    break;
                case MessageType.ROOM_CANT_BE_JOINED when message.Payload is ErrorMessagePayload payload:
                    RoomCantBeJoinedMessageReceivedUiUpdate(payload.ErrorMessage);
                    break;
                case MessageType.JOIN_ROOM_SUCCESS when message.Payload is Jrp payload:
                    JoinRoomSuccess(payload);
                    break;
                case MessageType.ROOM_LEFT:
                    RoomLeft();
                    break;
                case MessageType.SOME_PLAYER_JOINED_ROOM when message.Payload is RoomPlayerPayload payload:
                    TryAddRoomPlayer(payload.Player);
                    // The player is added before the UI is told, so GetOnlinePlayerFromId can
                    // resolve the id if the player is known in PersistentGamePlayersInfos or
                    // ConnectedPlayers.
                    NewRoomPlayerAddedMessageReceivedUiUpdate(GetOnlinePlayerFromId(payload.Player.PlayerId));
                    break;
                case MessageType.SOME_PLAYER_LEFT_ROOM when message.Payload is PlayerLeftRoomPayload payload:
                    SomePlayerLeftRoom(payload.Player, payload.NewRoomMasterId);
                    break;
                case MessageType.PLAYERS_STATE when message.Payload is RoomPlayersPayload payload:
                    PlayersStateReceived(payload.RoomPlayers);
                    break;
                case MessageType.TEAMS_UPDATED when message.Payload is RoomPlayersPayload payload:
                    // The same lock on GameRoomPlayers is taken here, in PlayersStateReceived and
                    // in JoinRoomSuccess, so full-room replacements do not interleave.
                    lock (GameRoomPlayers)
                    {
                        UpdateGameRoomPlayers(payload.RoomPlayers);
                    }

                    TeamsUpdatedMessageReceivedUiUpdate();
                    break;
                case MessageType.TEAMS_CANT_BE_UPDATED:
                    TeamCantBeJoinedMessageReceivedUiUpdate();
                    break;
                case MessageType.SETTINGS:
                    OnlineSettingsRetrieved(message);
                    break;
                case MessageType.TIME_SETTINGS:
                    TimeSettingsRetrieved(message);
                    break;
                case MessageType.GAME_SETTINGS:
                    GameSettingsRetrieved(message);
                    break;
                case MessageType.ONLINE_SETTINGS_CANT_BE_UPDATED:
                    OnlineSettingsCantBeUpdatedMessageReceivedUiUpdate();
                    break;
                case MessageType.TIME_SETTINGS_CANT_BE_UPDATED:
                    TimeSettingsCantBeUpdatedMessageReceivedUiUpdate();
                    break;
                case MessageType.GAME_SETTINGS_CANT_BE_UPDATED:
                    GameSettingsCantBeUpdatedMessageReceivedUiUpdate();
                    break;
                case MessageType.INVITE_TO_PLAY when message.Payload is OnlinePlayerPayload<Op> payload:
                    InvitationReceivedMessageReceivedUiUpdate(payload.Player);
                    break;
                case MessageType.INVITATION_SENT when message.Payload is PlayerIdPayload payload:
                    InvitationSentConfirmationMessageReceivedUiUpdate(GetOnlinePlayerFromId(payload.PlayerId).CompleteName);
                    break;
                case MessageType.INVITATION_FAILED when message.Payload is PlayerErrorMessagePayload<Op> payload:
                    InvitationFailedMessageReceivedUiUpdate(payload.Player.CompleteName, payload.ErrorMessage);
                    break;
                case MessageType.INVITATION_CANT_BE_ACCEPTED when message.Payload is PlayerErrorMessagePayload<Op> payload:
                    InvitationCantBeAcceptedMessageReceivedUiUpdate(payload.Player.CompleteName, payload.ErrorMessage);
                    break;
                case MessageType.INVITATION_DECLINED when message.Payload is OnlinePlayerPayload<Op> payload:
                    InvitationDeclinedMessageReceivedUiUpdate(payload.Player.CompleteName);
                    break;
                case MessageType.NEW_GAME_STARTING:
                    NewGameStarting();
                    break;
                case MessageType.START_GAME when message.Payload is Sgp payload:
                    StartGame(payload);
                    break;
                case MessageType.CANT_START_GAME when message.Payload is ErrorMessagePayload payload:
                    StartGameProblemMessageReceivedUiUpdate(payload.ErrorMessage);
                    break;
                case MessageType.GO_TO_NEXT_ROUND when message.Payload is Nrp payload:
                    GoToNextRoundReceived(payload, null);
                    break;
                case MessageType.GAME_ENDED when message.Payload is Nrp payload:
                    GameEndedReceived(payload, null);
                    break;
                case MessageType.UPDATE_PERSISTENT_PLAYERS_INFOS when message.Payload is PersistentGamePlayersInfosPayload<Op> payload:
                    UpdatePersistentGamePlayersInfos(payload.PersistentGamePlayersInfos);
                    break;
                case MessageType.ACCEPT_SPECTATE when message.Payload is Spip payload:
                    AcceptSpectate(payload);
                    AcceptSpectateMessageReceivedUiUpdate();
                    break;
                case MessageType.SPEC_CURRENT_WORD_UPDATE when message.Payload is CurrentWordUpdatePayload payload:
                    UpdateSpecCurrentWord(payload.PlayerId, payload.Word, payload.CurrentSquare);
                    SpecCurrentWordMessageReceivedUiUpdate(payload.PlayerId);
                    break;
                case MessageType.BROADCAST_TCHAT_MESSAGE when message.Payload is TchatTimestampMessagePayload payload:
                {
                    // The display flag is decided by the subclass when the message arrives, not
                    // when it is shown.
                    var tchatMessage = TchatMessage.BuildFromPayload(payload, CanDisplayNewTchatMessage(payload.Player.Id));
                    TchatMessages.Enqueue(tchatMessage);
                    TchatMessageReceivedUiUpdate(tchatMessage);
                    break;
                }
                case MessageType.JOIN_BACKUP_GAME_SUCCESS:
                    JoinBackupGameSuccessedMessageReceivedUiUpdate();
                    break;
                case MessageType.JOIN_BACKUP_GAME_FAILED when message.Payload is ErrorMessagePayload payload:
                    JoinBackupGameFailedMessageReceivedUiUpdate(payload.ErrorMessage);
                    break;
                case MessageType.BACKUP_GAME_ERROR when message.Payload is ErrorMessagePayload payload:
                    BackupGameErrorMessageReceivedUiUpdate(payload.ErrorMessage);
                    break;
                default:
                    // Also reached by known types whose payload did not match the expected class.
                    Logger.LogError("CLASSIC ERROR | Message " + message.MessageType + " from '" + message.SenderId + "' is not handled");
                    break;
            }
        }

        /// <summary>
        /// Removes the departed player from the room and from the spectator infos, and moves the
        /// master flag. The UI is told whether this client has just become master.
        /// </summary>
        private void SomePlayerLeftRoom(OnlinePlayer player, string newRoomMasterId)
        {
            // The new master's flag is set from this message at once; the PLAYERS_STATE that
            // follows carries the same flag from the server.
            bool amINewRoomMaster = !IsRoomMaster && PlayerId.Equals(newRoomMasterId);
            // amINewRoomMaster was computed before this removal. Example: if this client was not
            // master and newRoomMasterId equals PlayerId, the flag is true even though the flag on
            // the stored entry is only set a few lines below.
            TryRemoveRoomPlayer(player.Id);
            // The spectator info is dropped at once, even between rounds, so the departed player
            // no longer appears in spectator views.
            TryResetAndRemoveSpecPlayerInfo(player.Id);
            // A null id, or an id not in the room, leaves every master flag unchanged.
            if (newRoomMasterId != null && GameRoomPlayers.TryGetValue(newRoomMasterId, out var newRoomMaster))
            {
                newRoomMaster.IsRoomMaster = true;
            }

            PlayerLeftRoomMessageReceivedUiUpdate(player, amINewRoomMaster);
        }

        /// <summary>
        /// Compares the states held before the update with the received ones to tell the UI what
        /// changed: this player's switch to or from spectating, and other players' changes.
        /// </summary>
        private void PlayersStateReceived(List<GameRoomPlayer> roomPlayers)
        {
            // Flags are gathered inside the lock and the UI is notified after it is released, so
            // UI work does not hold GameRoomPlayers.
            var spectateUpdateType = SpectateUpdateType.NONE;
            bool switchedToNotReady = false;
            bool somePlayerStoppedPlay = false;
            bool somePlayerEndedGame = false;
            bool somePlayerSwitchedFromOrToSpec = false;
            lock (GameRoomPlayers)
            {
                // The snapshot must be taken before UpdateGameRoomPlayers, which replaces entries
                // with the server objects. Afterwards the old states could not be compared.
                var previousStates = GameRoomPlayers.Values.ToDictionary(player => player.PlayerId, player => player.State);
                UpdateGameRoomPlayers(roomPlayers);

                foreach (var player in roomPlayers)
                {
                    // Players who were not in the room before this message are skipped, so a newly
                    // arrived player never counts as having stopped, ended or switched.
                    if (!previousStates.TryGetValue(player.PlayerId, out PlayerState previousState))
                    {
                        continue;
                    }

                    bool wasSpectating = previousState == PlayerState.SPECTATING;
                    bool wasSpectatingOrWaiting = wasSpectating || previousState == PlayerState.WAITING_FOR_NEW_GAME;
                    // Each "some player" flag is OR-ed over all players, so one change in the room
                    // is enough to set it.
                    somePlayerStoppedPlay |= GameRoomPlayer.IsPlayerPlaying(previousState) && !player.IsPlaying;
                    somePlayerEndedGame |= previousState != PlayerState.ENDED_GAME && player.HasEndedGame;
                    somePlayerSwitchedFromOrToSpec |= wasSpectatingOrWaiting != player.IsSpectatingOrWaitingForNewGame;

                    if (player.PlayerId.Equals(PlayerId))
                    {
                        // Compared only for this client. Example: READY_TO_PLAY to NOT_READY sets
                        // it, while NOT_READY to NOT_READY does not.
                        switchedToNotReady = previousState != PlayerState.NOT_READY && player.IsNotReady;
                        // The first matching branch wins. Example: SPECTATING to
                        // WAITING_FOR_NEW_GAME gives SWITCH_TO_PLAYER, because the player stopped
                        // spectating, even though they now wait. NOT_READY to WAITING_FOR_NEW_GAME
                        // gives SWITCH_TO_WAITING_FOR_NEW_GAME.
                        if (!wasSpectating && player.IsSpectating)
                        {
                            spectateUpdateType = SpectateUpdateType.SWITCH_TO_SPECTATOR;
                        }
                        else if (wasSpectating && !player.IsSpectating)
                        {
                            spectateUpdateType = SpectateUpdateType.SWITCH_TO_PLAYER;
                        }
                        else if (!wasSpectatingOrWaiting && player.IsWaitingForNewGame)
                        {
                            spectateUpdateType = SpectateUpdateType.SWITCH_TO_WAITING_FOR_NEW_GAME;
                        }
                    }
                }
            }

            // The subclass hook runs before the UI action is queued, so its state changes are in
            // place when the UI callback later runs.
            PlayersStateUpdated(spectateUpdateType);
            PlayersStateMessageReceivedUiUpdate(spectateUpdateType, switchedToNotReady, somePlayerStoppedPlay, somePlayerEndedGame, somePlayerSwitchedFromOrToSpec);
        }

        /// <summary>
        /// Applies the server's connection acceptance: stores the server flags, replaces the
        /// connected-player list, clears the connector's connecting flags, starts keep-alive when
        /// enabled and non-local, then queues the connection-ok UI update.
        /// </summary>
        protected virtual void ConnectPlayer(IEnumerable<Op> players, string liveMatchInProgressRoomId, bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance, string infoMessage)
        {
            IsMatchEnabled = isMatchEnabled;
            IsRankedMatchEnabled = isRankedMatchEnabled;
            IsRennetoServerInMaintenance = isRennetoServerInMaintenance;

            // Bots are not saved as the last connected player id.
            if (!OnlineBotHelper.IsBot(PlayerId))
            {
                PlayerPrefsTool.SetString("online_mode_last_connected_player_id_key", PlayerId);
            }

            // The locks are taken in the order ConnectedPlayers, then Connector. Other code that
            // takes both must use the same order to avoid deadlock.
            lock (ConnectedPlayers)
            {
                lock (Connector)
                {
                    UpdateConnectedPlayers(players);

                    // Reference comparison: only the connector's active client clears its
                    // connecting flags, so a second client instance does not reset them.
                    if ((object)Connector.OnlineClient == this)
                    {
                        Connector.IsAutoConnectSuppressedForCurrentSession = false;
                        Connector.IsTryingToConnectToServer = false;
                    }
                }

                if (Connector.SendKeepAliveMessages && !IsLocal)
                {
                    StartKeepAlive();
                }

                ConnectionToServerOkMessageReceivedUiUpdate(liveMatchInProgressRoomId, isRennetoServerInMaintenance, infoMessage);
            }
        }

        /// <summary>
        /// Applies a successful join in a fixed order: room players and player infos, game
        /// settings, chat, round number, then the payload hooks. GameRoomId and GameRoomName are
        /// set only after the hooks, so overrides of HandleJoinRoomPayload and
        /// JoinRoomHandleSpecInfo still see the previous room id. RoomJoined runs last, with
        /// everything in place.
        /// </summary>
        protected void JoinRoomSuccess(Jrp joinRoomPayload)
        {
            lock (GameRoomPlayers)
            {
                lock (GameRoomPlayers)
                {
                    UpdateGameRoomPlayers(joinRoomPayload.RoomPlayers);
                    // Throws if the payload lists the same player id twice.
                    RefreshPersistentGamePlayersInfos(GetPersistentGamePlayersInfos(joinRoomPayload));
                }

                UpdateGameSettings(joinRoomPayload.GameSettings, joinRoomPayload.IsJokerGame, joinRoomPayload.OdsNum);

                HandleJoinRoomTchatMessages(joinRoomPayload);

                lock (GameStateChangeLock)
                {
                    // A value of 0 from the payload means the room has no game yet.
                    CurrentPlayedRoundNum = joinRoomPayload.CurrentGameRoundNum;
                }

                HandleJoinRoomPayload(joinRoomPayload);
                JoinRoomHandleSpecInfo(joinRoomPayload);

                GameRoomId = joinRoomPayload.GameRoomId;
                GameRoomName = joinRoomPayload.GameRoomName;

                StartupPerformanceTracker.Mark("match_room_join_payload_processed");
                RoomJoined(joinRoomPayload);
            }
        }

        protected virtual void RoomJoined(Jrp joinRoomPayload)
        {
            // Implémenté dans les classes filles
        }

        /// <summary>
        /// Entering a game: player infos are replaced, spectator infos cleared, and the round set
        /// to 1 with the current tick time as its start.
        /// </summary>
        protected virtual void StartGame(Sgp startGamePayload)
        {
            RefreshPersistentGamePlayersInfos(startGamePayload.PersistentGamePlayersInfos);
            ResetSpecPlayersInfo();

            lock (GameStateChangeLock)
            {
                // The UI action is queued inside the same lock, so readers of GameStateChangeLock
                // never see round 1 without the start already queued.
                ResetGameState(1, StopwatchUtils.CurrentTickTimeMillis());
                StartGameMessageReceivedUiUpdate();
            }
        }

        /// <summary>
        /// Runs when the server confirms the player left the room. Game state and chat are cleared
        /// and settings fall back to the stored ones. GameRoomPlayers is then emptied, which makes
        /// IsInRoom false, and the room id and name are cleared.
        /// </summary>
        protected virtual void RoomLeft()
        {
            ResetGame();
            ResetTchatMessages();

            lock (OnlineSettingsLock)
            {
                Settings = StoredSettings;
            }

            lock (GameStateChangeLock)
            {
                GameRoomPlayers.Clear();

                GameRoomId = null;
                GameRoomName = null;
            }

            PlayerLeftGameRoomUiUpdate();
        }

        private void ResetTchatMessages()
        {
            // Dequeues until empty. This keeps the same queue instance that callers may hold,
            // instead of replacing it.
            while (TchatMessages.TryDequeue(out _)) {}
        }

        /// <summary>
        /// Example: when round 3 ends, the UI receives 3, while CurrentPlayedRoundNum becomes 4 and
        /// StartRoundTimeMs becomes null because no start time is passed.
        /// </summary>
        protected virtual void GameEndedReceived(Nrp gameEndedPayload, bool? wasMyTurnToPlay)
        {
            // A full reset: spectator infos and the followed player are cleared.
            ResetSpecPlayersInfo();

            int endedGameRoundNum = CurrentPlayedRoundNum;
            ResetGameState(CurrentPlayedRoundNum + 1);

            GameEndedMessageReceivedUiUpdate(wasMyTurnToPlay, endedGameRoundNum);
        }

        /// <summary>
        /// Unlike GameEndedReceived, the spectator entries are kept (only their word values are
        /// reset) and the new round gets a start time. Example: from round 2 the UI gets 2 and the
        /// client moves to round 3 with the current tick time.
        /// </summary>
        protected virtual void GoToNextRoundReceived(Nrp goToNextRoundPayload, bool? wasMyTurnToPlay)
        {
            ResetSpecPlayersInfo(true);

            int goToNextGameRoundNum = CurrentPlayedRoundNum;
            ResetGameState(CurrentPlayedRoundNum + 1, StopwatchUtils.CurrentTickTimeMillis());

            GoToNextRoundMessageReceivedUiUpdate(wasMyTurnToPlay, goToNextGameRoundNum);
        }

        private void TimeSettingsRetrieved(Message message)
        {
            if (message.Payload is Tsp timeSettingsPayload)
            {
                lock (TimeSettingsLock)
                {
                    // The subclass applies the time values while the lock is held. ChronoOptions
                    // is then taken from the same payload, so both change together under
                    // TimeSettingsLock.
                    HandleTimeSettingsPayload(timeSettingsPayload);

                    ChronoOptions = timeSettingsPayload.ChronoOptions;

                    TimeSettingsAndChronoMessageReceivedUiUpdate();
                }
            }
            else
            {
                // Builds "Bad <short type name>" from the last dotted segment of the expected
                // payload type's name. Example: a type named A.B.XPayload gives "Bad XPayload".
                var typeNamespaces = typeof(Tsp).ToString().Split('.');

                throw new Exception("Bad " + typeNamespaces[typeNamespaces.Length - 1]);
            }
        }

        protected virtual void HandleJoinRoomTchatMessages(Jrp joinRoomPayload)
        {
            // The default clears chat on join. Subclasses can override it to load chat carried by
            // the join payload.
            ResetTchatMessages();
        }

        protected virtual void HandleJoinRoomPayload(Jrp joinRoomPayload)
        {
            UpdateChronoOptions(joinRoomPayload);
            AskingGameFutureState = joinRoomPayload.AskingGameFutureState;

            // Results are rebuilt from scratch under the dictionary lock. Example: a list of three
            // results becomes keys 1, 2 and 3.
            lock (RoundsResults)
            {
                RoundsResults.Clear();

                var roundResults = GetRoundResults(joinRoomPayload);

                // A null list leaves RoundsResults empty after the Clear above.
                if (roundResults != null)
                {
                    for (int gameRoundNum = 1; gameRoundNum <= roundResults.Count; gameRoundNum++)
                    {
                        if (!RoundsResults.TryAdd(gameRoundNum, roundResults[gameRoundNum - 1]))
                        {
                            throw new Exception("RoundResults was not added to RoundsResults");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can take chrono values from another part of the payload.
        /// </summary>
        protected virtual void UpdateChronoOptions(Jrp joinRoomPayload)
        {
            ChronoOptions = joinRoomPayload.ChronoOptions;
        }

        protected virtual void StartPlayerCountdown(string playerId)
        {
            // Run directly through RunUiAction rather than queued with EnqueueUiAction.
            RunUiAction(() => OnlineUiManager.StartPlayerCountdown(playerId));
        }

        protected virtual void AcceptSpectate(Spip acceptSpectatePayload)
        {
            // Implémenté dans les classes filles
        }

        protected virtual void PlayersStateUpdated(SpectateUpdateType spectateUpdateType)
        {
            // Implémenté dans les classes filles
        }

        protected virtual void JoinRoomHandleSpecInfo(Jrp joinRoomPayload)
        {
            // Implémenté dans les classes filles
        }

        /// <summary>
        /// Checks first, so removing an id that has no spectator info does nothing.
        /// </summary>
        private void TryResetAndRemoveSpecPlayerInfo(string playerId)
        {
            if (SpecPlayersInfo.ContainsKey(playerId))
            {
                ResetAndRemoveSpecPlayerInfo(playerId);
            }
        }

        protected void ResetAndRemoveSpecPlayerInfo(string playerId)
        {
            SpecPlayersInfo.TryRemove(playerId, out _);
        }

        /// <summary>
        /// Two steps under two separate lock acquisitions: clear, then fill. Between them another
        /// thread can see an empty dictionary. A duplicate Id in the input throws midway and leaves
        /// the dictionary partly filled.
        /// </summary>
        private void RefreshPersistentGamePlayersInfos(IEnumerable<PersistentPlayerInfo<Op>> playerInfos)
        {
            ResetPersistentGamePlayersInfos();

            lock (PersistentGamePlayersInfos)
            {
                foreach (var playerInfo in playerInfos)
                {
                    if (!PersistentGamePlayersInfos.TryAdd(playerInfo.Id, playerInfo))
                    {
                        throw new Exception("Player was not added to PersistentGamePlayersInfos");
                    }
                }
            }
        }

        /// <summary>
        /// Applies a server update inside the lock, then notifies outside it. The reconnect hook
        /// and the UI update run after the lock is released, so they may read the dictionary
        /// freely.
        /// </summary>
        private void UpdatePersistentGamePlayersInfos(IEnumerable<PersistentPlayerInfo<Op>> infos)
        {
            string forfeitedPlayerId = null;
            bool somePlayerReconnected = false;
            bool resetScores = false;

            lock (PersistentGamePlayersInfos)
            {
                UpdatePersistentGamePlayersInfos(infos, ref forfeitedPlayerId, ref somePlayerReconnected, ref resetScores);
            }

            if (somePlayerReconnected)
            {
                SomePlayerJustReconnected();
            }

            PersistentGamePlayersInfosMessageReceivedUiUpdate(forfeitedPlayerId, resetScores);
        }

        /// <summary>
        /// Only entries already known are updated; unknown ids in the update are ignored. Only
        /// PlayerGameState is copied onto the stored entry, so other stored fields keep their
        /// values. If several players forfeit in one update, forfeitedPlayerId ends up as the last
        /// one in the list, but PlayerJustForfeited is called for each.
        /// </summary>
        protected virtual void UpdatePersistentGamePlayersInfos(IEnumerable<PersistentPlayerInfo<Op>> infos, ref string forfeitedPlayerId, ref bool somePlayerReconnected, ref bool resetScores)
        {
            foreach (var playerInfo in infos)
            {
                // The forfeit test reads IsPlaying on the stored entry before its state is
                // overwritten a few lines below. The order of these checks and the assignment
                // matters.
                if (PersistentGamePlayersInfos.ContainsKey(playerInfo.Id))
                {
                    // Forfeit
                    if (PersistentGamePlayersInfos[playerInfo.Id].IsPlaying && playerInfo.PlayerGameState == PlayerGameState.FORFEIT)
                    {
                        forfeitedPlayerId = playerInfo.Id;
                        PlayerJustForfeited(forfeitedPlayerId);
                    }

                    // Reconnexion
                    if (PersistentGamePlayersInfos[playerInfo.Id].PlayerGameState == PlayerGameState.LEFT_ROOM && playerInfo.PlayerGameState == PlayerGameState.STARTED_GAME)
                    {
                        somePlayerReconnected = true;
                    }

                    // NB: on évite d'utiliser PersistentGamePlayersInfos[playerInfo.Id] = playerInfo par prudence, même si cela devrait marcher...
                    PersistentGamePlayersInfos[playerInfo.Id].PlayerGameState = playerInfo.PlayerGameState;
                }
            }
        }

        protected virtual void PlayerJustForfeited(string forfeitedPlayerId)
        {
        }

        protected virtual void SomePlayerJustReconnected()
        {
        }

        /// <summary>
        /// Between rounds (forNewRound true) entries and the followed player are kept and only word
        /// values are reset. Otherwise every entry is first passed to ResetSpecPlayerInfo with
        /// false, then all are removed and the followed player is cleared.
        /// </summary>
        private void ResetSpecPlayersInfo(bool forNewRound = false)
        {
            foreach (var specPlayerInfo in SpecPlayersInfo.Values)
            {
                ResetSpecPlayerInfo(specPlayerInfo, forNewRound);
            }

            // Sinon on conserve la trace pour permettre de l'afficher dans les résultats
            if (!forNewRound)
            {
                SpecPlayersInfo.Clear();
                SpecFollowedPlayerId = null;
            }
        }

        /// <summary>
        /// Does nothing when forNewRound is false. Subclasses override it to reset more per-player
        /// data.
        /// </summary>
        protected virtual void ResetSpecPlayerInfo(Spi specPlayerInfo, bool forNewRound = false)
        {
            if (forNewRound)
            {
                specPlayerInfo.ResetWordValues();
            }
        }

        protected void ResetSpecCurrentWord(string playerId)
        {
            // Passing nulls creates the spectator entry if it did not exist.
            UpdateSpecCurrentWord(playerId, null, null);
        }

        /// <summary>
        /// Creates the entry on first use, so a current-word message for an unseen player starts
        /// tracking them.
        /// </summary>
        private void UpdateSpecCurrentWord(string playerId, OnlineWord word, SquareMove currentSquare)
        {
            Spi specPlayerInfo = TryGetAddSpecPlayerInfo(playerId);

            specPlayerInfo.CurrentWord = word;
            specPlayerInfo.CurrentSquare = currentSquare;
        }

        /// <summary>
        /// Not called in this class.
        /// </summary>
        private void UpdateSpecBestWord(string playerId, Bwup payload)
        {
            Spi specPlayerInfo = TryGetAddSpecPlayerInfo(playerId);

            UpdateSpecPlayerInfo(specPlayerInfo, payload);
        }

        protected virtual void UpdateSpecPlayerInfo(Spi specPlayerInfo, Bwup payload)
        {
            specPlayerInfo.BestWord = payload.Word;
        }

        /// <summary>
        /// Returns the existing entry or creates one through CreateSpecPlayerInfo and adds it. The
        /// returned object is the one the caller then mutates.
        /// </summary>
        protected Spi TryGetAddSpecPlayerInfo(string playerId)
        {
            var playerInfo = SpecPlayersInfo.ContainsKey(playerId) ? SpecPlayersInfo[playerId] : null;

            if (playerInfo == null)
            {
                playerInfo = CreateSpecPlayerInfo(playerId);

                SpecPlayersInfo.TryAdd(playerId, playerInfo);
            }

            return playerInfo;
        }

        /// <summary>
        /// Makes GameRoomPlayers mirror the server list. Entries whose id is absent from the list
        /// are removed first, then every listed player is added or replaced by the server object.
        /// Callers take lock(GameRoomPlayers) around it. Enumerating a ConcurrentDictionary while
        /// removing from it does not throw.
        /// </summary>
        private void UpdateGameRoomPlayers(IReadOnlyCollection<GameRoomPlayer> players)
        {
            // NB: méthode actualisant la room ; la garder pour l'ajout - remplacement de joueur - suppression

            // Suppression des joueurs absents de gameRoomInfo.Players

            // NB : les itérations doivent respecter un sens grâce aux valeurs itérées pour la mise à jour des impacts ; modifications répertoriées :
            // Changement d'état
            // Ajout d'un joueur
            // Suppression d'un joueur

            foreach (var player in GameRoomPlayers.Values)
            {
                bool foundPlayer = false;

                // Linear search for each stored player, so the cost grows as stored count times
                // incoming count. Rooms are bounded by the connector's limits.
                foreach (var infoPlayerRoom in players)
                {
                    if (infoPlayerRoom.PlayerId == player.PlayerId)
                    {
                        foundPlayer = true;
                        break;
                    }
                }

                if (!foundPlayer)
                {
                    // Failure here means another thread removed the entry between enumeration and
                    // removal. It is raised as an exception.
                    if (!GameRoomPlayers.TryRemove(player.PlayerId, out _))
                    {
                        throw new Exception("GameRoomPlayer was not removed from GameRoomPlayers");
                    }
                }
            }

            // Ajout/maj des joueurs de gameRoomInfo.Players
            foreach (var player in players)
            {
                // The room-master flag always comes from the incoming server object, for both
                // tracked and newly added players.
                bool? isRoomMaster = player.IsRoomMaster;

                // Ajout Ou Maj (écrasement par le serveur : le client doit savoir comment impacter les mises à jour)
                GameRoomPlayers.AddOrUpdate(player.PlayerId, player, (_, _) => player);

                // Replacing the entry already puts the server object in place. This write sets the
                // master flag on that stored object.
                if (isRoomMaster != null)
                {
                    GameRoomPlayers[player.PlayerId].IsRoomMaster = isRoomMaster.Value;
                }
            }
        }

        /// <summary>
        /// Clear then refill. A duplicate id in the list throws through TryAddConnectedPlayer and
        /// leaves the list partly filled.
        /// </summary>
        private void UpdateConnectedPlayers(IEnumerable<Op> players)
        {
            ConnectedPlayers.Clear();
            foreach (var player in players)
            {
                TryAddConnectedPlayer(player);
            }
        }

        private void TryAddConnectedPlayer(Op player)
        {
            if (!ConnectedPlayers.TryAdd(player.Id, player))
            {
                throw new Exception("Player was not added to ConnectedPlayers");
            }
        }

        private void TryRemoveConnectedPlayer(string playerId)
        {
            // A disconnect for an unknown player is logged and ignored rather than thrown.
            if (!IsConnected(playerId))
            {
                Logger.LogError("CLASSIC ERROR | " + playerId + " should be contained in ConnectedPlayers");
                return;
            }

            if (!ConnectedPlayers.TryRemove(playerId, out _))
            {
                throw new Exception("Player was not removed from ConnectedPlayers");
            }
        }

        private void TryAddRoomPlayer(GameRoomPlayer player)
        {
            // An existing entry with the same id is kept and the incoming object is dropped. Full
            // replacement goes through UpdateGameRoomPlayers.
            GameRoomPlayers.TryAdd(player.PlayerId, player);
        }

        private void TryRemoveRoomPlayer(string playerId)
        {
            if (GameRoomPlayers.ContainsKey(playerId) && !GameRoomPlayers.TryRemove(playerId, out _))
            {
                throw new Exception("Player was not removed from GameRoomPlayers");
            }
        }

        /// <summary>
        /// Starts a new round cycle. Both handshake flags are cleared, so READY_FOR_NEXT_ROUND can
        /// be sent again once for the new round. A null start time marks a round that has not
        /// started.
        /// </summary>
        protected virtual void ResetGameState(int roundNum, long? startRoundTimeMs = null)
        {
            UiReadyForNextRound = false;
            EndRoundInfoReceived = false;

            CurrentPlayedRoundNum = roundNum;
            StartRoundTimeMs = startRoundTimeMs;
        }

        /// <summary>
        /// Each of the following UI hooks wraps one OnlineUiManager call in EnqueueUiAction.
        /// Subclasses override a hook to change or suppress the UI reaction without touching the
        /// state handlers that call it.
        /// </summary>
        protected virtual void RoomCreationFailedMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.RoomCreationFailedMessageReceived(errorMessage));
        }

        protected virtual void OnlineSettingsMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.OnlineSettingsRetrieved());
        }

        protected virtual void TimeSettingsAndChronoMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.TimeSettingsRetrieved());
        }

        protected virtual void GameSettingsMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.GameSettingsRetrieved());
        }

        protected virtual void InvitationReceivedMessageReceivedUiUpdate(OnlinePlayer inviterPlayer)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationReceived(inviterPlayer));
        }

        protected virtual void InvitationSentConfirmationMessageReceivedUiUpdate(string invitedPlayerName)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationSentConfirmation(invitedPlayerName));
        }

        protected virtual void InvitationFailedMessageReceivedUiUpdate(string invitedPlayerName, string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationFailedMessageReceived(invitedPlayerName, errorMessage));
        }

        protected virtual void InvitationCantBeAcceptedMessageReceivedUiUpdate(string inviterPlayerName, string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationCantBeAcceptedMessageReceived(inviterPlayerName, errorMessage));
        }

        protected virtual void InvitationDgDeclinedMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool toInviter)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationDgDeclinedMessageReceived(dgInfo, isInMatch, toInviter));
        }

        protected virtual void InvitationDgAcceptedMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool didIAccept)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationDgAcceptedMessageReceived(dgInfo, isInMatch, didIAccept));
        }

        protected virtual void InvitationDeclinedMessageReceivedUiUpdate(string invitedPlayerName)
        {
            EnqueueUiAction(() => OnlineUiManager.InvitationDeclinedMessageReceived(invitedPlayerName));
        }

        protected virtual void RoomsListMessageReceivedUiUpdate(List<GameRoomTransfer> roomsList)
        {
            EnqueueUiAction(() => OnlineUiManager.RoomsListMessageReceived(roomsList));
        }
        
        protected virtual void RoomPlayerInfosMessageReceivedUiUpdate(List<RoomPlayerInfo> roomPlayerInfos)
        {
            EnqueueUiAction(() => OnlineUiManager.RoomPlayersInfosMessageReceived(roomPlayerInfos));
        }

        protected virtual void RoomCantBeJoinedMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.RoomCantBeJoinedMessageReceived(errorMessage));
        }

        /// <summary>
        /// Queues a call to the matching Action method. Overriding
        /// GoToNextRoundMessageReceivedUiUpdateAction changes what runs once the queued action
        /// executes.
        /// </summary>
        protected virtual void GoToNextRoundMessageReceivedUiUpdate(bool? wasMyTurnToPlay, int currentPlayedRoundNum)
        {
            EnqueueUiAction(() => GoToNextRoundMessageReceivedUiUpdateAction(wasMyTurnToPlay, currentPlayedRoundNum));
        }

        protected virtual void GoToNextRoundMessageReceivedUiUpdateAction(bool? wasMyTurnToPlay, int currentPlayedRoundNum)
        {
            // The base UI call ignores both parameters and always passes -1, false and true.
            RunUiAction(() => OnlineUiManager.StartNextRoundReceived(-1, false, true));
        }

        protected virtual void GameEndedMessageReceivedUiUpdate(bool? wasMyTurnToPlay, int currentPlayedRoundNum)
        {
            EnqueueUiAction(() => GameEndedMessageReceivedUiUpdateAction(wasMyTurnToPlay, currentPlayedRoundNum));
        }

        protected virtual void DrawnLettersReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => OnlineUiManager.DrawnLettersReceived(playerId));
        }

        /// <summary>
        /// The base version ignores both parameters.
        /// </summary>
        protected virtual void GameEndedMessageReceivedUiUpdateAction(bool? wasMyTurnToPlay, int currentPlayedRoundNum)
        {
            RunUiAction(() => OnlineUiManager.GameEndedReceived(true));
        }

        protected virtual void StartGameMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.StartGameReceived());
        }

        protected virtual void OnlineSettingsCantBeUpdatedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.OnlineSettingsCantBeUpdated());
        }

        protected virtual void TimeSettingsCantBeUpdatedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.TimeSettingsCantBeUpdated());
        }

        protected virtual void GameSettingsCantBeUpdatedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.GameSettingsCantBeUpdated());
        }

        protected virtual void TeamCantBeJoinedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.TeamCantBeJoined());
        }

        protected virtual void PlayersStateMessageReceivedUiUpdate(SpectateUpdateType spectateUpdateType, bool switchedToNotReady, bool somePlayerStoppedPlay, bool somePlayerEndedGame, bool somePlayerSwitchedFromOrToSpec)
        {
            EnqueueUiAction(() => OnlineUiManager.PlayersStateUpdated(spectateUpdateType, switchedToNotReady, somePlayerStoppedPlay, somePlayerEndedGame, somePlayerSwitchedFromOrToSpec));
        }

        protected virtual void TeamsUpdatedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.TeamsUpdated());
        }

        /// <summary>
        /// Connection refusals go through the connector with this client as argument, instead of
        /// through this client's own UI queue.
        /// </summary>
        protected virtual void NotWhitelistedPlayerMessageReceivedUiUpdate(string errorMessage)
        {
            Connector.EnqueueOnlineConnectionRefusalUiUpdate(this, uiManager => uiManager.NotWhitelistedPlayerUiUpdate(errorMessage));
        }

        protected virtual void AlreadyConnectedPlayerMessageReceivedUiUpdate(string playerId)
        {
            Connector.EnqueueOnlineConnectionRefusalUiUpdate(this, uiManager => uiManager.AlreadyConnectedPlayerUiUpdate(playerId));
        }

        protected virtual void PlayerConnectionKoMessageReceivedUiUpdate(string playerId)
        {
            Connector.EnqueueOnlineConnectionRefusalUiUpdate(this, uiManager => uiManager.PlayerConnectionKoUiUpdate(playerId));
        }

        protected virtual void WrongOnlineVersionMessageReceivedUiUpdate(string clientVersion, string serverVersion)
        {
            Connector.EnqueueOnlineConnectionRefusalUiUpdate(this, uiManager => uiManager.WrongOnlineVersionUiUpdate(clientVersion, serverVersion));
        }

        protected virtual void ConnectionToServerOkMessageReceivedUiUpdate(string liveMatchInProgressRoomId, bool isRennetoServerInMaintenance, string infoMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.ConnectionToServerOkUiUpdate(IsLocal, liveMatchInProgressRoomId, isRennetoServerInMaintenance, infoMessage));
        }

        protected virtual void NewRoomPlayerAddedMessageReceivedUiUpdate(OnlinePlayer player)
        {
            EnqueueUiAction(() => OnlineUiManager.NewRoomPlayerAddedUiUpdate(player));
        }

        /// <summary>
        /// startWaitingReconnection defaults to false. SomePlayerLeftRoom does not pass it.
        /// </summary>
        protected virtual void PlayerLeftRoomMessageReceivedUiUpdate(OnlinePlayer player, bool amINewRoomMaster, bool startWaitingReconnection = false)
        {
            EnqueueUiAction(() => UiThreadPlayerLeftRoom(player, amINewRoomMaster, startWaitingReconnection));
        }

        protected virtual void UiThreadPlayerLeftRoom(OnlinePlayer player, bool amINewRoomMaster, bool startWaitingReconnection)
        {
            RunUiAction(() => OnlineUiManager.PlayerLeftRoomUiUpdate(player, amINewRoomMaster));
        }

        protected virtual void PlayerEnteredInGameRoomUiUpdate(string gameRoomName, bool startsDirectly, bool movedToCloneRoom = false)
        {
            StartupPerformanceTracker.Mark("match_room_join_ui_action_queued");
            EnqueueUiAction(() => OnlineUiManager.PlayerEnteredInGameRoom(gameRoomName, startsDirectly, movedToCloneRoom));
        }

        protected virtual void PlayerLeftGameRoomUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.PlayerLeftGameRoom());
        }

        protected virtual void AcceptSpectateMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.AcceptSpectateUiUpdate());
        }

        protected virtual void SpecCurrentWordMessageReceivedUiUpdate(string playerId)
        {
            EnqueueUiAction(() => OnlineUiManager.SpecCurrentWordMessageReceived(playerId));
        }

        protected virtual void TchatMessageReceivedUiUpdate(TchatMessage message)
        {
            EnqueueUiAction(() => OnlineUiManager.TchatMessageReceived(message));
        }

        protected virtual void TchatBackupReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.TchatBackupReceived());
        }

        protected virtual void PersistentGamePlayersInfosMessageReceivedUiUpdate(string forfeitedPlayerId, bool resetScores)
        {
            EnqueueUiAction(() => OnlineUiManager.PersistentGamePlayersInfosMessageReceived(forfeitedPlayerId, resetScores));
        }

        protected virtual void JoinBackupGameFailedMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.JoinBackupGameFailedMessageReceived(errorMessage));
        }

        protected virtual void JoinBackupGameSuccessedMessageReceivedUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.JoinBackupGameSuccessedMessageReceived());
        }

        protected virtual void BackupGameErrorMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.BackupGameProblemMessageReceived(errorMessage));
        }

        protected virtual void StartGameProblemMessageReceivedUiUpdate(string errorMessage)
        {
            EnqueueUiAction(() => OnlineUiManager.StartGameProblemMessageReceived(errorMessage));
        }

        protected virtual void MaintenanceStateChangeMessageReceivedUiUpdate(bool isRennetoServerInMaintenance)
        {
            EnqueueUiAction(() => OnlineUiManager.MaintenanceStateChangeMessageReceived(isRennetoServerInMaintenance));
        }

        protected virtual void ServerUpdateMessageReceivedUiUpdate(int timeDelayMs)
        {
            // Uses CommonUiManager as a type, not the instance OnlineUiManager used by the other
            // hooks.
            EnqueueUiAction(() => CommonUiManager.ServerUpdateMessageReceived(timeDelayMs));
        }

        /// <summary>
        /// Turns the echoed KEEP_ALIVE into latency. Example: sent with time 10000 and handled at
        /// tick 10042 gives 42 ms. When the connector is a server checker, the reply only marks the
        /// transport check as passed. A payload of any other type throws.
        /// </summary>
        protected virtual void KeepAliveMessageReceived(Message message)
        {
            if (message.Payload is LatencyPayload latencyPayload)
            {
                if (Connector.IsServerChecker)
                {
                    ServerCheckerManager.ServerCheckerTransportCheckSucceeded();
                }
                else
                {
                    // The cast to int truncates. Both values come from the same tick clock, so the
                    // difference does not depend on wall-clock time.
                    var latencyMs = (int)(StopwatchUtils.CurrentTickTimeMillis() - latencyPayload.TimeMs);
                    EnqueueUiAction(() => OnlineUiManager.LatencyUpdated(latencyMs));
                }
            }
            else
            {
                throw new Exception("Bad LatencyPayload");
            }
        }

        /// <summary>
        /// The server announces a new game: all game state is reset before the UI is told.
        /// </summary>
        protected void NewGameStarting()
        {
            ResetGame();
            NewGameStartingUiUpdate();
        }

        protected virtual void NewGameStartingUiUpdate()
        {
            EnqueueUiAction(() => OnlineUiManager.NewGameStartingReceived());
        }

        /// <summary>
        /// Clears spectator infos, player infos, the round number (to 0, so IsGameInProgress
        /// becomes false) and round results. Room membership and chat are kept. The player-time
        /// reset runs through RunUiAction, not the queue.
        /// </summary>
        protected virtual void ResetGame()
        {
            ResetSpecPlayersInfo();
            ResetPersistentGamePlayersInfos();

            lock (GameStateChangeLock)
            {
                ResetGameState(0);
            }

            lock (RoundsResults)
            {
                RoundsResults.Clear();
            }

            RunUiAction(() => OnlineUiManager.ResetPlayerTime());
        }

        private void ResetPersistentGamePlayersInfos()
        {
            lock (PersistentGamePlayersInfos)
            {
                PersistentGamePlayersInfos.Clear();
            }
        }

        /// <summary>
        /// The payload is converted by the subclass and replaces Settings wholesale under
        /// OnlineSettingsLock. The UI action is queued while the lock is held.
        /// </summary>
        protected void OnlineSettingsRetrieved(Message message)
        {
            if (message.Payload is Sp settingsPayload)
            {
                lock (OnlineSettingsLock)
                {
                    var settings = GetSettingsFromSettingsPayload(settingsPayload);

                    this.Settings = settings;

                    OnlineSettingsMessageReceivedUiUpdate();
                }
            }
            else
            {
                var typeNamespaces = typeof(Sp).ToString().Split('.');

                throw new Exception("Bad " + typeNamespaces[typeNamespaces.Length - 1]);
            }
        }

        /// <summary>
        /// Uses the subclass overload that reads a Gsp, not the three-argument overload below.
        /// </summary>
        private void GameSettingsRetrieved(Message message)
        {
            if (message.Payload is Gsp gameSettingsPayload)
            {
                lock (GameSettingsLock)
                {
                    UpdateGameSettings(gameSettingsPayload);

                    GameSettingsMessageReceivedUiUpdate();
                }
            }
            else
            {
                var typeNamespaces = typeof(Gsp).ToString().Split('.');

                throw new Exception("Bad " + typeNamespaces[typeNamespaces.Length - 1]);
            }
        }

        /// <summary>
        /// The three values are assigned one after another without a lock, so a reader on another
        /// thread can see a mix of old and new values.
        /// </summary>
        protected void UpdateGameSettings(GameSettings gameSettings, bool isJokerGame, int odsNum)
        {
            this.GameSettings = gameSettings;
            this.IsJokerGame = isJokerGame;
            this.OdsNum = odsNum;
        }

        /// <summary>
        /// Runs when the read loop fails. The base handling runs first. shouldTryToDisconnect is
        /// computed before TryDisconnectFromOnlineServer, so it reflects the state at the time of
        /// the error. Because the disconnect call is the left operand of &amp;&amp;, it runs in
        /// every case, and the UI is told only if the disconnect succeeded and the client was
        /// connected or connecting.
        /// </summary>
        protected override void ErrorWhileListeningMessages(Socket socket)
        {
            base.ErrorWhileListeningMessages(socket);

            // NB : Si le client est en mode online ET est déjà connecté au serveur OU est en train de se connecter au serveur :
            // - Il est possible que la déconnexion ait un impact UI
            // - Il est aussi possible que sa déconnexion n'ait pas été faite pour lui (si besoin)
            bool isOnlineClientTryingToConnect = (object)Connector.OnlineClient == this && Connector.IsTryingToConnectToServer;

            bool shouldTryToDisconnect = IsConnected(PlayerId) || isOnlineClientTryingToConnect;
            if (Connector.TryDisconnectFromOnlineServer(this, out long disconnectedSessionVersion) && shouldTryToDisconnect)
            {
                ClientErrorWhileListeningMessagesUiUpdate(disconnectedSessionVersion);
            }
        }

        protected virtual void ClientErrorWhileListeningMessagesUiUpdate(long disconnectedSessionVersion)
        {
            // Manual teardown suppresses the disconnection UI, so closing a client on purpose does
            // not show an error.
            if (!IsBeingManuallyDestructed)
            {
                Connector.EnqueueOnlineDisconnectionUiUpdate(disconnectedSessionVersion);
            }
        }

        /// <summary>
        /// The round number is captured before any send, so the UI gets the round that just ended.
        /// The end flag is set once per round. If the UI had already signalled readiness, the ready
        /// message leaves at this point.
        /// </summary>
        protected void RoundEndedMessageReceived()
        {
            int endedRoundNum = CurrentPlayedRoundNum;

            if (!EndRoundInfoReceived)
            {
                EndRoundInfoReceived = true;

                TrySendReadyForNextRoundMessage();
            }

            RoundEndedMessageReceivedUiUpdate(endedRoundNum);
        }

        protected virtual void RoundEndedMessageReceivedUiUpdate(int currentRoundNum)
        {
            EnqueueUiAction(() => OnlineUiManager.RoundEndedMessageReceived(true, currentRoundNum));
        }

        protected virtual void CancelPreviousRoundMessageReceivedUiUpdate(Rr cancelledRoundResult)
        {
            EnqueueUiAction(() => OnlineUiManager.CancelPreviousRoundMessageReceived(cancelledRoundResult));
        }

        /// <summary>
        /// Whichever of the two signals comes second sends the message. Example: the UI becomes
        /// ready first (nothing is sent), then the round-end message arrives and sends
        /// READY_FOR_NEXT_ROUND.
        /// </summary>
        protected virtual void TrySendReadyForNextRoundMessage()
        {
            if (UiReadyForNextRound && EndRoundInfoReceived)
            {
                PlayerReadyForNextRound();
            }
        }

        //////////////////////
        /// Request Sender ///
        //////////////////////
        // NB: les méthodes ci-dessous sont regroupées par priorités d'action en remontant dans le flow ; dans l'ordre :
        // send trying to connect
        // send ready
        // send start game
        // send game / time settings
        // send read for next round messages
        // send keep alive message

        public void SendTryConnectAsPlayer(string firstName = null, string lastName = null, bool forceConnection = false)
        {
            // Connects under this client's own id. The private overload takes the id explicitly.
            SendTryConnectAsPlayer(PlayerId, firstName, lastName, forceConnection);
        }

        /// <summary>
        /// Uses the same KEEP_ALIVE format as the loop, so its reply goes through
        /// KeepAliveMessageReceived.
        /// </summary>
        public void SendServerHealthCheck()
        {
            var message = new Message(MessageType.KEEP_ALIVE, PlayerId, new LatencyPayload(StopwatchUtils.CurrentTickTimeMillis()));

            AddMessageToQueue(message);
        }

        private void SendTryConnectAsPlayer(string playerId, string firstName = null, string lastName = null, bool forceConnection = false)
        {
            // Bots and local clients send a null token.
            string firebaseToken = OnlineBotHelper.IsBot(playerId) || IsLocal ? null : Connector.FirebaseToken;

            Utils.Pair<string, int> matchIdNotificationInfo = PlatformDependant.Get().MatchIdNotificationInfo;
            // The pending notification id is attached only when it belongs to the player
            // connecting. Example: a pair for another id gives null.
            int? matchIdNotification = matchIdNotificationInfo != null && matchIdNotificationInfo.first.Equals(playerId) ? matchIdNotificationInfo.second : null;

            Message message;
            // The not-licencie payload is chosen only when both names are given. Passing just one
            // falls back to the licencie message.
            if (firstName != null && lastName != null)
            {
                var connectAsNotLicenciePayload = new ConnectAsNotLicenciePayload("2.8", PlatformDependant.Get().UniqueId, firebaseToken, forceConnection, firstName, lastName, matchIdNotification, true)
                {
                    SupportsTchatUpdates = true
                };
                message = new Message(MessageType.TRY_CONNECT_AS_NOT_LICENCIE, playerId, connectAsNotLicenciePayload);
            }
            else
            {
                var connectAsLicenciePayload = new ConnectAsLicenciePayload("2.8", PlatformDependant.Get().UniqueId, firebaseToken, forceConnection, matchIdNotification, true)
                {
                    SupportsTchatUpdates = true
                };
                message = new Message(MessageType.TRY_CONNECT_AS_LICENCIE, playerId, connectAsLicenciePayload);
            }
            AddMessageToQueue(message);
        }

        public virtual void SendReadyToStartGame(HandLetters chosenHandLetters = null)
        {
            var message = new Message(MessageType.PLAYER_READY_TO_START_GAME, PlayerId, GameRoomIdPayload.Build(GameRoomId));

            AddMessageToQueue(message);
        }

        public void TrySendNotReadyToStartGame()
        {
            // Sent only before a game starts and while this player is READY_TO_PLAY.
            if (IsReadyToStartNewGame)
            {
                var message = new Message(MessageType.PLAYER_NOT_READY_TO_START_GAME, PlayerId, GameRoomIdPayload.Build(GameRoomId));

                AddMessageToQueue(message);
            }
        }

        public void SendTimeModified(int seconds)
        {
            var message = new Message(MessageType.MODIFY_PLAYER_TIME, PlayerId, new ModifyPlayerTimePayload(GameRoomId, PlayerId, seconds));

            AddMessageToQueue(message);
        }

        /// <summary>
        /// The single exit point for outgoing messages. A local client posts the CloneMessage
        /// result to the dispatcher, and the server is looked up again when the action runs. When
        /// no local server exists, the message is dropped without error. Non-local clients enqueue
        /// on the socket under the default server id.
        /// </summary>
        protected void AddMessageToQueue(Message message)
        {
            if (IsLocal)
            {
                if (LocalDstServer != null)
                {
                    var cloned = CloneMessage(message, PayloadHelper);
                    LocalDispatcher.Add(() => LocalDstServer?.LocalMessageReceived(cloned));
                }
            }
            else
            {
                AddMessageToQueue(Socket, message, DEFAULT_SERVER_ID);
            }
        }

        /// <summary>
        /// Virtual so subclasses can route local messages to another server.
        /// </summary>
        protected virtual TalreLia.connection.clientserver.IServer LocalDstServer => Connector.LocalServer;

        public virtual void PlayerReadyForNextRound()
        {
            // Spectators and players waiting for a new game do not take part in the round
            // handshake.
            if (!IsSpectatingOrWaitingForNewGame)
            {
                var message = new Message(MessageType.READY_FOR_NEXT_ROUND, PlayerId, new RoundNumPayload(GameRoomId, CurrentPlayedRoundNum));
                AddMessageToQueue(message);
            }
        }

        public void DeclineInvitation(string inviterPlayerId)
        {
            var message = new Message(MessageType.DECLINE_INVITATION, PlayerId, PlayerIdPayload.Build(inviterPlayerId));

            AddMessageToQueue(message);
        }

        public void AcceptInvitation(OnlinePlayer inviterPlayer)
        {
            // The cast to Op throws InvalidCastException when the inviter is some other
            // OnlinePlayer type.
            var message = new Message(MessageType.ACCEPT_INVITATION, PlayerId, CreateOnlinePlayerPayload((Op)inviterPlayer));

            AddMessageToQueue(message);
        }

        public void SubscribeToRoomsListUpdate()
        {
            var message = new Message(MessageType.SUBSCRIBE_TO_ROOMS_LIST_UPDATE, PlayerId, null);

            AddMessageToQueue(message);
        }

        public void UnsubscribeFromRoomsListUpdate()
        {
            var message = new Message(MessageType.UNSUBSCRIBE_FROM_ROOMS_LIST_UPDATE, PlayerId, null);

            AddMessageToQueue(message);
        }

        public void SubscribeToRoomPlayerInfosListUpdate()
        {
            var message = new Message(MessageType.SUBSCRIBE_TO_ROOM_PLAYER_INFOS_LIST_UPDATE, PlayerId, null);

            AddMessageToQueue(message);
        }
        
        public void UnsubscribeFromRoomPlayerInfosListUpdate()
        {
            var message = new Message(MessageType.UNSUBSCRIBE_FROM_ROOM_PLAYER_INFOS_LIST_UPDATE, PlayerId, null);

            AddMessageToQueue(message);
        }

        public void TryJoinRoom(string roomId, bool asSpectator)
        {
            var message = new Message(MessageType.TRY_JOIN_ROOM, PlayerId, new TryJoinRoomPayload(roomId, asSpectator));

            AddMessageToQueue(message);
        }

        /// Getters ///
        public virtual Color GetPlayerColor(string playerId)
        {
            // Lookup order: the game's player infos, then the room, then a gray fallback for
            // unknown ids or null colors.
            Color? playerColor = null;

            if (PersistentGamePlayersInfos.TryGetValue(playerId, out var infos))
            {
                playerColor = infos.Color;
            }
            else if (GameRoomPlayers.TryGetValue(playerId, out var player))
            {
                playerColor = player.Color;
            }

            return playerColor ?? Colors.DisabledGrayColor;
        }

        /// <summary>
        /// Uses the indexer, so it throws when this player is not in the room. IsInTeam and
        /// TryJoinTeam read it.
        /// </summary>
        public string CurrentTeamId => GameRoomPlayers[PlayerId].TeamId;

        /// <summary>
        /// Example: during round 4, history goes up to round 3. With no game (0) this gives -1.
        /// </summary>
        public int MaxHistoryRoundNumToDisplay => CurrentPlayedRoundNum - 1;

        public bool AreThereDisconnectedPlayers => DisconnectedPlayersId.Any();

        /// <summary>
        /// Built from PersistentGamePlayersInfos, so only players of the current game count, not
        /// room members who never started.
        /// </summary>
        public List<string> DisconnectedPlayersId =>
            PersistentGamePlayersInfos.Values
                .Where(playerInfo => playerInfo.PlayerGameState == PlayerGameState.LEFT_ROOM)
                .Select(playerInfo => playerInfo.Id).ToList();

        /// <summary>
        /// Checks room members first, then the game's player infos, always excluding this client.
        /// </summary>
        public bool IsAgainstBot => GameRoomPlayers.Values.Any(player => !player.PlayerId.Equals(PlayerId) && OnlineBotHelper.IsBot(player.PlayerId)) || PersistentGamePlayersInfos.Values.Any(player => !player.Id.Equals(PlayerId) && player.Player.IsBot);
        /// <summary>
        /// Same two sources as IsAgainstBot: the first bot found among room players, else the first
        /// among player infos, else null.
        /// </summary>
        public string BotOpponent => GameRoomPlayers.Values.Any(player => !player.PlayerId.Equals(PlayerId) && OnlineBotHelper.IsBot(player.PlayerId)) ? GameRoomPlayers.Values.Where(player => !player.PlayerId.Equals(PlayerId) && OnlineBotHelper.IsBot(player.PlayerId)).Select(player => player.PlayerId).First() : PersistentGamePlayersInfos.Values.Any(player => !player.Id.Equals(PlayerId) && player.Player.IsBot) ? PersistentGamePlayersInfos.Values.Where(player => !player.Id.Equals(PlayerId) && player.Player.IsBot).Select(player => player.Id).First() : null;
        /// <summary>
        /// In the player-info branch, virtual players are excluded along with bots and this client.
        /// </summary>
        public bool IsAgainstNotLicencie => GameRoomPlayers.Values.Any(player => !player.PlayerId.Equals(PlayerId) && !OnlineBotHelper.IsBot(player.PlayerId) && !OnlinePlayer.IsPlayerLicencie(player.PlayerId)) || PersistentGamePlayersInfos.Values.Any(player => !player.IsVirtualPlayer && !player.Id.Equals(PlayerId) && !player.Player.IsBot && player.Player.IsNotLicencie);

        public virtual string WindowTitleMatchText => !IsInRoom ? "" : "Match " + GameRoomName;

        /////////////////
        /// Additions ///
        /////////////////

        public void SetUiReadyForNextRound()
        {
            // Marks the UI side of the handshake. The message leaves now only if the round-end
            // information has already arrived.
            UiReadyForNextRound = true;
            TrySendReadyForNextRoundMessage();
        }

        /// <summary>
        /// Spectators and waiting players never block readiness. An empty room, or a room where
        /// only this client is present and includingMe is false, returns true.
        /// </summary>
        public bool IsEveryoneReadyToStart(bool includingMe)
        {
            bool ready = true;

            // Check si le joueur courant est bien prêt
            foreach (var player in GameRoomPlayers.Values)
            {
                if (includingMe || !player.PlayerId.Equals(PlayerId))
                {
                    if (player.State != PlayerState.READY_TO_PLAY && !player.IsSpectatingOrWaitingForNewGame)
                    {
                        ready = false;
                        break;
                    }
                }
            }

            return ready;
        }

        /// <summary>
        /// Lookup order: the game's player infos first, then connected players. Returns null when
        /// the id is in neither.
        /// </summary>
        public virtual Op GetOnlinePlayerFromId(string playerId)
        {
            if (PersistentGamePlayersInfos.TryGetValue(playerId, out var info))
            {
                return info.Player;
            }

            if (!IsConnected(playerId))
            {
                return null;
            }

            return ConnectedPlayers[playerId];
        }

        /// <summary>
        /// Lists team "1" then team "2" by display name, one per indented line. This client's own
        /// name is wrapped in "//" and an empty team gets the "&amp;&amp;" placeholder line.
        /// Players with no team or another team id are left out. Example: with only this client in
        /// team 1, the blue section shows its name between the markers and the red section shows
        /// the placeholder.
        /// </summary>
        public string GetTeamsInfoText()
        {
            var playerIdsBlue = new List<string>();
            var playerIdsRed = new List<string>();
            foreach (var player in GameRoomPlayers.Values)
            {
                if (player.TeamId != null)
                {
                    if (player.TeamId.Equals("1"))
                    {
                        playerIdsBlue.Add(player.PlayerId);
                    }
                    else if (player.TeamId.Equals("2"))
                    {
                        playerIdsRed.Add(player.PlayerId);
                    }
                }
            }

            string res = "Équipe bleue :";
            if (playerIdsBlue.Any())
            {
                foreach (var playerId in playerIdsBlue)
                {
                    var equals = PlayerId.Equals(playerId);
                    res += "\n    " + (equals ? "//" : "") + (GetOnlinePlayerFromId(playerId).CompleteName) + (equals ? "//" : "");
                }
            }
            else
            {
                res += "\n    " + "&&Aucun(e) joueur(se)&&";
            }

            res += "\nÉquipe rouge :";
            if (playerIdsRed.Any())
            {
                foreach (var playerId in playerIdsRed)
                {
                    var equals = PlayerId.Equals(playerId);
                    res += "\n    " + (equals ? "//" : "") + (GetOnlinePlayerFromId(playerId).CompleteName) + (equals ? "//" : "");
                }
            }
            else
            {
                res += "\n    " + "&&Aucun(e) joueur(se)&&";
            }

            return res;
        }

        public void TrySendGameEnded()
        {
            // Spectators and waiting players do not report a game end.
            if (!IsSpectatingOrWaitingForNewGame)
            {
                var message = new Message(MessageType.PLAYER_ENDED_GAME, PlayerId, GameRoomIdPayload.Build(GameRoomId));

                AddMessageToQueue(message);
            }
        }

        /// <summary>
        /// Clears local game state before asking the server to leave. GameRoomPlayers, GameRoomId
        /// and GameRoomName are kept here, so the message below still carries the room id. RoomLeft
        /// clears them once the server replies.
        /// </summary>
        public virtual void LeaveGameRoom()
        {
            RunUiAction(() => OnlineUiManager.ResetPlayerTime());
            ResetSpecPlayersInfo();
            ResetPersistentGamePlayersInfos();
            ResetTchatMessages();

            lock (GameStateChangeLock)
            {
                // NB : aucun impact serveur ; juste pour rendre le current game round num cohérent sur UN client
                ResetGameState(0);
            }

            var message = new Message(MessageType.LEAVE_GAME_ROOM, PlayerId, GameRoomIdPayload.Build(GameRoomId));

            AddMessageToQueue(message);
        }

        // OnlineSettings settings : réference à un élément de type Os de l'OnlineSettings locaux
        public void BroadcastSettings(OnlineGameSettings settings)
        {
            // The cast throws InvalidCastException when the settings are not an Ogs.
            BroadcastSettings((Ogs)settings);
        }

        private void BroadcastSettings(Ogs settings)
        {
            var message = new Message(GetSettingsMessageType(), PlayerId, CreateSettingsPayload(settings));

            AddMessageToQueue(message);
        }

        /// <summary>
        /// Virtual so subclasses can send settings under another message type.
        /// </summary>
        protected virtual MessageType GetSettingsMessageType()
        {
            return MessageType.SETTINGS;
        }

        public void BroadcastGameSettings(GameSettings gameSettings, bool isJokerGame, int odsNum)
        {
            var message = new Message(MessageType.GAME_SETTINGS, PlayerId, CreateGameSettingsPayload(gameSettings, isJokerGame, odsNum));

            AddMessageToQueue(message);
        }

        public void TryJoinTeam(string teamId)
        {
            // Asking to join the team the player is already in sends nothing.
            if (CurrentTeamId == null || !CurrentTeamId.Equals(teamId))
            {
                var message = new Message(MessageType.JOIN_TEAM, PlayerId, new TeamPayload(GameRoomId, teamId));

                AddMessageToQueue(message);
            }
        }

        public void TryBroadcastTchatMessage(string message)
        {
            if (IsInRoom)
            {
                // The sender is resolved through GetOnlinePlayerFromId and is null if this
                // client's id is not known there.
                var payload = new TchatMessagePayload(GameRoomId, GetOnlinePlayerFromId(PlayerId), message);

                var messageToSend = new Message(MessageType.TCHAT_MESSAGE, PlayerId, payload);

                AddMessageToQueue(messageToSend);
            }
        }

        public virtual void TrySendSpecCurrentWord(OnlineWord word, SquareMove currentSquare)
        {
            // Word updates are sent only by active players, and only when at least one room member
            // is spectating or waiting.
            if (!IsSpectatingOrWaitingForNewGame && AreThereSpectators)
            {
                var message = new Message(MessageType.SPEC_CURRENT_WORD_UPDATE, PlayerId, new CurrentWordUpdatePayload(GameRoomId, CurrentPlayedRoundNum, word, currentSquare, PlayerId));

                AddMessageToQueue(message);
            }
        }

        private bool AreThereSpectators => GameRoomPlayers.Values.Any(player => player.IsSpectatingOrWaitingForNewGame);

        /// <summary>
        /// Lists players in the READY_TO_PLAY or NOT_READY states, in dictionary order. Spectators,
        /// waiting players and other states are left out.
        /// </summary>
        public IEnumerable<OnlinePlayer> SpectatablePlayers
        {
            get
            {
                List<OnlinePlayer> players = new List<OnlinePlayer>();

                foreach (var gameRoomPlayer in GameRoomPlayers.Values)
                {
                    if (gameRoomPlayer.IsReadyToPlay || gameRoomPlayer.IsNotReady)
                    {
                        players.Add(GetOnlinePlayerFromId(gameRoomPlayer.PlayerId));
                    }
                }

                return players;
            }
        }

        public bool IsPlayerInRoom(string playerId)
        {
            return GameRoomPlayers.ContainsKey(playerId);
        }

        public void TrySwitchSpectate(bool askConfirmation)
        {
            // The message type is decided when Action runs, not when TrySwitchSpectate is called.
            // When it runs after a confirmation modal, it uses the spectating state at that later
            // moment.
            void Action()
            {
                var message = new Message(IsSpectating ? MessageType.STOP_SPECTATE : MessageType.START_SPECTATE, PlayerId, GameRoomIdPayload.Build(GameRoomId));

                AddMessageToQueue(message);
            }

            // The checks are ordered: a full player side blocks a spectator from returning, a full
            // spectator side blocks a player from leaving, and a confirmation is asked only for an
            // active player mid-game. In every other case the request is sent at once.
            if (IsSpectating && IsGameRoomFullOfPlayers)
            {
                const string titleMessage = "Vous ne pouvez pas jouer car il y a déjà le nombre maximum de personnes en jeu dans la partie.";
                const bool displayOk = true;
                const bool displayCancel = false;
                const bool preventsOtherActions = false;
                const string infosText = null;

                ModalsManagerLocator.Get().DisplayAskModal(titleMessage, displayOk, displayCancel, preventsOtherActions, infosText);
            }
            else if (!IsSpectating && IsGameRoomFullOfSpecs)
            {
                const string titleMessage = "Vous ne pouvez pas passer en observation car il y a déjà le nombre maximum de personnes en observation dans la partie.";
                const bool displayOk = true;
                const bool displayCancel = false;
                const bool preventsOtherActions = false;
                const string infosText = null;

                ModalsManagerLocator.Get().DisplayAskModal(titleMessage, displayOk, displayCancel, preventsOtherActions, infosText);
            }
            else if (askConfirmation && IsGameInProgress && !IsSpectating && !IsWaitingForNewGame)
            {
                const string titleMessage = "Passer en observation";
                // The warning text is chosen when this client is the only player who is neither
                // spectating nor waiting.
                string contentText = IsLastActivePlayer ? "Vous êtes la dernière personne active de la partie.\n" + "Si vous passez en observation, une nouvelle partie sera lancée.\n" + "Voulez-vous continuer ?" : "Voulez-vous passer en observation ?";
                const string submitText = "Continuer";
                const System.Action discardAction = null;
                const bool displayOk = true;
                const bool displayCancel = true;
                const bool preventsOtherActions = false;
                const string infosText = null;

                ModalsManagerLocator.Get().DisplayAskModal(titleMessage, contentText, null, submitText, discardAction, Action, displayOk, displayCancel, preventsOtherActions, infosText);
            }
            else
            {
                Action();
            }
        }

        /// <summary>
        /// True when every other room member is spectating or waiting, including when this client
        /// is alone.
        /// </summary>
        public bool IsLastActivePlayer => GameRoomPlayers.All(player => player.Key.Equals(PlayerId) || player.Value.IsSpectatingOrWaitingForNewGame);

        /// <summary>
        /// All on an empty room returns true.
        /// </summary>
        public bool AreOnlySpectators => GameRoomPlayers.All(player => player.Value.IsSpectating);

        #region Spectate

        public string SpecFollowedPlayerId { get; set; }

        public BaseSpecPlayerInfo GetSpecPlayerInfo(string playerId)
        {
            // Null ids and unknown ids both give null, without creating an entry.
            var specPlayerInfo = playerId != null && SpecPlayersInfo.ContainsKey(playerId) ? SpecPlayersInfo[playerId] : null;

            return specPlayerInfo;
        }

        public BaseSpecPlayerInfo SpecFollowedPlayerInfo => GetSpecPlayerInfo(SpecFollowedPlayerId);

        public bool IsSpecFollowedPlayer(string playerId)
        {
            return SpecFollowedPlayerId != null && SpecFollowedPlayerId.Equals(playerId);
        }

        #endregion

        /// <summary>
        /// Casts all generic inputs to this client's types. Cast with ToList evaluates at once, so
        /// a non-Op entry throws here before any message is built.
        /// </summary>
        public virtual void AskCreateRoom(string roomName, GameSettings gameSettings, bool isJokerGame, TimeSettings timeSettings, ChronoOptions chronoOptions, int odsNum, OnlineGameSettings settings, IEnumerable<IOnlinePlayer> playerToInviteIds, int botLevel = 0, bool isDelayedGame = false)
        {
            var playerToInviteTypedIds = playerToInviteIds.Cast<Op>().ToList();

            var message = new Message(GetCreateRoomMessageType(isDelayedGame), PlayerId, CreateCreateRoomPayload(roomName, gameSettings, isJokerGame, (Ts)timeSettings, chronoOptions, odsNum, (Ogs)settings, playerToInviteTypedIds, botLevel, isDelayedGame));

            AddMessageToQueue(message);
        }

        /// <summary>
        /// The base version ignores isDelayedGame. Subclasses can pick another type.
        /// </summary>
        protected virtual MessageType GetCreateRoomMessageType(bool isDelayedGame)
        {
            return MessageType.CREATE_ROOM;
        }

        /// <summary>
        /// The message type depends on isDg, and the match id goes out in a MatchIdPayload.
        /// </summary>
        public void JoinBackupGame(int matchId, bool isDg)
        {
            var message = new Message(isDg ? MessageType.JOIN_BACKUP_DG_GAME : MessageType.JOIN_BACKUP_GAME, PlayerId, new MatchIdPayload(matchId));

            StartupPerformanceTracker.Mark("match_retrieval_request_queued");

            AddMessageToQueue(message);
        }

        /// <summary>
        /// Only "1" and "2" have names. Any other id goes through AssertTool.NotImplemented and
        /// returns null.
        /// </summary>
        public string GetTeamName(string teamId)
        {
            switch (teamId)
            {
                case "1": return "Bleu";
                case "2": return "Rouge";
                default:
                    AssertTool.NotImplemented();
                    return null;
            }
        }

        /// <summary>
        /// Matches by teamId.Equals on each member's TeamId, so members without a team are never
        /// returned.
        /// </summary>
        public IEnumerable<string> GetTeamPlayerIds(string teamId)
        {
            IList<string> players = new List<string> { };

            foreach (var entry in GameRoomPlayers)
            {
                if (teamId.Equals(entry.Value.TeamId))
                {
                    players.Add(entry.Key);
                }
            }

            return players;
        }

        public bool IsPlayerPlaying(string playerId)
        {
            // Players not in the current game's infos count as not playing.
            return PersistentGamePlayersInfos.ContainsKey(playerId) && PersistentGamePlayersInfos[playerId].IsPlaying;
        }

        public bool IsPlayerSpectating(string playerId)
        {
            return GameRoomPlayers.ContainsKey(playerId) && GameRoomPlayers[playerId].IsSpectating;
        }

        public BaseRoundResult GetRoundResults(int roundNum)
        {
            // Returns null when the round has no stored result.
            return RoundsResults.GetValueOrDefault(roundNum);
        }

        public void BroadcastTimeSettings(TimeSettings timeSettings, ChronoOptions chronoOptions)
        {
            var message = new Message(MessageType.TIME_SETTINGS, PlayerId, CreateTimeSettingsPayload((Ts)timeSettings, chronoOptions));

            AddMessageToQueue(message);
        }

        public void SendPauseGame()
        {
            var message = new Message(MessageType.PAUSE_GAME, PlayerId, GameRoomIdPayload.Build(GameRoomId));

            AddMessageToQueue(message);
        }

        public void SendResumeGame()
        {
            var message = new Message(MessageType.RESUME_GAME, PlayerId, GameRoomIdPayload.Build(GameRoomId));

            AddMessageToQueue(message);
        }

        /// <summary>
        /// The base version asserts that it is never called.
        /// </summary>
        public virtual void RetrieveRanking(bool isTopRanking)
        {
            AssertTool.ShouldNotBeCalled();
            // Implemented in MonoClassicOnlinePlayer
        }

        public OnlinePlayer GetGenericOnlinePlayerFromId(string playerId)
        {
            return GetOnlinePlayerFromId(playerId);
        }

        public virtual void StoreLastReadTchatTimestamp()
        {
            // Implemented in MonoClassicOnlinePlayer
        }

        /// <summary>
        /// The base version returns null.
        /// </summary>
        public virtual DateTime? GetLastReadTchatTimestamp()
        {
            // Implemented in MonoClassicOnlinePlayer
            return default;
        }
        #endregion
    }
}
