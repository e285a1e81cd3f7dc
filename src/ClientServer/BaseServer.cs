/*
 * Runs the TCP game server: it accepts player sockets, checks each connection request against the
 * licensed-player lookup and an optional whitelist file, keeps connected players and game rooms in
 * concurrent dictionaries, and routes each incoming message to room, invitation or settings
 * handling. A connection request goes from MessageReceived through TryConnectAsLicencie and
 * RetrieveLicensedPlayerAsync to RetrievePlayerSuccess or RetrievePlayerFailure. When a licence
 * number is not found, a licences database update runs and the request is retried. Per-socket
 * dictionaries carry the flags of a connection request from its first message until the player is
 * registered or the request ends. Changes to players and rooms end with RoomsListUpdated and
 * RoomPlayerInfosUpdated pushes to subscribed players. Destroy stops networking first, then
 * flushes room backups within a time limit, and only then deletes the rooms and closes the player
 * sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Tools;
using Utils;

namespace ClientServer
{
    /// <summary>
    /// Shared server core for the concrete servers. Derived classes supply, through the abstract
    /// members, room creation, player instantiation, payload building and settings conversion. This
    /// class owns connection handling, room bookkeeping and shutdown. As a MessagesHandler it
    /// overrides the base queueing and send hooks and calls the base shutdown draining.
    /// </summary>
    public abstract class BaseServer<Gr, Gs, Bwup, Crp, Sp, Gsp, Op> : MessagesHandler, TalreLia.connection.clientserver.IServer 
        where Gr : IGameRoom 
        where Gs : Game.OnlineGameSettings 
        where Bwup : BestWordPayload 
        where Crp : CreateRoomPayload<Op> 
        where Sp : SettingsPayload
        where Gsp : GameSettingsPayload
        where Op : OnlinePlayer
    {
        /// <summary>
        /// Set only by TriggerServerUpdateShutdown. FinishShutdownAsync reads it to decide whether
        /// rooms get PrepareRoomsForServerUpdateShutdown before backups are flushed.
        /// </summary>
        private bool IsUpdateShutdown { get; set; }
        /// <summary>
        /// Stays 0 in local mode, because the constructor assigns it only when isLocal is false.
        /// </summary>
        public int Port { get; }
        /// <summary>
        /// Null until StartOnlineServer succeeds, and reset to null when binding fails. A non-null
        /// value therefore also blocks a second start.
        /// </summary>
        private Socket ServerSocket { get; set; }
        /// <summary>
        /// While true, socket errors raised as the listener closes are logged as a normal stop
        /// instead of tearing the server down, and StartOnlineServer refuses to run.
        /// </summary>
        public bool IsBeingManuallyDestructed { get; set; }
        /// <summary>
        /// 0 until Destroy runs, then 1. It is read and written only under DestroyLock, so the
        /// shutdown sequence starts once.
        /// </summary>
        private int IsDestroyStarted;
        /// <summary>
        /// A 5,000 ms limit used in two places: the backup flush in FlushBackupOperationsAsync and
        /// each licensed-player lookup in RetrieveLicensedPlayerAsync.
        /// </summary>
        const int BackupShutdownFlushTimeoutMs = 5_000;
        private readonly object DestroyLock = new object();

        /// <summary>
        /// Completed by default. Destroy replaces it with the task of FinishShutdownAsync so
        /// callers can await the whole shutdown.
        /// </summary>
        public Task ShutdownTask { get; private set; } = Task.CompletedTask;

        public bool IsMatchEnabled { get; set; }
        public bool IsRankedMatchEnabled { get; set; }
        public bool IsRennetoServerInMaintenance { get; set; }
        public DateTime? RennetoServerMaintenanceStartTime { get; set; }
        /// <summary>
        /// True from the moment a licences database update is requested until its end callback or a
        /// failure path clears it. A connection attempt that misses a player while it is true waits
        /// for a retry instead of starting a second update.
        /// </summary>
        private bool UpdatingLicenciesDatabase { get; set; }

        /// <summary>
        /// Per-socket timing records. BeginPlayerConnectionPerformance creates one when a
        /// connection request arrives, and CompletePlayerConnectionPerformance removes it when that
        /// request reaches its outcome.
        /// </summary>
        private readonly ConcurrentDictionary<Socket, PlayerConnectionPerformance> PlayerConnectionPerformances =
            new ConcurrentDictionary<Socket, PlayerConnectionPerformance>();
        /// <summary>
        /// Holds a positive notification match id sent with a connection request. It is stored per
        /// socket before the player exists, taken (removed) in RetrievePlayerSuccess, and dropped
        /// when the request ends any other way.
        /// </summary>
        private readonly ConcurrentDictionary<Socket, int> PendingNotificationMatchIds =
            new ConcurrentDictionary<Socket, int>();
        /// <summary>
        /// Holds each request's tchat-update flag, true or false, from the request until the player
        /// is registered.
        /// </summary>
        private readonly ConcurrentDictionary<Socket, bool> TchatUpdateSupportedClients =
            new ConcurrentDictionary<Socket, bool>();
        /// <summary>
        /// Only sockets whose request declared support get an entry here. A missing entry reads as
        /// false when taken.
        /// </summary>
        private readonly ConcurrentDictionary<Socket, bool> DgListUpdateSupportedClients =
            new ConcurrentDictionary<Socket, bool>();
        /// <summary>
        /// Dialog id that lets LicensedPlayersDatabaseStalled find a stall modal already on screen
        /// and avoid opening a second one.
        /// </summary>
        private const string LicenciesDatabaseStallModalId = "server_licencies_database_stall";

        /// <summary>
        /// Timing record for one connection attempt. It holds an eight-character id cut from a new
        /// GUID and a stopwatch started on creation, and it is marked at each named step of the
        /// request.
        /// </summary>
        private sealed class PlayerConnectionPerformance
        {
            private readonly string connectionId = Guid.NewGuid().ToString("N").Substring(0, 8);
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public void Mark(string step)
            {
            }
        }
        /// <summary>
        /// At most four licensed-player lookups run at once. Another request waits up to one second
        /// in RetrieveLicensedPlayerAsync and receives PLAYER_CONNECTION_KO if no slot frees in
        /// that time.
        /// </summary>
        private readonly SemaphoreSlim LicensedPlayerLookupGate = new SemaphoreSlim(4, 4);
        /// <summary>
        /// Guards the check-then-start of a licences database update, so two concurrent misses
        /// cannot both see UpdatingLicenciesDatabase as false and start two updates.
        /// </summary>
        private readonly object LicenciesDatabaseUpdateLock = new object();
        /// <summary>
        /// Operation id of the stall currently reported, or -1 when there is none. It is swapped
        /// with Interlocked, so only the first stall raises an alert and only that stall's own
        /// recovery clears it.
        /// </summary>
        private long ActiveLicensedPlayersDatabaseStallOperationId = -1;

        /**************************************/
        /*      Server Connection Cache       */
        /**************************************/

        protected ConcurrentDictionary<string, ServerPlayerInfo<Op>> ServerConnectedPlayers { get; }
        /************************************/
        /*           Game Room List           */
        /************************************/

        protected ConcurrentDictionary<string, Gr> GameRooms { get; }
        protected object RetrievePlayerInfoLock { get; } = new object();
        protected object LastConnectionTimestampLock { get; } = new object();
        /// <summary>
        /// Volatile, so a change made through SetWhitelistEnabled is seen by the connection threads
        /// that read it in RetrievePlayerSuccess.
        /// </summary>
        private volatile bool IsWhitelistEnabled = false;
        public abstract bool EnableRennetoServerBackup { get; }

        public bool IsSocketNotNull => ServerSocket != null;

        /// <summary>
        /// Creates the empty player, room and bot dictionaries before starting the local
        /// dispatcher, so locally dispatched work can already find bot clients. The maintenance
        /// start time always begins as null.
        /// </summary>
        protected BaseServer(Managers.UiManager.CommonUiManager onlineUiManager,
            int port,
            PayloadHelper payloadHelper,
            bool isLocal,
            bool isMatchEnabled,
            bool isRankedMatchEnabled,
            bool isRennetoServerInMaintenance,
            bool isWhitelistEnabled = false)
            : base(onlineUiManager, payloadHelper, isLocal)
        {
            ServerConnectedPlayers = new ConcurrentDictionary<string, ServerPlayerInfo<Op>>();
            GameRooms = new ConcurrentDictionary<string, Gr>();
            BotClients = new ConcurrentDictionary<string, IBotClient>();

            IsMatchEnabled = isMatchEnabled;
            IsRankedMatchEnabled = isRankedMatchEnabled;
            IsRennetoServerInMaintenance = isRennetoServerInMaintenance;
            RennetoServerMaintenanceStartTime = null;
            IsWhitelistEnabled = isWhitelistEnabled;

            if (!isLocal)
            {
                Port = port;
            }

            // Started last, once every dictionary it may reach exists.
            StartLocalDispatch();
        }

        public void SetWhitelistEnabled(bool isWhitelistEnabled)
        {
            IsWhitelistEnabled = isWhitelistEnabled;
        }

        protected abstract List<string> GetBaseRoomNames { get; }

        protected abstract void TryMakeBotJoin(Managers.UiManager.CommonUiManager onlineUiManager, int botLevel);

        protected abstract string RoomCreationFailureMessage { get; }

        protected abstract Utils.VocLevel GetVocLevel(Gsp gameSettingsPayload);


        /************************************/
        /*          Bot integration         */
        /************************************/
        protected abstract RoomPlayerInfo InstantiateRoomPlayerInfo(OnlinePlayer player, string roomId, string roomName, bool isPlayingGame, bool isRoomPublic, bool isRoomFullOfPlayers, bool isRoomFullOfSpecs, IEnumerable<string> persistentGamePlayerIds, bool isDelayedGame);

        protected abstract void TimeSettingsReceived(Message message);
        protected abstract Gs GetSettingsFromSettingsPayload(Sp settingsPayload);

        protected abstract Gr CreateGameRoom(Crp createRoomPayload, string roomName);

        protected abstract void TryConnectPlayer(Socket srcSocket, Op player, string licenseNumber, string liveMatchInProgressRoomId, int? pendingNotificationMatchId, bool supportsDgListUpdate);

        protected abstract Op InstantiateLicenciePlayer(Game.TournamentPlayer player);
        protected abstract Op InstantiateNotLicenciePlayer(string playerId, string firstName, string lastName);

        protected abstract Op InstantiateBotPlayer(string botId);
        protected abstract Op InstantiateUnidentifiedLocalPlayer();

        protected abstract Payload CreateRoomPlayerInfosPayload(List<RoomPlayerInfo> roomPlayerInfos);

        public bool TryInitializeOnlineServerCache()
        {
            return true;
        }

        /// <summary>
        /// Returns false, with no side effects, when the server is being destroyed or already has a
        /// socket. Otherwise it binds an IPv4 TCP socket on every local address at Port and hands
        /// listening to a thread-pool task, so the call returns before any client connects.
        /// </summary>
        public bool StartOnlineServer()
        {
            if (IsBeingManuallyDestructed || ServerSocket != null)
            {
                return false;
            }

            try
            {
                /* IPv4 */
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                ServerSocket.Bind(new IPEndPoint(IPAddress.Any, Port));

                // Listen and the accept loop run in StartListeningIncomingConnections. Their
                // errors are handled on that task and are never reflected in this method's return
                // value.
                Task.Run(StartListeningIncomingConnections);

                Logger.Log("LICENCIES CACHE | state=server-ready");
                return true;
            }
            catch (Exception e)
            {
                // Closing and clearing the half-built socket lets a later StartOnlineServer call
                // try again, since a non-null ServerSocket makes it return false.
                ServerSocket?.Close();
                ServerSocket = null;
                Logger.Log("Problem while starting server: " + e);
                return false;
            }
        }

        /// <summary>
        /// Reports a licences database stall at most once at a time, because the compare-exchange
        /// stores the stall id only when the field holds -1. Example: stall 7 moves the field from
        /// -1 to 7 and shows the modal. Stall 8, arriving before 7 recovers, finds 7 and returns
        /// silently.
        /// </summary>
        private void LicensedPlayersDatabaseStalled(Tools.DatabaseTool.LicensedPlayersDatabaseStallInfo stallInfo)
        {
            if (Interlocked.CompareExchange(ref ActiveLicensedPlayersDatabaseStallOperationId, stallInfo.OperationId, -1) != -1)
            {
                return;
            }

            Logger.LogWarning($"LICENCIES DB | state=server-alert | id={stallInfo.OperationId} | operation={stallInfo.OperationName} | phase={stallInfo.Phase} | detected_at={stallInfo.DetectedAt:dd/MM/yyyy HH:mm:ss}");

            // The modal is built on the UI queue. The FindDialogById check there prevents a
            // duplicate when an earlier alert is still on screen after its stall was cleared.
            EnqueueUiAction(() =>
            {
                if (Modal.ModalsManager.FindDialogById(LicenciesDatabaseStallModalId) != null)
                {
                    return;
                }

                string detectedAt = stallInfo.DetectedAt.ToString("dd/MM/yyyy HH:mm:ss");
                Modal.ModalsManager.StaticDisplayAskModal(
                    "Base des licencié(e)s indisponible",
                    $"Un accès à licencies.db est bloqué depuis {detectedAt}.\n\nLe cache des licencié(e)s reste utilisé : les connexions et les parties déjà connues continuent de fonctionner. Les détails nécessaires au diagnostic sont dans le fichier log.",
                    null,
                    true,
                    displayCrossToQuit: false,
                    modalId: LicenciesDatabaseStallModalId);
            });
        }

        /// <summary>
        /// Clears the active stall only when the recovered operation is the one recorded. Recovery
        /// of stall 8 while 7 is active leaves 7 in place and logs nothing. The modal shown for the
        /// stall is not closed here.
        /// </summary>
        private void LicensedPlayersDatabaseRecovered(Tools.DatabaseTool.LicensedPlayersDatabaseStallInfo stallInfo)
        {
            if (Interlocked.CompareExchange(ref ActiveLicensedPlayersDatabaseStallOperationId, -1, stallInfo.OperationId) != stallInfo.OperationId)
            {
                return;
            }

            Logger.Log($"LICENCIES DB | state=server-alert-recovered | id={stallInfo.OperationId} | operation={stallInfo.OperationName}");
        }

        /// <summary>
        /// Runs on the task started by StartOnlineServer, with a backlog of 10 pending connections.
        /// Each accepted socket is handed to StartListening for message reading, and the loop then
        /// blocks again in Accept.
        /// </summary>
        private void StartListeningIncomingConnections()
        {
            try
            {
                ServerSocket.Listen(10);

                try
                {
                    while (!IsNetworkShutdownRequested)
                    {
                        Logger.Log("Listening incoming connections...");

                        // Blocks until a client connects. When Destroy closes ServerSocket, this
                        // call throws, and because IsBeingManuallyDestructed is already set the
                        // catches below log it as a normal stop.
                        Socket acceptSocket = ServerSocket.Accept();
                        // A shutdown requested while Accept was blocked can still let one socket
                        // through. That socket is closed at once instead of being registered.
                        if (IsNetworkShutdownRequested)
                        {
                            DisconnectSocket(acceptSocket);
                            continue;
                        }

                        StartListening(acceptSocket);
                    }

                }
                catch (SocketException e) when (IsBeingManuallyDestructed && IsExpectedSocketCloseException(e))
                {
                    Logger.Log("Server listening stopped");
                }
                catch (ObjectDisposedException) when (IsBeingManuallyDestructed)
                {
                    Logger.Log("Server listening stopped");
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    // Any other failure of the accept loop tears the whole server down. This
                    // includes socket errors that happen when no manual destruction was requested.
                    Logger.Log("Server closed: " + e);
                    ErrorWhileListeningIncomingConnections();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Logger.Log("Problem while listening incoming connections: " + e);
            }
        }

        /// <summary>
        /// Error codes Accept can report when its socket is closed under it. Any other code counts
        /// as a real failure, even during destruction.
        /// </summary>
        private static bool IsExpectedSocketCloseException(SocketException e)
        {
            SocketError error = e.SocketErrorCode;
            return error == SocketError.Interrupted ||
                   error == SocketError.OperationAborted ||
                   error == SocketError.NotSocket;
        }

        /// <summary>
        /// Handles an unexpected end of the accept loop. It destroys the online server through the
        /// connector and, when nobody asked for the shutdown, reports the error to the UI through
        /// its queue.
        /// </summary>
        private void ErrorWhileListeningIncomingConnections()
        {
            Logger.Log("Destroying server after socket error");

            // Read before DestroyOnlineServer, so the UI decision reflects the state at the moment
            // of failure rather than anything the destruction sets.
            bool isBeingManuallyDestructed = IsBeingManuallyDestructed;
            ConnectorManager.Connector.DestroyOnlineServer();

            if (!isBeingManuallyDestructed)
            {
                EnqueueUiAction(() =>
                {
                    OnlineUiManager.ServerErrorWhileListeningIncomingConnections();
                });
            }
        }

        /// <summary>
        /// Logs traffic totals each day at 06:00 local time. The delay is the time left until the
        /// next 06:00. At 07:30 the target moves to the next day, giving 22.5 h = 81,000,000 ms; at
        /// 05:00 it is 1 h = 3,600,000 ms. The delay never exceeds about 86,400,000 ms, which fits
        /// in an int.
        /// </summary>
        private void ScheduleDataBytesLog(CancellationTokenSource token)
        {
            var now = DateTime.Now;
            var target = new DateTime(now.Year, now.Month, now.Day, 6, 0, 0, 0);
            if (now > target) target = target.AddDays(1);

            var timeSpan = target - DateTime.Now;

            // After each log the method schedules itself again, passing the same token to every
            // later delay.
            ThreadTool.Delay((int)(timeSpan.TotalMilliseconds), () => {
                LogDataBytes();
                ScheduleDataBytesLog(token);
            }, token);
        }

        /// <summary>
        /// Counts are divided by 1000, so 2,500,000 bytes sent is logged as 2500 ko.
        /// </summary>
        private void LogDataBytes()
        {
            Logger.Log("Total bytes sent : " + (TotalBytesSent / 1000) + " ko\n" + "Total bytes received : " + (TotalBytesReceived / 1000) + " ko");
        }

        /// <summary>
        /// Returns a base room name that no current room uses, or null when every name is taken.
        /// Example: base names A, B and C with one room named B leave A and C, and one of them is
        /// picked at random. CreateRoom turns a null result into RoomCreationFailureMessage.
        /// </summary>
        protected string PickRandomUnusedRoomName
        {
            get
            {
                List<string> usedRandomRoomNumbers = GetBaseRoomNames;

                foreach(Gr room in GameRooms.Values)
                {
                    // Remove deletes only the first equal entry and ignores names that are not in
                    // the base list, such as names chosen by players.
                    usedRandomRoomNumbers.Remove(room.RoomName);
                }
                if (!usedRandomRoomNumbers.Any())
                {
                    return null;
                }

                return usedRandomRoomNumbers[ThreadSafeRandom.GetInt(0, usedRandomRoomNumbers.Count - 1)];
            }
        }

        /// <summary>
        /// Stores the new state, then notifies every connected player. Ranked play is advertised
        /// only when it is enabled and the server is not in maintenance: ranked enabled with
        /// maintenance on sends ranked false.
        /// </summary>
        public virtual void MaintenanceStateChanged(bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance, DateTime? rennetoServerMaintenanceStartTime)
        {
            IsMatchEnabled = isMatchEnabled;
            IsRankedMatchEnabled = isRankedMatchEnabled;
            IsRennetoServerInMaintenance = isRennetoServerInMaintenance;
            RennetoServerMaintenanceStartTime = rennetoServerMaintenanceStartTime;

            bool isMaintenanceRanked = IsRankedMatchEnabled && !IsRennetoServerInMaintenance;
            // Players are grouped by adjourned room id, and each group gets one payload naming its
            // room. Outside maintenance every key is null, so all players share one payload. The
            // default GetMaintenanceAdjournedRoomId returns null, which also yields a single
            // group.
            var connectedPlayerIdsByAdjournedRoomId = ServerConnectedPlayers.Values
                .Select(playerInfo => playerInfo.Player.Id)
                .GroupBy(playerId => isRennetoServerInMaintenance ? GetMaintenanceAdjournedRoomId(playerId) : null);

            foreach (var connectedPlayerIds in connectedPlayerIdsByAdjournedRoomId)
            {
                var payload = new MaintenanceStateChangePayload(isMatchEnabled, isMaintenanceRanked, isRennetoServerInMaintenance)
                {
                    AdjournedRoomId = connectedPlayerIds.Key
                };
                Message message = new Message(MessageType.MAINTENANCE, Id, payload);
                TrySendMessage(message, connectedPlayerIds);
            }
        }

        protected virtual string GetMaintenanceAdjournedRoomId(string playerId)
        {
            return null;
        }

        /// <summary>
        /// Applies a settings change to the room named in the payload, passing the sender id to
        /// TryUpdateSettings. A missing room throws, and the exception propagates out of
        /// MessageReceived.
        /// </summary>
        protected void SettingsMessageReceived(string senderId, Sp settingsPayload)
        {
            string gameRoomId = settingsPayload.GameRoomId;

            if (GameRooms.TryGetValue(gameRoomId, out Gr gameRoom))
            {
                gameRoom.TryUpdateSettings(this, senderId, GetSettingsFromSettingsPayload(settingsPayload));
            }
            else
            {
                throw new Exception("GameRooms should contain gameRoomId");
            }
        }

        // If givenRoomName is not given: Pick next available Random Room to be created
        // If givenRoomName is given: Check whether or not room exists
        private string GetRoomName(string givenRoomName, int botLevel)
        {
            // Bot level 0 means a player room. Any other level takes the bot room name from
            // OnlineBotHelper and ignores the given name.
            string roomName = botLevel == 0
                ? givenRoomName ?? PickRandomUnusedRoomName
                : OnlineBotHelper.GetBotRoomName(IsLocal, botLevel);

            return roomName;
        }

        /// <summary>
        /// Routes outgoing messages. Bot destinations, and in local mode every other destination,
        /// are delivered in-process through LocalDispatcher; remote players go through the base
        /// socket queue. A bot id with no registered client matches neither branch, so the message
        /// is not sent.
        /// </summary>
        protected override void AddMessageToQueue(Socket socket, Message message, string dstId)
        {
            if (OnlineBotHelper.IsBot(dstId))
            {
                if (BotClients.TryGetValue(dstId, out IBotClient botClient))
                {
                    // CloneMessage runs when the dispatched action executes, not when the action
                    // is queued, and each delivery makes its own call.
                    LocalDispatcher.Add(() => botClient?.LocalMessageReceived(CloneMessage(message, PayloadHelper)));
                    return;
                }
            }
            else
            {
                if (IsLocal)
                {
                    LocalDispatcher.Add(() => ConnectorManager.Connector.LocalClient?.LocalMessageReceived(CloneMessage(message, PayloadHelper)));
                    return;
                }

                base.AddMessageToQueue(socket, message, dstId);
            }
        }

        /// <summary>
        /// Refreshes the activity time that HandleInactivityRecurrently compares against. A player
        /// who is not connected is ignored.
        /// </summary>
        public void UpdateLastActivityTime(string playerId)
        {
            if (IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<Op> playerInfo))
            {
                playerInfo.LastActivityTime = StopwatchUtils.CurrentTickTimeMillis();
            }
        }

        protected ConcurrentDictionary<string, IBotClient> BotClients { get; }

        public virtual void InitOnlineBots() { }

        /// <summary>
        /// Destroys the bot before removing its entry. An unknown id does nothing.
        /// </summary>
        public void DestroyBot(string botId)
        {
            if (BotClients.TryGetValue(botId, out var botClient))
            {
                botClient.Destroy();
                BotClients.TryRemove(botId, out var _);
            }
        }

        /// <summary>
        /// Starts the daily traffic log. The token given here is reused by every later scheduling
        /// of it.
        /// </summary>
        public virtual void Init(CancellationTokenSource scheduleTasksCancellationToken)
        {
            ScheduleDataBytesLog(scheduleTasksCancellationToken);
        }

        /// <summary>
        /// Every 15 minutes, sends DISCONNECT_FOR_INACTIVITY to each human player whose last
        /// activity is older than TimeTool.HourToMs(2), then schedules the next pass. Bots are
        /// skipped. The player entry stays in ServerConnectedPlayers here; only the message is
        /// sent.
        /// </summary>
        private void HandleInactivityRecurrently()
        { // Pas besoin de plus, l'activité sera prise en compte à l'échange de messages venant des joueurs
            foreach(KeyValuePair<string, ServerPlayerInfo<Op>> kvp in ServerConnectedPlayers)
            {
                if(!(kvp.Value.Player.IsBot) && StopwatchUtils.CurrentTickTimeMillis() > kvp.Value.LastActivityTime + TimeTool.HourToMs(2)) // temps de réflexion évalué à 2h, inverifiable donc pas d'autres moyen pour detecter un pb
                {
                    DisconnectForInactivity(kvp.Key);
                }
            }

            ThreadTool.Delay(TimeTool.MinToMs(15), HandleInactivityRecurrently); // Verifier l'inactivé tous les 15 min
        }

        private void DisconnectForInactivity(string playerId)
        {
            Message message = new Message(MessageType.DISCONNECT_FOR_INACTIVITY, Id, null);
            TrySendMessage(playerId, message);
        }

        /// <summary>
        /// Starts the update countdown. Every connected player is first told that 1,800,000 (180 *
        /// 10000) is left. A second notice at 1,500,000 announces the remaining 300,000, and the
        /// server shuts down at 1,800,000. The start tick lets ComputeServerUpdateLeftTime tell
        /// players who connect later how much time remains.
        /// </summary>
        public void TriggerServerUpdate()
        {
            ServerUpdateProcedureStartTime = StopwatchUtils.CurrentTickTimeMillis();
            SendServerUpdateTimeMessage(180 * 10000);
            ThreadTool.Delay(150 * 10000, TriggerServerUpdateLastAdvise);
            ThreadTool.Delay(180 * 10000, TriggerServerUpdateShutdown);
        }

        private long ServerUpdateProcedureStartTime { get; set; }

        /// <summary>
        /// Remaining countdown in the tick clock's millisecond units, or 0 before any update
        /// starts. Example: a countdown started at 10,000,000 with the clock now at 10,600,000
        /// gives 10,000,000 + 1,800,000 - 10,600,000 = 1,200,000.
        /// </summary>
        public int ComputeServerUpdateLeftTime()
        {
            return ServerUpdateProcedureStartTime <= 0 ? 0 : (int)(ServerUpdateProcedureStartTime + (180 * 10000) - StopwatchUtils.CurrentTickTimeMillis());
        }
        public bool IsUpdateProcedureStarted => ServerUpdateProcedureStartTime > 0;

        private void TriggerServerUpdateLastAdvise()
        {
            SendServerUpdateTimeMessage(30*10000);
        }

        /// <summary>
        /// Marks the shutdown as both an update shutdown and a manual one before destroying. The
        /// accept loop then treats its close errors as expected, and FinishShutdownAsync prepares
        /// rooms for the update. The modal is shown directly, while the button refresh goes through
        /// the UI queue.
        /// </summary>
        protected virtual void TriggerServerUpdateShutdown()
        {
            Logger.Log("Destroying server after update countdown");

            IsUpdateShutdown = true;
            IsBeingManuallyDestructed = true;
            ConnectorManager.Connector.DestroyOnlineServer();
            EnqueueUiAction(() => OnlineUiManager.UpdateServerButton());
            Modal.ModalsManager.StaticDisplayAskModal("Le serveur a été coupé afin d'effectuer la mise à jour.", true, false, false, null);
        }
        /// <summary>
        /// Hook called during shutdown, and only after an update countdown. It is empty by default.
        /// </summary>
        protected virtual void PrepareRoomsForServerUpdateShutdown()
        {
        }

        /// <summary>
        /// The player ids are copied to a list first, so the send loop works on a snapshot rather
        /// than the live dictionary.
        /// </summary>
        private void SendServerUpdateTimeMessage(int timeLeftMs)
        {
            Message message = new Message(MessageType.SERVER_UPDATE, Id, new ServerUpdatePayload(timeLeftMs));
            IEnumerable<string> connectedPlayerIds = ServerConnectedPlayers.Values.Select(playerInfo => playerInfo.Player.Id).ToList();

            TrySendMessage(message, connectedPlayerIds);
        }

        /************************************/
        /*       Game Room management       */
        /************************************/

        /// <summary>
        /// Create GameRoom and try adding first player
        /// </summary>
        /// <returns>Returns error message. Null if success</returns>
        protected string HandleGameRoomCreation(Gr gameRoom, ServerPlayerInfo<Op> playerInfo, bool moveToCloneRoom = false)
        {
            string errorMessage = null;
            try
            {
                // TryAdd fails when a room with the same RoomId already exists. The player then
                // gets the generic creation error and is added to no room.
                if (!GameRooms.TryAdd(gameRoom.RoomId, gameRoom))
                {
                    errorMessage = "Un problème est survenu lors de la création du match.";
                    Logger.Log("HandleGameRoomCreation ERROR: GameRoom was not added to GameRooms");
                }
            }
            catch (Exception e)
            {
                errorMessage = "Un problème est survenu lors de la création du match.";
                Logger.Log("HandleGameRoomCreation ERROR: " + e);
            }

            if (errorMessage == null)
            {

                // The creator joins as FIRST_PLAYER, and the error message from TryAddPlayer, if
                // any, becomes the method's result.
                errorMessage = gameRoom.TryAddPlayer(this, playerInfo.Player, Utils.JoiningRoomPlayerState.FIRST_PLAYER, moveToCloneRoom);
                // Only logs players found in two rooms at once; it changes nothing.
                CheckRoomsValidity();
                
                // Delayed games are kept out of the rooms list, so creating one does not trigger
                // the two list broadcasts.
                if (!gameRoom.IsDelayedGame)
                {
                    RoomsListUpdated();
                    RoomPlayerInfosUpdated();
                }
            }

            return errorMessage;
        }

        private void SendRoomCreationFailureMessage(string playerId, string errorMessage)
        {
            Message message = new Message(MessageType.ROOM_CREATION_FAILED, Id, ErrorMessagePayload.Build(errorMessage));
            TrySendMessage(playerId, message);
        }

        /************************************/
        /*         Game invitation          */
        /************************************/

        private void InviteToPlay(string inviterPlayerId, Op invitedPlayer) // Op et non pas OnlinePlayer à cause de l'héritage !!
        {
            // Nothing happens when the inviter is no longer connected. If the invited player is
            // offline or already in a room, the inviter receives INVITATION_FAILED with the
            // reason. Otherwise the invited player gets INVITE_TO_PLAY and the inviter gets
            // INVITATION_SENT.
            if (IsPlayerConnectedToServer(inviterPlayerId, out ServerPlayerInfo<Op> inviterPlayerInfo))
            {
                string invitationErrorMessage = null;
                if (!IsPlayerConnectedToServer(invitedPlayer.Id, out _))
                {
                    invitationErrorMessage = "La personne invitée s'est déconnectée du serveur.";
                }
                else if (IsInRoom(invitedPlayer.Id))
                {
                    invitationErrorMessage = "La personne invitée est déjà dans un match.";
                }

                if (invitationErrorMessage != null)
                {
                    SendCantBeInvitedMessage(inviterPlayerId, invitedPlayer, invitationErrorMessage);
                }
                else
                {
                    // CreateRoom invites only after the creator is in the new room. An inviter who
                    // is outside every room at this point makes this throw.
                    if (!IsInRoom(inviterPlayerId))
                    {
                        throw new Exception("Player should be in a room yet");
                    }
                    SendInvitationMessages(inviterPlayerInfo.Player, invitedPlayer.Id);
                }
            }
        }

        /// <summary>
        /// Sends the non-delayed rooms either to dstId alone or, when it is null, to every player
        /// subscribed to rooms-list updates. The transfers are built once and shared by all the
        /// sends.
        /// </summary>
        public void RoomsListUpdated(string dstId = null)
        {
            Logger.Log("Start rooms list update...");

            List<Gr> activeRooms = GameRooms.Values.Where(room => !room.IsDelayedGame).ToList();
            List<GameRoomTransfer> rooms = activeRooms.Select(room => room.CreateGameRoomTransfer(this)).ToList();

            IEnumerable<string> dstIds = dstId != null ? new List<string> { dstId } : GetRoomsListUpdateSubscribedPlayers;

            Logger.Log("Sending rooms list...");
            foreach (string playerId in dstIds)
            {
                SendRoomsList(playerId, rooms);
            }

            Logger.Log("Rooms list updated");
        }

        /// <summary>
        /// Builds one entry for each connected player, subscribed or not, describing the room that
        /// player is in. A player in no room gets null room fields and false flags. The same list
        /// goes to dstId alone or to every subscriber.
        /// </summary>
        public void RoomPlayerInfosUpdated(string dstId = null)
        {
            Logger.Log("Start room player infos update...");

            IEnumerable<string> dstIds = dstId != null ? new List<string> { dstId } : GetRoomPlayerInfosListUpdateSubscribedPlayers;

            List<RoomPlayerInfo> newRoomPlayerInfos = new List<RoomPlayerInfo>();
            foreach (ServerPlayerInfo<Op> connectedPlayerInfo in ServerConnectedPlayers.Values)
            {
                Gr room = GetRoom(connectedPlayerInfo.Player.Id);
                RoomPlayerInfo roomPlayerInfo = InstantiateRoomPlayerInfo(connectedPlayerInfo.Player, room?.RoomId, room?.RoomName, room?.IsGameInProgressAndNotEnded ?? false, room?.IsPublic ?? false, room?.IsRoomFullOfPlayers ?? false, room?.IsRoomFullOfSpecs ?? false, room?.PersistentGamePlayerIds, room?.IsDelayedGame ?? false);

                newRoomPlayerInfos.Add(roomPlayerInfo);
            }

            foreach (string playerId in dstIds)
            {
                SendRoomPlayerInfosList(playerId, newRoomPlayerInfos);
            }

            Logger.Log("Room player infos updated");
        }

        /// <summary>
        /// Lazy queries over the live dictionary, evaluated only when the send loop enumerates
        /// them.
        /// </summary>
        private IEnumerable<string> GetRoomsListUpdateSubscribedPlayers => ServerConnectedPlayers.Values.Where(playerInfo => playerInfo.IsSubscribedToRoomsListUpdate).Select(playerInfo => playerInfo.Player.Id);
        private IEnumerable<string> GetRoomPlayerInfosListUpdateSubscribedPlayers => ServerConnectedPlayers.Values.Where(playerInfo => playerInfo.IsSubscribedToRoomPlayerInfosListUpdate).Select(playerInfo => playerInfo.Player.Id);

        /// <summary>
        /// Diagnostic only. Each player id is recorded with the first room it appears in, and any
        /// later room holding the same id logs an error.
        /// </summary>
        private void CheckRoomsValidity()
        {
            Dictionary<string, string> playerLocations = new Dictionary<string, string>();
            foreach (Gr gameRoom in GameRooms.Values)
            {
                foreach (GameRoomPlayer player in gameRoom.Players.Values)
                {
                    string playerId = player.PlayerId;
                    if (playerLocations.ContainsKey(playerId))
                    {
                        Logger.LogError("CLASSIC ERROR | Player " + playerId + " is in two rooms: " + gameRoom.RoomId + " | " + playerLocations[playerId]);
                    }
                    else
                    {
                        playerLocations.Add(playerId, gameRoom.RoomId);
                    }
                }
            }
        }

        /// <summary>
        /// Compared by exact string equality, so a client sending 2.8.1 or 2.80 gets
        /// WRONG_ONLINE_MODE_VERSION carrying both versions.
        /// </summary>
        private string CurrentClientVersion = "2.8";

        /// <summary>
        /// Rejects a mismatched version and ends the request's timing record. Otherwise it starts
        /// the asynchronous licensed lookup and returns at once; the reply comes later from
        /// RetrievePlayerSuccess or RetrievePlayerFailure.
        /// </summary>
        private void TryConnectAsLicencie(Socket srcSocket, string playerId, ConnectAsLicenciePayload payload)
        {
            string payloadVersion = payload.Version;
            if (!payloadVersion.Equals(CurrentClientVersion))
            {
                var resp = new Message(MessageType.WRONG_ONLINE_MODE_VERSION, Id, new WrongVersionPayload(payloadVersion, CurrentClientVersion));
                SendMessage(srcSocket, resp, playerId, default(CancellationToken));
                CompletePlayerConnectionPerformance(srcSocket, "client_version_rejected");
                return;
            }
            string deviceId = payload.DeviceId;
            string firebaseToken = payload.FirebaseToken;
            Logger.Log("Trying to connect as licencie... (UpdatingLicenciesDatabase: " + UpdatingLicenciesDatabase + ")");
            RetrieveLicensedPlayerAsync(srcSocket, playerId, deviceId, firebaseToken, payload.ForceConnection);
        }

        /// <summary>
        /// Applies the same version check as the licensed path, then hands the names and tokens to
        /// the virtual overload.
        /// </summary>
        private void TryConnectAsNotLicencie(Socket srcSocket, string playerId, ConnectAsNotLicenciePayload payload)
        {
            string payloadVersion = payload.Version;
            if (!payloadVersion.Equals(CurrentClientVersion))
            {
                var resp = new Message(MessageType.WRONG_ONLINE_MODE_VERSION, Id, new WrongVersionPayload(payloadVersion, CurrentClientVersion));
                SendMessage(srcSocket, resp, playerId, default(CancellationToken));
                CompletePlayerConnectionPerformance(srcSocket, "client_version_rejected");
                return;
            }
            string deviceId = payload.DeviceId;
            string firebaseToken = payload.FirebaseToken;

            TryConnectAsNotLicencie(srcSocket, playerId, payload.FirstName, payload.LastName, deviceId, firebaseToken, payload.ForceConnection);
        }

        /// <summary>
        /// The default body only asserts through AssertTool.ShouldNotBeCalled; an override supplies
        /// the real handling.
        /// </summary>
        protected virtual void TryConnectAsNotLicencie(Socket srcSocket, string playerId, string firstName, string lastName, string deviceId, string firebaseToken, bool forceConnection = false)
        {
            AssertTool.ShouldNotBeCalled();
        }

        /// <summary>
        /// An async void method, so every failure has to be caught inside, and any exception sends
        /// PLAYER_CONNECTION_KO. It waits up to 1 s for a gate slot, then runs the lookup on the
        /// thread pool with a 5,000 ms limit. It answers success or failure, or, when the id is
        /// missing from an available database, starts or waits for a licences database update.
        /// </summary>
        private async void RetrieveLicensedPlayerAsync(Socket srcSocket, string playerId, string deviceId, string firebaseToken, bool forceConnection = false)
        {
            bool gateAcquired = false;
            // Cleared when the lookup times out. From then on the still-running lookup owns the
            // gate slot and releases it in its continuation, so releasing here as well would free
            // the slot twice.
            bool releaseGateInFinally = true;
            try
            {
                MarkPlayerConnectionPerformance(srcSocket, "licence_lookup_started");
                if (!await LicensedPlayerLookupGate.WaitAsync(1000))
                {
                    Logger.LogWarning("CLASSIC WARNING | Licensed-player lookup capacity is exhausted.");
                    MarkPlayerConnectionPerformance(srcSocket, "licence_lookup_capacity_exhausted");
                    RetrievePlayerFailure(srcSocket, playerId);
                    return;
                }
                gateAcquired = true;

                MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_started");
                // Runs the blocking lookup off the caller's thread. The local_player id skips the
                // database and counts as available.
                Task<LicensedPlayerLookupResult> playerLookupTask = Task.Run(() =>
                {
                    if ("local_player".Equals(playerId))
                    {
                        return new LicensedPlayerLookupResult(
                            InstantiateUnidentifiedLocalPlayer(),
                            true);
                    }

                    bool databaseAvailable = TryInstantiatePlayerFromId(
                        playerId,
                        out Op player,
                        null,
                        null,
                        true,
                        "player-authentication");
                    return new LicensedPlayerLookupResult(player, databaseAvailable);
                });
                // Races the lookup against 5,000 ms. If the delay finishes first, the request is
                // treated as timed out even though the lookup keeps running.
                Task completedTask = await Task.WhenAny(playerLookupTask, Task.Delay(BackupShutdownFlushTimeoutMs));
                if (completedTask != playerLookupTask)
                {
                    releaseGateInFinally = false;
                    // The continuation frees the slot only when the abandoned lookup finishes, so
                    // the gate keeps counting it and at most four lookups run at once, timed out
                    // or not.
                    playerLookupTask.ContinueWith((task) =>
                    {
                        LicensedPlayerLookupGate.Release();
                        Logger.LogWarning("CLASSIC WARNING | Licensed-player lookup completed after its timeout" +
                            (task.IsFaulted ? " (faulted: " + task.Exception?.GetBaseException().Message + ")" : "."));
                    }, TaskScheduler.Default);
                    Logger.LogWarning($"CLASSIC WARNING | Licensed-player lookup timed out after {BackupShutdownFlushTimeoutMs} ms.");
                    MarkPlayerConnectionPerformance(srcSocket, "licence_database_lookup_timed_out");
                    RetrievePlayerFailure(srcSocket, playerId);
                    return;
                }

                LicensedPlayerLookupResult lookup = await playerLookupTask;
                MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_completed");
                // DatabaseAvailable false means the lookup got no answer, which fails the request
                // at once. A null Player with DatabaseAvailable true means the id is not in the
                // database.
                if (!lookup.DatabaseAvailable)
                {
                    Logger.LogWarning("CLASSIC WARNING | Licensed-player lookup failed because the licencies cache is not available yet.");
                    MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_unavailable");
                    RetrievePlayerFailure(srcSocket, playerId);
                    return;
                }

                var player = lookup.Player;
                if (player != null)
                {
                    RetrievePlayerSuccess(srcSocket, player, deviceId, firebaseToken, forceConnection);
                    return;
                }

                // If an update is running, the request is retried later. Otherwise an update is
                // started; it sets UpdatingLicenciesDatabase synchronously before its first await.
                // The flag is therefore already true when this lock is released, and a concurrent
                // miss takes the retry branch.
                lock (LicenciesDatabaseUpdateLock)
                {
                    if (UpdatingLicenciesDatabase)
                    {
                        RetryConnectionAfterLicenciesDatabaseUpdate(srcSocket, playerId, deviceId, firebaseToken, forceConnection);
                        return;
                    }

                    MarkPlayerConnectionPerformance(srcSocket, "licence_database_update_requested");
                    BeginLicenciesDatabaseUpdate(srcSocket, playerId, deviceId, firebaseToken);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CLASSIC ERROR | Licensed-player lookup failed: " + e);
                MarkPlayerConnectionPerformance(srcSocket, "licence_database_lookup_failed");
                RetrievePlayerFailure(srcSocket, playerId);
            }
            finally
            {
                // Releases only a slot that this call acquired and still owns.
                if (gateAcquired && releaseGateInFinally)
                {
                    LicensedPlayerLookupGate.Release();
                }
            }
        }
        
        /// <summary>
        /// Synchronous form of the lookup, with the same local_player shortcut, availability check
        /// and update-or-retry decision. It has no gate and no timeout, so it blocks the caller's
        /// thread until the database answers.
        /// </summary>
        private void RetrieveLicensedPlayerFromServerCache(Socket srcSocket, string playerId, string deviceId, string firebaseToken, bool forceConnection)
        {
            try
            {
                MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_started");
                Op player;
                bool databaseAvailable;
                if ("local_player".Equals(playerId))
                {
                    player = InstantiateUnidentifiedLocalPlayer();
                    databaseAvailable = true;
                }
                else
                {
                    databaseAvailable = TryInstantiatePlayerFromId(playerId, out player, null, null, true, "player-authentication");
                }
                if (!databaseAvailable)
                {
                    Logger.LogWarning($"CLASSIC WARNING | Licensed-player lookup failed because the licencies cache is not available yet.");
                    MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_unavailable");
                    RetrievePlayerFailure(srcSocket, playerId);
                    return;
                }
                MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_completed");
                if (player != null)
                {
                    RetrievePlayerSuccess(srcSocket, player, deviceId, firebaseToken, forceConnection);
                    return;
                }

                lock (LicenciesDatabaseUpdateLock)
                {
                    if (UpdatingLicenciesDatabase)
                    {
                        RetryConnectionAfterLicenciesDatabaseUpdate(srcSocket, playerId, deviceId, firebaseToken, forceConnection);
                    }
                    else
                    {
                        MarkPlayerConnectionPerformance(srcSocket, "licence_database_update_requested");
                        BeginLicenciesDatabaseUpdate(srcSocket, playerId, deviceId, firebaseToken);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CLASSIC ERROR | Licensed-player cache lookup failed: " + e);
                MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_failed");
                RetrievePlayerFailure(srcSocket, playerId);
            }
        }

        /// <summary>
        /// Gives a running update 3,000 ms and then tries again. If the update is still running the
        /// request fails; otherwise the whole asynchronous lookup restarts, including a new wait
        /// for a gate slot.
        /// </summary>
        private void RetryConnectionAfterLicenciesDatabaseUpdate(Socket srcSocket, string playerId, string deviceId, string firebaseToken, bool forceConnection)
        {
            ThreadTool.Delay(3000,
                        () => {
                            Logger.Log($"Trying to connect as licencie delayed... (UpdatingLicenciesDatabase: {UpdatingLicenciesDatabase})");
                            if (UpdatingLicenciesDatabase)
                            {
                                RetrievePlayerFailure(srcSocket, playerId);
                            }
                            else
                            {
                                RetrieveLicensedPlayerAsync(srcSocket, playerId, deviceId, firebaseToken, forceConnection);
                            }
                        });
        }

        protected bool IsInRoom(string playerId)
        {
            return PlayerRoomsList(playerId).Any();
        }

        /// <summary>
        /// Returns the first room holding the player, or null if there is none. More than one match
        /// is logged as an error, and the first room in dictionary enumeration order is still
        /// returned.
        /// </summary>
        protected Gr GetRoom(string playerId)
        {
            List<Gr> playerRooms = PlayerRoomsList(playerId);
            if (playerRooms.Count > 1)
            {
                Logger.LogError("CLASSIC ERROR | Player " + playerId + " is in several rooms: " + string.Join(", ", playerRooms));
            }
            return playerRooms.Any() ? playerRooms[0] : default;
        }

        private string GetRoomId(string playerId)
        {
            List<Gr> playerRooms = PlayerRoomsList(playerId);
            if (playerRooms.Count > 1)
            {
                Logger.LogError("CLASSIC ERROR | Player " + playerId + " is in several rooms: " + string.Join(", ", playerRooms));
            }
            return playerRooms.Any() ? playerRooms[0].RoomId : null;
        }

        /// <summary>
        /// Scans every player of every room, so the cost grows with rooms times players. A room is
        /// added once for each matching player entry.
        /// </summary>
        private List<Gr> PlayerRoomsList(string playerId)
        {
            List<Gr> playerRooms = new List<Gr>();
            foreach (Gr room in GameRooms.Values)
            {
                foreach (GameRoomPlayer player in room.Players.Values)
                {
                    if (playerId.Equals(player.PlayerId))
                    {
                        playerRooms.Add(room);
                    }
                }
            }
            return playerRooms;
        }

        /// <summary>
        /// Registers a found player and starts their session. The whitelist check, duplicate check,
        /// forced takeover and insertion all happen under a lock on the ServerConnectedPlayers
        /// object, so two requests for the same id cannot both be added. Replies to rejected
        /// requests are sent after the lock is released.
        /// </summary>
        protected void RetrievePlayerSuccess(Socket srcSocket, Op player, string deviceId, string firebaseToken, bool forceConnection = false)
        {
            AssertTool.AssertNotNull(player);
            MarkPlayerConnectionPerformance(srcSocket, "player_retrieved");
            Logger.Log("Player retrieving success (player: " + player.Id + ")");
            bool isWhitelisted;
            bool playerAlreadyConnected;
            bool playerConnectionAdded = false;
            Logger.TryLogLockInfo("ServerConnectedPlayers 6", true);
            lock (ServerConnectedPlayers)
            {
                Logger.TryLogLockInfo("ServerConnectedPlayers 6", false);
                // With the whitelist disabled, every player passes and the file is not read.
                isWhitelisted = !IsWhitelistEnabled || IsLicenceNumberWhitelisted(player.Id);
                playerAlreadyConnected = false;
                if (isWhitelisted)
                {
                    playerAlreadyConnected = IsPlayerConnectedToServer(player.Id, out ServerPlayerInfo<Op> playerInfo);
                    Logger.Log("Player connection (alreadyConnected: " + playerAlreadyConnected + "/forceConnection: " + forceConnection + ")");
                    // A forced connection evicts the earlier session. Its socket is unregistered,
                    // which also removes the player from their rooms, and then closed before the
                    // new socket is registered.
                    if(playerAlreadyConnected && forceConnection)
                    {
                        Socket previousSrcSocket = playerInfo.Socket;
                        TryRemoveConnectedPlayer(previousSrcSocket);
                        DisconnectSocket(previousSrcSocket);
                        playerAlreadyConnected = false;
                    }
                    if (!playerAlreadyConnected)
                    {

                        // The flags stored at request time are taken (removed) here, so they apply
                        // only to this socket's registration.
                        ServerPlayerInfo<Op> newPlayerInfo = new ServerPlayerInfo<Op>(player, srcSocket)
                        {
                            SupportsTchatUpdates = TakeTchatUpdateSupport(srcSocket),
                            SupportsDgListUpdate = TakeDgListUpdateSupport(srcSocket)
                        };
                        // A failed TryAdd throws. In this class entries are added only here, under
                        // this lock, after checking that the id is absent.
                        playerConnectionAdded = ServerConnectedPlayers.TryAdd(player.Id, newPlayerInfo);
                        if(!playerConnectionAdded)
                        {
                            Logger.TryLogLockInfo("ServerConnectedPlayers 6-1", Logger.LockState.Release);
                            throw new Exception("Data was not added to ServerConnectedPlayers");
                        }
                        if (!player.IsBot)
                        {
                            // Bots are delivered through LocalDispatcher, so only human players
                            // get a send worker.
                            StartSending(player.Id);
                        }
                        // The id of any live room still counting the player is passed to
                        // TryConnectPlayer, together with the pending notification match id taken
                        // for this socket.
                        string liveMatchInProgressRoomId = GetLiveMatchInProgressRoomId(player.Id);
                        MarkPlayerConnectionPerformance(srcSocket, "delayed_games_retrieval_requested");
                        TryConnectPlayer(srcSocket, player, player.Id, liveMatchInProgressRoomId, TakePendingNotificationMatchId(srcSocket), newPlayerInfo.SupportsDgListUpdate);
                        if (!player.IsBot && !IsLocal)
                        {
                            NewPlayerConnected(player.Id);
                        }
                    }
                }
            }
            Logger.TryLogLockInfo("ServerConnectedPlayers 6-2", Logger.LockState.Release);

            // Rejections are answered on the requesting socket with SendMessage. TrySendMessage
            // routes by id, and for an already connected player it would reach the older socket
            // instead.
            if (!isWhitelisted)
            {
                string errorMessage = GetWhitelistErrorMessage(player.Id);
                var response = new Message(MessageType.NOT_WHITELISTED_PLAYER, Id, new NotWhitelistedPlayerPayload(player.Id, errorMessage));
                SendMessage(srcSocket, response, player.Id, default(CancellationToken));
                CompletePlayerConnectionPerformance(srcSocket, "player_not_whitelisted");
                return;
            }

            if (playerAlreadyConnected)
            {
                // Just returning player-info to the player trying recently connect to the player
                // This will allow him to retry its game
                var response = new Message(MessageType.ALREADY_CONNECTED_PLAYER, Id, PlayerIdPayload.Build(player.Id));
                SendMessage(srcSocket, response,player.Id, default(CancellationToken));
                CompletePlayerConnectionPerformance(srcSocket, "player_already_connected");
                return;
            }

            // Reached only if the locked section neither rejected nor added the player, which the
            // branches above rule out; this check guards that invariant.
            if (!playerConnectionAdded)
            {
                throw new Exception("Player connection was neither rejected nor added to ServerConnectedPlayers");
            }

            // Persisting the last connection time and updating the notification token both happen
            // outside the lock, after the player is registered.
            if (!player.IsBot && !IsLocal)
            {
                MarkPlayerConnectionPerformance(srcSocket, "last_connection_persistence_started");
                TryLogLastConnectionTimestamp(player.Id, player.LastName, player.FirstName);
                MarkPlayerConnectionPerformance(srcSocket, "last_connection_persistence_completed");
            }

            MarkPlayerConnectionPerformance(srcSocket, "notification_token_update_started");
            TryUpdateNotificationToken(player.Id, deviceId, firebaseToken, srcSocket);
            MarkPlayerConnectionPerformance(srcSocket, "notification_token_update_completed");
        }

        protected virtual void NewPlayerConnected(string playerId)
        {

        }

        /// <summary>
        /// Returns the id of the first non-delayed room whose game is running, not ended, and still
        /// lists the player among its persistent players, or null if there is none.
        /// </summary>
        private string GetLiveMatchInProgressRoomId(string playerId)
        {
            return GameRooms.Values
                .Where((room) =>
                {
                    var gameRoom = room; //visiblement pas de protection sur les variables de boucle (ça expliquait pq ça changeais lors de la boucle et pas ce que j'attendais)
                    return !gameRoom.IsDelayedGame && gameRoom.IsGameInProgressAndNotEnded && gameRoom.PersistentGamePlayerIds.Contains(playerId);
                })
                .Select((room) =>
                {
                    var gameRoom = room;
                    return gameRoom.RoomId;
                })
                .FirstOrDefault();
        }

        protected virtual void TryUpdateNotificationToken(string playerId, string deviceId, string token, Socket expectedSocket = null)
        {

        }

        /// <summary>
        /// Called by subclasses to accept a connection. The OK message is queued first; then the
        /// other players learn of the newcomer, activity is stamped and room-player infos are
        /// rebroadcast. During an update countdown the newcomer also gets the remaining time.
        /// Errors are logged and end the timing record instead of propagating.
        /// </summary>
        protected void ConnectPlayer(Socket srcSocket, Op player, string licenseNumber, Payload payload)
        {
            var response = new Message(MessageType.PLAYER_CONNECTION_OK, Id, payload);

            try
            {
                AddMessageToQueue(srcSocket, response, licenseNumber);
                MarkPlayerConnectionPerformance(srcSocket, "player_connection_ok_queued");
                BroadcastNewClientConnected(player);
                UpdateLastActivityTime(licenseNumber);
                RoomPlayerInfosUpdated();

                if (ServerUpdateProcedureStartTime > 0)
                {
                    Message message = new Message(MessageType.SERVER_UPDATE, Id, new ServerUpdatePayload(ComputeServerUpdateLeftTime()));
                    TrySendMessage(player.Id, message);
                }
            }
            catch (Exception e)
            {
                CompletePlayerConnectionPerformance(srcSocket, "player_connection_response_failed");
                Logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// Send hooks from the base class. Only PLAYER_CONNECTION_OK traffic is timed, and the
        /// completion or failure of that send closes the connection record.
        /// </summary>
        protected override void MessageSendWorkerStarted(Socket socket, Message message, string dstId)
        {
            if (message.MessageType == MessageType.PLAYER_CONNECTION_OK)
            {
                MarkPlayerConnectionPerformance(socket, "player_connection_send_worker_started");
            }
        }

        protected override void MessageSocketSendStarted(Socket socket, Message message, string dstId)
        {
            if (message.MessageType == MessageType.PLAYER_CONNECTION_OK)
            {
                MarkPlayerConnectionPerformance(socket, "player_connection_socket_send_started");
            }
        }

        protected override void MessageSocketSendCompleted(Socket socket, Message message, string dstId)
        {
            if (message.MessageType == MessageType.PLAYER_CONNECTION_OK)
            {
                CompletePlayerConnectionPerformance(socket, "player_connection_socket_send_completed");
            }
        }

        protected override void MessageSocketSendFailed(Socket socket, Message message, string dstId)
        {
            if (message.MessageType == MessageType.PLAYER_CONNECTION_OK)
            {
                CompletePlayerConnectionPerformance(socket, "player_connection_socket_send_failed");
            }
        }

        /// <summary>
        /// Nothing is timed in local mode, or for a socket whose record was never started or has
        /// already been completed.
        /// </summary>
        protected void MarkPlayerConnectionPerformance(Socket srcSocket, string step)
        {
            if (!IsLocal &&
                srcSocket != null &&
                PlayerConnectionPerformances.TryGetValue(srcSocket, out PlayerConnectionPerformance performance))
            {
                performance.Mark(step);
            }
        }

        /// <summary>
        /// Clears whatever an earlier request on the same socket left behind, so a repeated
        /// connection request starts with a fresh record and no stale flags. Both the cleanup and
        /// the new record happen only on a remote server.
        /// </summary>
        private void BeginPlayerConnectionPerformance(Socket srcSocket)
        {
            if (!IsLocal && srcSocket != null)
            {
                PlayerConnectionPerformances.TryRemove(srcSocket, out _);
                PendingNotificationMatchIds.TryRemove(srcSocket, out _);
                DgListUpdateSupportedClients.TryRemove(srcSocket, out _);
                TchatUpdateSupportedClients.TryRemove(srcSocket, out _);

                var performance = new PlayerConnectionPerformance();
                if (PlayerConnectionPerformances.TryAdd(srcSocket, performance))
                {
                    performance.Mark("request_received");
                }
            }
        }

        /// <summary>
        /// Ends a request. The stored flags and match id are dropped even when no record exists;
        /// then the record, if there is one, gets its final step and is removed.
        /// </summary>
        private void CompletePlayerConnectionPerformance(Socket srcSocket, string step)
        {
            if (srcSocket != null)
            {
                PendingNotificationMatchIds.TryRemove(srcSocket, out _);
                DgListUpdateSupportedClients.TryRemove(srcSocket, out _);
                TchatUpdateSupportedClients.TryRemove(srcSocket, out _);
            }

            if (srcSocket != null &&
                PlayerConnectionPerformances.TryRemove(srcSocket, out PlayerConnectionPerformance performance))
            {
                performance.Mark(step);
            }
        }

        /// <summary>
        /// Only positive ids are kept. Null, 0 or a negative value leaves any earlier entry
        /// untouched, and a second positive value overwrites the first.
        /// </summary>
        private void StorePendingNotificationMatchId(Socket srcSocket, int? matchId)
        {
            if (srcSocket != null && matchId is > 0)
            {
                PendingNotificationMatchIds.AddOrUpdate(
                    srcSocket,
                    matchId.Value,
                    (_, _) => matchId.Value);
            }
        }

        /// <summary>
        /// Reads and removes in one step, so the id reaches at most one connection.
        /// </summary>
        private int? TakePendingNotificationMatchId(Socket srcSocket)
        {
            return srcSocket != null && PendingNotificationMatchIds.TryRemove(srcSocket, out int matchId)
                ? matchId
                : (int?)null;
        }

        /// <summary>
        /// Stores false as well as true. TakeTchatUpdateSupport returns false both for a stored
        /// false and for a missing entry.
        /// </summary>
        private void StoreTchatUpdateSupport(Socket srcSocket, bool supportsTchatUpdates)
        {
            if (srcSocket != null)
            {
                TchatUpdateSupportedClients[srcSocket] = supportsTchatUpdates;
            }
        }

        private bool TakeTchatUpdateSupport(Socket srcSocket)
        {
            return srcSocket != null &&
                TchatUpdateSupportedClients.TryRemove(srcSocket, out bool supportsTchatUpdates) &&
                supportsTchatUpdates;
        }

        /// <summary>
        /// Only true is stored, because a missing entry already reads as false in
        /// TakeDgListUpdateSupport.
        /// </summary>
        private void StoreDgListUpdateSupport(Socket srcSocket, bool supportsDgListUpdate)
        {
            if (srcSocket != null && supportsDgListUpdate)
            {
                DgListUpdateSupportedClients.AddOrUpdate(srcSocket, true, (_, _) => true);
            }
        }

        private bool TakeDgListUpdateSupport(Socket srcSocket)
        {
            return srcSocket != null &&
                DgListUpdateSupportedClients.TryRemove(srcSocket, out bool supportsDgListUpdate) &&
                supportsDgListUpdate;
        }

        protected virtual void TryLogLastConnectionTimestamp(string playerId, string lastName, string firstName)
        {
        }

        /// <summary>
        /// Bots always pass. Each line of the file is cut at the first # and trimmed, then compared
        /// exactly, so the line "12345 # club" matches licence 12345. A missing file lets everyone
        /// in, while a read error returns false.
        /// </summary>
        private bool IsLicenceNumberWhitelisted(string playerLicenseNumber)
        {
            if (OnlineBotHelper.IsBot(playerLicenseNumber))
            {
                return true;
            }

            string whitelistPath = WhitelistFilePath;
            if (!FileTool.DoesFileExist(whitelistPath))
            {
                Logger.LogError("CLASSIC ERROR | Le fichier " + whitelistPath + " n'existe pas (connexion de " + playerLicenseNumber + ").");
                //fail open
                return true;
            }

            FileStream fileStream = null;
            StreamReader sr = null;
            try
            {
                fileStream = new FileStream(whitelistPath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fileStream);

                // Splitting on \n leaves a \r at the end of Windows-style lines; the Trim applied
                // to each line removes it.
                var whitelist = sr.ReadToEnd().Split('\n').ToList();

                foreach(string license in whitelist)
                {
                    string licenseInfo = license.Split('#')[0].Trim(); //le # marque le début d'un commentaire ne doivant pas être à avant traiter !
                    if(licenseInfo.Equals(playerLicenseNumber))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CLASSIC ERROR | " + e);
            }
            finally
            {
                // The stream and the reader are both closed, and a failure to close either one is
                // only logged.
                if (fileStream != null)
                {
                    try
                    {
                        fileStream.Close();
                    }
                    catch (IOException e)
                    {
                        Logger.Log(e.ToString());
                    }
                }

                if (sr != null)
                {
                    try
                    {
                        sr.Close();
                    }
                    catch (IOException e)
                    {
                        Logger.Log(e.ToString());
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The file sits in the application directory and is read again on every check, so edits
        /// take effect without a restart.
        /// </summary>
        private static string WhitelistFilePath => Path.Combine(BasePaths.AppDirectoryPath, "whitelist.txt");

        /// <summary>
        /// Uses the file's first line as the refusal text when that line contains //, with every //
        /// removed and the rest trimmed, so "// Accès fermé" becomes "Accès fermé". Otherwise, or
        /// when the file is missing or unreadable, the default message is kept.
        /// </summary>
        private string GetWhitelistErrorMessage(string playerLicenseNumber)
        {
            string errorMessage = "Vous n'êtes pas autorisé à jouer en ligne.";

            string whitelistPath = WhitelistFilePath;
            if (FileTool.DoesFileExist(whitelistPath))
            {
                FileStream fileStream = null;
                StreamReader sr = null;
                try
                {
                    fileStream = new FileStream(whitelistPath, FileMode.Open, FileAccess.Read);
                    sr = new StreamReader(fileStream);

                    var whitelist = sr.ReadToEnd().Split('\n').ToList();
                    if (whitelist.Any() && whitelist[0].Contains("//"))
                    {
                        errorMessage = whitelist[0].Replace("//", "").Trim();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("CLASSIC ERROR | " + e);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        try
                        {
                            fileStream.Close();
                        }
                        catch (IOException e)
                        {
                            Logger.Log(e.ToString());
                        }
                    }

                    if (sr != null)
                    {
                        try
                        {
                            sr.Close();
                        }
                        catch (IOException e)
                        {
                            Logger.Log(e.ToString());
                        }
                    }
                }
            }
            else
            {
                Logger.LogError("CLASSIC ERROR | " + "Le fichier " + whitelistPath + " n'existe pas (connexion de " + playerLicenseNumber + ").");
            }

            return errorMessage;
        }

        /// <summary>
        /// Answers PLAYER_CONNECTION_KO directly on the requesting socket, because the player is
        /// not registered, and closes the timing record.
        /// </summary>
        private void RetrievePlayerFailure(Socket srcSocket, string senderId)
        {
            var response = new Message(MessageType.PLAYER_CONNECTION_KO, Id, PlayerIdPayload.Build(senderId));
            SendMessage(srcSocket, response, senderId, default(CancellationToken));
            CompletePlayerConnectionPerformance(srcSocket, "player_retrieval_failed");
        }

        /// <summary>
        /// Separates an unavailable database (DatabaseAvailable false) from a missing player
        /// (Player null with DatabaseAvailable true).
        /// </summary>
        private sealed class LicensedPlayerLookupResult
        {
            public Op Player { get; }

            public bool DatabaseAvailable { get; }

            public LicensedPlayerLookupResult(Op player, bool databaseAvailable)
            {
                Player = player;
                DatabaseAvailable = databaseAvailable;
            }
        }

        /// <summary>
        /// Drops the availability flag, so a null result means either that the player was not found
        /// or that the database gave no answer.
        /// </summary>
        public Op InstantiatePlayerFromId(
            string playerId,
            string firstName = null,
            string lastName = null,
            bool excludePlayersWithExpiredLicense = true)
        {
            TryInstantiatePlayerFromId(
                playerId,
                out Op player,
                firstName,
                lastName,
                excludePlayersWithExpiredLicense);
            return player;
        }

        /// <summary>
        /// Returns false only when the licensed-player database gave no answer or threw. True with
        /// a null player means the id is in licensed form but not found. Bot ids (bot level above
        /// 0) and non-licensed ids are built without the database, and the names are used only for
        /// the non-licensed case.
        /// </summary>
        public bool TryInstantiatePlayerFromId(
            string playerId,
            out Op player,
            string firstName = null,
            string lastName = null,
            bool excludePlayersWithExpiredLicense = true,
            string licensedPlayersOperationName = "server-player-lookup")
        {
            player = default;
            if (OnlineBotHelper.GetBotLevel(playerId) > 0)
            {
                player = InstantiateBotPlayer(playerId);
                return true;
            }
            else if (!OnlinePlayer.IsPlayerLicencie(playerId))
            {
                player = InstantiateNotLicenciePlayer(playerId, firstName, lastName);
                return true;
            }
            else
            {
                try
                {
                    if (!Tools.DatabaseTool.TryGetCurrentlyLicensedPlayerFromLicenciesDatabase(
                        playerId,
                        out Game.TournamentPlayer tournamentPlayer,
                        excludePlayersWithExpiredLicense,
                        licensedPlayersOperationName))
                    {
                        return false;
                    }
                    // An answered lookup with no match still returns true, with a default player.
                    player = tournamentPlayer != null
                        ? InstantiateLicenciePlayer(tournamentPlayer)
                        : default;
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogError("CLASSIC ERROR | " + e);
                }
                return false;
            }
        }

        /// <summary>
        /// Update started by a player lookup miss; its logs label it player-not-found.
        /// </summary>
        private void BeginLicenciesDatabaseUpdate(Socket srcSocket, string playerId, string deviceId, string firebaseToken)
            => BeginLicenciesDatabaseUpdate(
                srcSocket,
                playerId,
                deviceId,
                firebaseToken,
                "player-not-found");

        /// <summary>
        /// Update with no requesting socket, skipped while another update is running. The null
        /// socket and player make the success and failure paths skip any player reply.
        /// </summary>
        protected void BeginScheduledLicenciesDatabaseUpdate()
        {
            lock (LicenciesDatabaseUpdateLock)
            {
                if (UpdatingLicenciesDatabase)
                {
                    Logger.Log("LICENCIES DB | state=scheduled-update-skipped | reason=update-already-running");
                    return;
                }

                BeginLicenciesDatabaseUpdate(
                    null,
                    null,
                    null,
                    null,
                    "scheduled-05:00");
            }
        }

        /// <summary>
        /// Sets the flag before the first await, so a caller holding LicenciesDatabaseUpdateLock
        /// sees it at once. If exclusive access is not acquired, the flag is cleared and the
        /// requester fails. Once access is held, the update starts on the main thread, and each
        /// failure before the update's end callback clears the flag and releases access.
        /// </summary>
        private async void BeginLicenciesDatabaseUpdate(Socket srcSocket, string playerId, string deviceId, string firebaseToken, string updateSource)
        {
            UpdatingLicenciesDatabase = true;
            bool exclusiveAccessAcquired = false;

            try
            {
                exclusiveAccessAcquired =
                    await Tools.DatabaseTool.TryAcquireLicensedPlayersDatabaseForUpdateAsync();
                if (!exclusiveAccessAcquired)
                {
                    UpdatingLicenciesDatabase = false;
                    Logger.LogWarning($"LICENCIES DB | state=update-not-started | source={updateSource} | reason=exclusive-access-timeout");
                    FailPlayerAfterLicenciesDatabaseUpdate(srcSocket, playerId);
                    return;
                }

                // Exceptions raised inside this action are handled within the action, which
                // releases access, clears the flag and fails the requester, just as the outer
                // catch does.
                ThreadTool.RunOnMainThreadAsynchronously(() =>
                {
                    try
                    {
                        UpdateLicenciesDatabaseWithExclusiveAccess(
                            srcSocket,
                            playerId,
                            deviceId,
                            firebaseToken,
                            updateSource);
                    }
                    catch (Exception e)
                    {
                        UpdatingLicenciesDatabase = false;
                        Tools.DatabaseTool.ReleaseLicensedPlayersDatabaseAfterUpdate();
                        Logger.LogError(
                            $"LICENCIES DB | state=update-not-started | source={updateSource} | error={e}");
                        FailPlayerAfterLicenciesDatabaseUpdate(srcSocket, playerId);
                    }
                });
            }
            catch (Exception e)
            {
                UpdatingLicenciesDatabase = false;
                if (exclusiveAccessAcquired)
                {
                    Tools.DatabaseTool.ReleaseLicensedPlayersDatabaseAfterUpdate();
                }
                Logger.LogError($"LICENCIES DB | state=update-not-started | source={updateSource} | error={e}");
                FailPlayerAfterLicenciesDatabaseUpdate(srcSocket, playerId);
            }
        }

        /// <summary>
        /// Passes three callbacks. On refresh completed, the requesting player is looked up again
        /// on a task and answered. On failure, the requester gets KO. The end callback clears the
        /// flag and releases exclusive access. The retried success omits forceConnection, so
        /// registration uses its default of false.
        /// </summary>
        private void UpdateLicenciesDatabaseWithExclusiveAccess(Socket srcSocket, string playerId, string deviceId, string firebaseToken, string updateSource)
        {
            Logger.Log($"LICENCIES DB | state=update-started | source={updateSource}");
            Security.TryAutoUpdateLicenciesDatabaseTask.Execute(
                () =>
                {
                    Logger.Log($"LICENCIES DB | state=refresh-completed | source={updateSource}");
                    // An update with no requester has nobody to answer, so nothing more happens
                    // after the refresh.
                    if (srcSocket == null || string.IsNullOrWhiteSpace(playerId))
                    {
                        return;
                    }

                    MarkPlayerConnectionPerformance(srcSocket, "licence_cache_lookup_after_update_started");
                    Tools.TaskTool.RunTask(
                        () => InstantiatePlayerFromId(playerId),
                        "RetrievePlayerAfterLicenciesDatabaseUpdate",
                        (errorMessage, player) =>
                        {
                            if (errorMessage != null)
                            {
                                Logger.LogError(
                                    "CLASSIC ERROR | Licensed-player lookup after database update failed: " +
                                    errorMessage);
                                RetrievePlayerFailure(srcSocket, playerId);
                            }
                            else if (player != null)
                            {
                                MarkPlayerConnectionPerformance(
                                    srcSocket,
                                    "licence_cache_lookup_after_update_completed");
                                RetrievePlayerSuccess(
                                    srcSocket,
                                    player,
                                    deviceId,
                                    firebaseToken);
                            }
                            else
                            {
                                RetrievePlayerFailure(srcSocket, playerId);
                            }
                        });
                },
                (errorMessage) =>
                {
                    Logger.LogWarning($"LICENCIES DB | state=update-failed | source={updateSource} | error={errorMessage}");
                    FailPlayerAfterLicenciesDatabaseUpdate(srcSocket, playerId);
                },
                () =>
                {
                    Logger.Log($"LICENCIES DB | state=update-ended | source={updateSource}");
                    UpdatingLicenciesDatabase = false;
                    Tools.DatabaseTool.ReleaseLicensedPlayersDatabaseAfterUpdate();
                });
        }

        /// <summary>
        /// Only an update started by a player has someone to answer.
        /// </summary>
        private void FailPlayerAfterLicenciesDatabaseUpdate(Socket srcSocket, string playerId)
        {
            if (srcSocket != null && !string.IsNullOrWhiteSpace(playerId))
            {
                RetrievePlayerFailure(srcSocket, playerId);
            }
        }

        /************************************/
        /*          Room management         */
        /************************************/

        protected void RemovePlayerFromGameRoom(ServerPlayerInfo<Op> playerInfo)
        {
            // Takes the player out of every room holding them. A room whose TryRemovePlayer
            // returns false is deleted when CanDeleteEmptyRoom allows it, and the removed instance
            // gets DeletingRoom. Afterwards empty rooms are swept and both lists are rebroadcast.
            var playerId = playerInfo.Player.Id;
            foreach (Gr room in PlayerRoomsList(playerId))
            {
                string roomId = room.RoomId;
                Logger.Log("CLASSIC | Removing player '" + playerId + "' from game room " + roomId);

                // Indexes GameRooms by the id just listed. Losing the TryRemove race for an empty
                // room throws.
                if (!GameRooms[roomId].TryRemovePlayer(this, playerInfo.Player) && room.CanDeleteEmptyRoom)
                { // Nettoyage s'il n'y a plus de joueurs
                    if (GameRooms.TryRemove(roomId, out Gr roomRemoved))
                    {
                        roomRemoved.DeletingRoom(this);
                    }
                    else
                    {
                        throw new Exception("Game room was not removed from GameRooms list");
                    }
                }
            }

            TryCleanRooms(); //Ne devrait plus être utile mais ça coûte pas grand chose de s'assurer... ou de me signaler qu'il y a des erreurs de programmation
            RoomsListUpdated();
            RoomPlayerInfosUpdated();
        }

        /// <summary>
        /// Moves a connected player into an existing room, leaving any other room first. A player
        /// of the room's game takes their seat back; an invited player may enter a private room; a
        /// refusal is sent as ROOM_CANT_BE_JOINED.
        /// </summary>
        protected void TryJoinRoom(string playerId, string roomId, bool asSpectator = false, bool isInvited = false)
        {
            string errorMessage;
            if (!IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<Op> playerInfo))
            {
                errorMessage = "Vous n'êtes plus connecté(e) au serveur.";
            }
            else if (roomId == null || !GameRooms.TryGetValue(roomId, out Gr gameRoom))
            {
                errorMessage = "Ce match n'existe plus.";
            }
            else if (!isInvited && !gameRoom.CanPlayerJoin(playerId))
            {
                // Invitations bypass CanPlayerJoin, which is how AcceptInvitation lets a player
                // enter a private room.
                errorMessage = "Ce match est privé et requiert une invitation pour le rejoindre.";
            }
            else if (roomId.Equals(GetRoomId(playerId)))
            {
                // Joining the room the player is already in does nothing: no error is sent, and
                // the player is neither removed nor re-added.
                return;
            }
            else
            {
                // Leaving first keeps the player in at most one room. The old room may be deleted,
                // and the lists rebroadcast, before the new join happens.
                if (IsInRoom(playerId))
                {
                    RemovePlayerFromGameRoom(playerInfo);
                }

                // A persistent player of the room's game comes back as a player even when
                // asSpectator was requested.
                var joiningRoomPlayerState = gameRoom.PersistentGamePlayerIds.Contains(playerId)
                    ? Utils.JoiningRoomPlayerState.PLAYER_IS_ALREADY_IN_GAME
                    : asSpectator ? Utils.JoiningRoomPlayerState.SPECTATOR : Utils.JoiningRoomPlayerState.DEFAULT;
                errorMessage = gameRoom.TryAddPlayer(this, playerInfo.Player, joiningRoomPlayerState);
            }

            if (errorMessage != null)
            {
                SendRoomCantBeJoinedMessage(playerId, errorMessage);
            }
        }

        /// <summary>
        /// Deletes rooms that report no players and allow deletion. Removing entries while
        /// enumerating a ConcurrentDictionary is permitted. Any exception stops the sweep and is
        /// only logged.
        /// </summary>
        private void TryCleanRooms()
        {
            Logger.Log("Start cleaning rooms...");

            try
            {
                foreach (Gr gameRoom in GameRooms.Values)
                {
                    string roomId = gameRoom.RoomId;
                    if (!GameRooms[roomId].IsStillPlayers(this) && gameRoom.CanDeleteEmptyRoom)
                    {
                        Logger.Log("CLASSIC | Removing empty game room " + roomId);

                        if (GameRooms.TryRemove(roomId, out Gr roomRemoved))
                        {
                            roomRemoved.DeletingRoom(this);
                        }
                        else
                        {
                            throw new Exception("Game room was not removed from GameRooms list");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("TryCleanRooms error: " + e);
            }

            Logger.Log("Rooms cleaned");
        }

        /************************************/
        /*         Player connection        */
        /************************************/

        protected override void ErrorWhileListeningMessages(Socket socket)
        {
            // After the base handles the socket error, the player bound to that socket, if any, is
            // unregistered.
            base.ErrorWhileListeningMessages(socket);
            TryRemoveConnectedPlayer(socket);
        }

        /// <summary>
        /// Finds the player by socket with a linear scan, stops their outgoing queue, then removes
        /// them. The others are told after the removal, so the leaving player is not among the
        /// recipients. Removal from rooms comes last and rebroadcasts the lists. An unknown socket
        /// only logs.
        /// </summary>
        private void TryRemoveConnectedPlayer(Socket socket)
        {
            var player = default(Op);
            foreach (var item in ServerConnectedPlayers)
            {
                if (item.Value.Socket != null && item.Value.Socket.Equals(socket))
                {
                    player = item.Value.Player;
                    break;
                }
            }
            Logger.Log("CLASSIC | Disconnecting player '" + (player != null ? player.Id : "null") + "'");
            if (player != null)
            {
                CancelMessageSending(player.Id);
                if (ServerConnectedPlayers.TryRemove(player.Id, out ServerPlayerInfo<Op> playerInfo))
                {
                    if (!IsLocal)
                    {
                        TryLogLastConnectionTimestamp(player.Id, player.LastName, player.FirstName);
                    }
                    BroadcastClientDisconnected(playerInfo.Player);

                    RemovePlayerFromGameRoom(playerInfo);
                }
                else
                {
                    Logger.LogError("CLASSIC ERROR | Player [" + player.Id + "] has already been removed from ServerConnectedPlayers");
                }
            }
        }

        /************************************/
        /*             Messages             */
        /************************************/

        protected override void MessageReceived(Socket srcSocket, Message message)
        {
            // Each typed case needs the matching payload type; a mismatch falls to default and is
            // logged as unhandled. Handlers that go through GetConnectedPlayerInfo or GetGameRoom
            // throw when the sender or the room is missing.
            string senderId = message.SenderId;
            switch (message.MessageType)
            {
                case MessageType.TRY_CONNECT_AS_LICENCIE when message.Payload is ConnectAsLicenciePayload payload:
                    PlayerConnectionRequested(srcSocket, payload);
                    TryConnectAsLicencie(srcSocket, senderId, payload);
                    break;
                // PlayerConnectionRequested takes a ConnectAsLicenciePayload, so this call
                // compiles only because ConnectAsNotLicenciePayload converts to it. Both kinds of
                // request therefore store the same per-socket flags.
                case MessageType.TRY_CONNECT_AS_NOT_LICENCIE when message.Payload is ConnectAsNotLicenciePayload payload:
                    PlayerConnectionRequested(srcSocket, payload);
                    TryConnectAsNotLicencie(srcSocket, senderId, payload);
                    break;
                case MessageType.KEEP_ALIVE:
                {
                    // The latency payload goes back unchanged. A socket not connected as a player
                    // (the server checker's health check) is answered directly.
                    var keepAliveMessage = new Message(MessageType.KEEP_ALIVE, Id, message.Payload);
                    // A keep-alive from a registered player on that player's own socket goes
                    // through the player's send queue. Anything else, including a registered id
                    // arriving on a different socket, is answered directly on the sending socket.
                    if (IsPlayerConnectedToServer(senderId, out ServerPlayerInfo<Op> playerInfo) && playerInfo.Socket == srcSocket)
                    {
                        AddMessageToQueue(srcSocket, keepAliveMessage, senderId);
                    }
                    else
                    {
                        SendMessage(srcSocket, keepAliveMessage, senderId);
                    }

                    break;
                }
                case MessageType.CREATE_ROOM when message.Payload is Crp payload:
                    CreateRoom(senderId, payload);
                    break;
                case MessageType.TRY_JOIN_ROOM when message.Payload is TryJoinRoomPayload payload:
                    TryJoinRoom(senderId, payload.GameRoomId, payload.AsSpectator);
                    break;
                // Removes the player from whatever room they are in, not only the one named. The
                // payload's room id is only echoed back in ROOM_LEFT.
                case MessageType.LEAVE_GAME_ROOM when message.Payload is GameRoomIdPayload payload:
                    RemovePlayerFromGameRoom(GetConnectedPlayerInfo(senderId));
                    SendPlayerLeftRoomMessage(senderId, payload.GameRoomId);
                    break;
                case MessageType.SUBSCRIBE_TO_ROOMS_LIST_UPDATE:
                    // Subscribing also sends the current list at once, so the client does not wait
                    // for the next change.
                    GetConnectedPlayerInfo(senderId).IsSubscribedToRoomsListUpdate = true;
                    RoomsListUpdated(senderId);
                    break;
                case MessageType.UNSUBSCRIBE_FROM_ROOMS_LIST_UPDATE:
                    GetConnectedPlayerInfo(senderId).IsSubscribedToRoomsListUpdate = false;
                    break;
                case MessageType.SUBSCRIBE_TO_ROOM_PLAYER_INFOS_LIST_UPDATE:
                    GetConnectedPlayerInfo(senderId).IsSubscribedToRoomPlayerInfosListUpdate = true;
                    RoomPlayerInfosUpdated(senderId);
                    break;
                case MessageType.UNSUBSCRIBE_FROM_ROOM_PLAYER_INFOS_LIST_UPDATE:
                    GetConnectedPlayerInfo(senderId).IsSubscribedToRoomPlayerInfosListUpdate = false;
                    break;
                case MessageType.INVITE_TO_PLAY when message.Payload is OnlinePlayerPayload<Op> payload:
                    InviteToPlay(senderId, payload.Player);
                    break;
                case MessageType.ACCEPT_INVITATION when message.Payload is OnlinePlayerPayload<Op> payload:
                    AcceptInvitation(senderId, payload.Player);
                    break;
                case MessageType.DECLINE_INVITATION when message.Payload is PlayerIdPayload payload:
                    SendInvitationDeclinedMessage(GetConnectedPlayerInfo(senderId).Player, payload.PlayerId);
                    break;
                case MessageType.PLAYER_NOT_READY_TO_START_GAME when message.Payload is GameRoomIdPayload payload:
                    GetGameRoom(payload.GameRoomId).SetPlayerNotReadyToStartGame(this, senderId);
                    break;
                case MessageType.PLAYER_ENDED_GAME when message.Payload is GameRoomIdPayload payload:
                    GetGameRoom(payload.GameRoomId).PlayerEndedGame(this, senderId);
                    break;
                case MessageType.JOIN_TEAM when message.Payload is TeamPayload payload:
                    GetGameRoom(payload.GameRoomId).PlayerJoinTeam(this, senderId, payload.TeamId);
                    break;
                case MessageType.START_SPECTATE when message.Payload is GameRoomIdPayload payload:
                    GetGameRoom(payload.GameRoomId).StartSpectate(this, senderId);
                    break;
                case MessageType.STOP_SPECTATE when message.Payload is GameRoomIdPayload payload:
                    GetGameRoom(payload.GameRoomId).StopSpectate(this, senderId);
                    break;
                case MessageType.TCHAT_MESSAGE when message.Payload is TchatMessagePayload payload:
                    GetGameRoom(payload.GameRoomId).BroadcastTchatMessage(this, payload);
                    break;
                case MessageType.SPEC_CURRENT_WORD_UPDATE when message.Payload is CurrentWordUpdatePayload payload:
                    GetGameRoom(payload.GameRoomId).TryBroadcastSpecCurrentWordUpdate(this, payload);
                    break;
                case MessageType.SETTINGS when message.Payload is Sp payload:
                    SettingsMessageReceived(senderId, payload);
                    break;
                case MessageType.TIME_SETTINGS:
                    TimeSettingsReceived(message);
                    break;
                case MessageType.GAME_SETTINGS when message.Payload is Gsp payload:
                    GetGameRoom(payload.GameRoomId).TryUpdateGameSettings(this, senderId, payload.GameSettings, payload.IsJokerGame, payload.OdsNum, GetVocLevel(payload));
                    break;
                default:
                    Logger.LogError("CLASSIC ERROR | Message " + message.MessageType + " from '" + senderId + "' is not handled");
                    break;
            }
        }

        /// <summary>
        /// The timing record starts first, because BeginPlayerConnectionPerformance clears the
        /// per-socket entries that the three stores then fill.
        /// </summary>
        private void PlayerConnectionRequested(Socket srcSocket, ConnectAsLicenciePayload payload)
        {
            BeginPlayerConnectionPerformance(srcSocket);
            StorePendingNotificationMatchId(srcSocket, payload.PendingNotificationMatchId);
            StoreTchatUpdateSupport(srcSocket, payload.SupportsTchatUpdates);
            StoreDgListUpdateSupport(srcSocket, payload.SupportsDgListUpdate);
        }

        /// <summary>
        /// Picks the room name first and fails before any state changes when none is free. Then the
        /// sender leaves their current room and the new room is registered with them as first
        /// player. Last, a bot is called in for a player's room and the listed players are invited.
        /// </summary>
        private void CreateRoom(string playerId, Crp createRoomPayload)
        {
            string roomName = GetRoomName(createRoomPayload.RoomName, createRoomPayload.BotLevel);
            if (roomName == null)
            {
                SendRoomCreationFailureMessage(playerId, RoomCreationFailureMessage);
                return;
            }

            ServerPlayerInfo<Op> playerInfo = GetConnectedPlayerInfo(playerId);
            if (IsInRoom(playerId))
            {
                RemovePlayerFromGameRoom(playerInfo);
            }

            string errorMessage = HandleGameRoomCreation(CreateGameRoom(createRoomPayload, roomName), playerInfo);
            if (errorMessage != null)
            {
                SendRoomCreationFailureMessage(playerId, errorMessage);
                return;
            }

            // A bot opening its own room is already connected; only a player's room calls one in.
            if (!OnlineBotHelper.IsBot(playerId))
            {
                TryMakeBotJoin(OnlineUiManager, createRoomPayload.BotLevel);
            }

            // Invitations go out after the creator is in the room, which InviteToPlay requires.
            foreach (Op invitedPlayer in createRoomPayload.PlayersToInvite)
            {
                InviteToPlay(playerId, invitedPlayer);
            }
        }

        /// <summary>
        /// Puts the invited player into the inviter's current room as an invited player. If the
        /// inviter is no longer in a room, the invited player gets INVITATION_CANT_BE_ACCEPTED
        /// instead.
        /// </summary>
        private void AcceptInvitation(string invitedPlayerId, Op inviterPlayer)
        {
            string inviterRoomId = GetRoomId(inviterPlayer.Id);
            if (inviterRoomId == null)
            {
                SendInvitationCantBeAcceptedMessage(inviterPlayer, invitedPlayerId, "La personne qui vous a invité(e) n'est plus dans un match.");
                return;
            }

            TryJoinRoom(invitedPlayerId, inviterRoomId, isInvited: true);
        }

        private ServerPlayerInfo<Op> GetConnectedPlayerInfo(string playerId)
        {
            if (!IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<Op> playerInfo))
            {
                throw new Exception("ServerConnectedPlayers should contain player ID");
            }

            return playerInfo;
        }

        private Gr GetGameRoom(string gameRoomId)
        {
            if (!GameRooms.TryGetValue(gameRoomId, out Gr gameRoom))
            {
                throw new Exception("GameRooms should contain gameRoomId");
            }

            return gameRoom;
        }

        private void SendInvitationDeclinedMessage(Op invitedPlayer, string inviterPlayerId)
        {
            var message = new Message(MessageType.INVITATION_DECLINED, Id, new OnlinePlayerPayload<Op>(invitedPlayer));
            TrySendMessage(inviterPlayerId, message);
        }

        private void SendInvitationCantBeAcceptedMessage(Op inviterPlayer, string invitedPlayerId, string errorMessage)
        {
            var message = new Message(MessageType.INVITATION_CANT_BE_ACCEPTED, Id, new PlayerErrorMessagePayload<Op>(inviterPlayer, errorMessage));
            TrySendMessage(invitedPlayerId, message);
        }

        private void SendCantBeInvitedMessage(string srcPlayerId, Op invitedPlayer, string errorMessage)
        {
            var message = new Message(MessageType.INVITATION_FAILED, Id, new PlayerErrorMessagePayload<Op>(invitedPlayer, errorMessage));
            TrySendMessage(srcPlayerId, message);
        }

        private void SendInvitationMessages(Op srcPlayer, string invitedPlayerId)
        {
            var message = new Message(MessageType.INVITE_TO_PLAY, Id, new OnlinePlayerPayload<Op>(srcPlayer));
            TrySendMessage(invitedPlayerId, message);

            var feedbackMessage = new Message(MessageType.INVITATION_SENT, Id, PlayerIdPayload.Build(invitedPlayerId));
            TrySendMessage(srcPlayer.Id, feedbackMessage);
        }

        private void SendRoomPlayerInfosList(string playerId, List<RoomPlayerInfo> roomPlayerInfos)
        {
            var message = new Message(MessageType.ROOM_PLAYER_INFOS_LIST, Id, CreateRoomPlayerInfosPayload(roomPlayerInfos));
            TrySendMessage(playerId, message);
        }

        private void SendRoomsList(string playerId, List<GameRoomTransfer> rooms)
        {
            var message = new Message(MessageType.ROOMS_LIST, Id, new RoomsListPayload(rooms));
            TrySendMessage(playerId, message);
        }

        private void SendRoomCantBeJoinedMessage(string playerId, string errorMessage)
        {
            var message = new Message(MessageType.ROOM_CANT_BE_JOINED, Id, ErrorMessagePayload.Build(errorMessage));
            TrySendMessage(playerId, message);
        }

        private void SendPlayerLeftRoomMessage(string playerId, string gameRoomId)
        {
            var message = new Message(MessageType.ROOM_LEFT, Id, GameRoomIdPayload.Build(gameRoomId));
            TrySendMessage(playerId, message);
        }

        /// <summary>
        /// The newcomer is already in ServerConnectedPlayers at this point, so it is excluded
        /// explicitly.
        /// </summary>
        private void BroadcastNewClientConnected(Op newPlayer)
        {
            var newPlayerPayload = new OnlinePlayerPayload<Op>(newPlayer);
            Message message = new Message(MessageType.NEW_CLIENT_CONNECTED, Id, newPlayerPayload);
            IEnumerable<string> playerIds = ServerConnectedPlayers.Values.Where(playerInfo => playerInfo.Player.Id != newPlayer.Id).Select(playerInfo => playerInfo.Player.Id);

            TrySendMessage(message, playerIds);
        }

        /// <summary>
        /// Called after the player has been removed, so only the remaining players are recipients.
        /// Their ids are snapshotted with ToList.
        /// </summary>
        private void BroadcastClientDisconnected(OnlinePlayer newPlayer)
        {
            var newPlayerPayload = PlayerIdPayload.Build(newPlayer.Id);
            Message message = new Message(MessageType.CLIENT_DISCONNECTED, Id, newPlayerPayload);
            IEnumerable<string> playerIds = ServerConnectedPlayers.Values.Select(playerInfo => playerInfo.Player.Id).ToList();

            TrySendMessage(message, playerIds);
        }

        /// <summary>
        /// Builds a new snapshot dictionary on every access.
        /// </summary>
        protected Dictionary<string, Op> ConnectedPlayersList => ServerConnectedPlayers.ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value.Player);

        /// <summary>
        /// Sends a message to a list of players
        /// </summary>
        public void TrySendMessage(Message message, IEnumerable<string> playerIds)
        {
            foreach (string dstId in playerIds)
            {
                TrySendMessage(dstId, message);
            }
        }

        /// <summary>
        /// An unknown id is logged rather than thrown, so a broadcast keeps going past players who
        /// disconnected in the meantime.
        /// </summary>
        public void TrySendMessage(string playerId, Message message)
        {
            if (IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<Op> playerInfo))
            {
                AddMessageToQueue(playerInfo.Socket, message, playerId);
            }
            else
            {
                Logger.LogError("CLASSIC ERROR | Player [" + playerId + "] is not connected to server");
            }
        }
        /************************************/
        /*         Connection checking      */
        /************************************/
        public bool IsPlayerConnectedToServer(string playerId, out ServerPlayerInfo<Op> playerInfo)
        {
            return ServerConnectedPlayers.TryGetValue(playerId, out playerInfo);
        }

        public virtual void RemoveNotificationTokens(string playerId, IEnumerable<string> tokensToRemove)
        {
            
        }

        public virtual IOnlinePlayer GetOnlinePlayerFromId(string playerId)
        {
            return ConnectedPlayersList.ContainsKey(playerId) ? (IOnlinePlayer)ConnectedPlayersList[playerId] : default;
        }

        /// <summary>
        /// Runs only once; later calls return immediately. Networking is stopped and incoming
        /// messages are drained first. Closing the listening socket then breaks the blocked Accept,
        /// which counts as expected because the manual flag is already set. Local dispatch stops,
        /// and the rest continues in FinishShutdownAsync, exposed as ShutdownTask.
        /// </summary>
        public void Destroy()
        {
            lock (DestroyLock)
            {
                if (IsDestroyStarted != 0)
                {
                    return;
                }
                IsDestroyStarted = 1;
                IsBeingManuallyDestructed = true;
                Task processingStopped = StopNetworkingAndDrainIncomingMessages();
                ServerSocket?.Close();
                StopLocalDispatch();
                ShutdownTask = FinishShutdownAsync(processingStopped);
            }
        }

        /// <summary>
        /// Waits for message processing to stop, so no handler changes rooms during cleanup. It
        /// prepares rooms after an update countdown, flushes backups within 5,000 ms, then deletes
        /// every room and closes every player socket. Other errors are logged as a failed shutdown,
        /// while errors from closing sockets are ignored.
        /// </summary>
        private async Task FinishShutdownAsync(Task processingStopped)
        {
            try
            {
                await processingStopped.ConfigureAwait(false);
                if (IsUpdateShutdown)
                {
                    PrepareRoomsForServerUpdateShutdown();
                }
                await FlushBackupOperationsAsync().ConfigureAwait(false);
                Logger.Log("CLASSIC | Destroying server");
                foreach (Gr room in GameRooms.Values)
                {
                    room.DeletingRoom(this);
                }
                try
                {
                    foreach (ServerPlayerInfo<Op> playerInfo in ServerConnectedPlayers.Values)
                    {
                        DisconnectSocket(playerInfo.Socket);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Logger.LogError("SERVER SHUTDOWN | state=failed | error=" + e);
            }
        }

        /// <summary>
        /// Collects two stop tasks for each classic room and wraps them in a single task that also
        /// flushes the tchat stores afterwards. Example: 3 classic rooms give 6 tasks folded into
        /// 1. On timeout the pending count covers that single wrapper. Rooms of other types are
        /// skipped.
        /// </summary>
        private async Task FlushBackupOperationsAsync()
        {
            Task[] pendingBackupOperations = GameRooms.Values
                .OfType<IClassicBaseGameRoom>()
                .SelectMany(room => new Task[]
                {
                    room.StopTchatBackupOperations(),
                    room.StopBackupCallbacksExecution()
                })
                .ToArray();
            pendingBackupOperations = new[]
            {
                FlushTchatSummariesAsync(pendingBackupOperations)
            };
            try
            {
                var backupsFlushed = Task.WhenAll(pendingBackupOperations);
                if (await Task.WhenAny(backupsFlushed, Task.Delay(BackupShutdownFlushTimeoutMs)).ConfigureAwait(false) != backupsFlushed)
                {
                    Logger.LogWarning($"SERVER BACKUP | state=shutdown-flush-timeout | pending_queues={pendingBackupOperations.Count(task => !task.IsCompleted)}");
                    return;
                }
                await backupsFlushed.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"SERVER BACKUP | state=shutdown-flush-failed | error={e.GetType().Name}: {e.Message}");
            }
        }

        /// <summary>
        /// The two stores are flushed only after every room's stop task has finished, and one after
        /// the other.
        /// </summary>
        private static async Task FlushTchatSummariesAsync(Task[] rooms)
        {
            await Task.WhenAll(rooms).ConfigureAwait(false);
            await TchatLastMessagesStore.FlushAsync().ConfigureAwait(false);
            await TchatReadsStore.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// By default it asserts through AssertTool and returns null; an override supplies the
        /// rating.
        /// </summary>
        public virtual int? GetPlayerElo(string playerId)
        {
            AssertTool.ShouldNotBeCalled();
            return null;
        }
    }

}
