/*
 * Holds the client and server connection state shared by connector subclasses, which supply the
 * limits, addresses and client creation. A lock and a session version guard the online client. The
 * version rises each time the client is replaced or disconnected, so UI reactions recorded for an
 * older session are dropped once a new client appears. A refusal or error first disconnects the
 * expected client, then records one pending UI action, which is delivered through UiDispatcher
 * once a UI manager exists. Destroyed servers chain their shutdown tasks so callers can await them
 * all, and account, licence and free-play state is derived from AccountInfo.
 */
using Game;
using Managers.UiManager;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tools;
using UiUtils;
using UnityEngine;
using Utils;

namespace ClientServer
{
    public abstract class Connector
    {
        /// <summary>
        /// Life cycle of the online client holder
        /// </summary>
        private ClassicClient onlineClient;
        /// <summary>
        /// Rises when the online client reference changes or is disconnected; pending UI work is
        /// tagged with the value at disconnection time so later sessions can detect that it is
        /// stale.
        /// </summary>
        private long OnlineClientSessionVersion;
        /// <summary>
        /// Version the pending UI action belongs to; null means nothing is waiting. Only one action
        /// is kept, and a newer one replaces it.
        /// </summary>
        private long? PendingOnlineConnectionUiVersion;
        private Action<CommonUiManager> PendingOnlineConnectionUiAction;
        /// <summary>
        /// Target for pending actions; while null, a pending action stays recorded until
        /// SetConnectionUiManager supplies a manager.
        /// </summary>
        private CommonUiManager ConnectionUiManager;

        public const int TimeToReconnectSeconds = 90;

        public abstract int MinPlayersNumber { get; }
        public abstract int MaxPlayersNumber { get; }
        public abstract int MaxSpecsNumber { get; }
        public abstract int MaxTeamsNumber { get; }

        public abstract bool SendKeepAliveMessages { get; }

        // local environment or online
        public abstract bool IsLocal { get; }
        public abstract string DefaultServerIpAddr { get; }
        public abstract int DefaultServerPort { get; }
        public abstract int TestServerPort { get; }
        public abstract bool ShouldCheckProtection { get; }

        public abstract bool IsServer { get; }
        public abstract bool IsClient { get; }
        public abstract bool IsServerChecker { get; }

        public abstract string TheRoomString { get; }
        public abstract string ARoomString { get; }

        public abstract string AppOnlineBuildNumberKey { get; }
        public abstract string AppStoredBuildNumberKey { get; }
        public abstract int MaxLocalBotLevel { get; }
        public abstract int MaxOnlineBotLevel { get; }

        /// <summary>
        /// Completes once every server destroyed so far has finished shutting down, because each
        /// destroy folds its task into these two.
        /// </summary>
        public Task ServerShutdownCompletion => Task.WhenAll(OnlineServerShutdownTask, LocalServerShutdownTask);

        public ClassicServer OnlineServer { get; set; }
        public ClassicServer LocalServer { get; protected set; }
        public ClassicClient OnlineClient
        {
            get
            {
                lock (OnlineClientSessionLock)
                {
                    return onlineClient;
                }
            }
            protected set
            {
                lock (OnlineClientSessionLock)
                {
                    // Reassigning the same client does nothing, so the version and any pending UI
                    // action survive.
                    if (ReferenceEquals(onlineClient, value))
                    {
                        return;
                    }
                    onlineClient = value;
                    // A new session invalidates any UI update recorded for the old one.
                    OnlineClientSessionVersion++;
                    PendingOnlineConnectionUiVersion = null;
                    PendingOnlineConnectionUiAction = null;
                }
            }
        }

        /// <summary>
        /// Disconnects only if expectedClient is still the current online client, so a handler from
        /// an earlier session does nothing. On success the version is bumped and returned, e.g. 4
        /// becomes 5 and 5 is returned, so a UI update can be matched to this disconnection;
        /// otherwise it returns false with -1.
        /// </summary>
        public bool TryDisconnectFromOnlineServer(MessagesHandler expectedClient, out long disconnectedSessionVersion)
        {
            ClassicClient clientToDisconnect;
            lock (OnlineClientSessionLock)
            {
                if (onlineClient == null || !ReferenceEquals(onlineClient, expectedClient))
                {
                    disconnectedSessionVersion = -1;
                    return false;
                }
                clientToDisconnect = onlineClient;
                onlineClient = null;
                disconnectedSessionVersion = ++OnlineClientSessionVersion;
                PendingOnlineConnectionUiVersion = null;
                PendingOnlineConnectionUiAction = null;
                // The connection attempt ends together with its client, under the same lock.
                IsTryingToConnectToServer = false;
            }
            // Called after the lock is released, so the lock is not held while the client
            // disconnects.
            clientToDisconnect.DisconnectFromServer();
            return true;
        }

        public void EnqueueOnlineDisconnectionUiUpdate(long disconnectedSessionVersion)
        {
            // Shows the listening-error UI for this disconnection, but only if no newer session
            // has started since that version was returned.
            EnqueueOnlineConnectionUiUpdate(disconnectedSessionVersion, (uiManager) => uiManager.ClientErrorWhileListeningMessages());
        }

        /// <summary>
        /// Disconnects the expected client and schedules the action only if that succeeded; a stale
        /// client triggers neither.
        /// </summary>
        public void EnqueueOnlineConnectionRefusalUiUpdate(MessagesHandler expectedClient, Action<CommonUiManager> action)
        {
            if (TryDisconnectFromOnlineServer(expectedClient, out long disconnectedSessionVersion))
            {
                EnqueueOnlineConnectionUiUpdate(disconnectedSessionVersion, action);
            }
        }

        /// <summary>
        /// Records the action only while the session is still the disconnected one. E.g.
        /// disconnection returned 5, but a new client was set since and made it 6: the action is
        /// dropped.
        /// </summary>
        private void EnqueueOnlineConnectionUiUpdate(long disconnectedSessionVersion, Action<CommonUiManager> action)
        {
            lock (OnlineClientSessionLock)
            {
                if (onlineClient != null || OnlineClientSessionVersion != disconnectedSessionVersion)
                {
                    return;
                }
                PendingOnlineConnectionUiVersion = disconnectedSessionVersion;
                PendingOnlineConnectionUiAction = action;
            }
            // Delivery runs later through the dispatcher, outside the lock, and rechecks the same
            // conditions.
            UiDispatcher.Enqueue(TryDeliverOnlineConnectionUiUpdate);
        }

        /// <summary>
        /// A non-null manager triggers another delivery attempt, so an action recorded while no
        /// manager existed is not lost.
        /// </summary>
        protected void SetConnectionUiManager(CommonUiManager uiManager)
        {
            lock (OnlineClientSessionLock)
            {
                ConnectionUiManager = uiManager;
            }
            if (uiManager != null)
            {
                UiDispatcher.Enqueue(TryDeliverOnlineConnectionUiUpdate);
            }
        }

        /// <summary>
        /// Applies the pending action at most once. It discards the action when it has become stale
        /// and keeps it while no UI manager exists. Otherwise it takes the action out under the
        /// lock and invokes it after releasing the lock.
        /// </summary>
        private void TryDeliverOnlineConnectionUiUpdate()
        {
            CommonUiManager uiManager;
            Action<CommonUiManager> action;
            lock (OnlineClientSessionLock)
            {
                if (PendingOnlineConnectionUiVersion == null)
                {
                    return;
                }
                // A client set since, or a version bump, means the action belongs to an ended
                // session.
                if (onlineClient != null || PendingOnlineConnectionUiVersion.Value != OnlineClientSessionVersion)
                {
                    PendingOnlineConnectionUiVersion = null;
                    PendingOnlineConnectionUiAction = null;
                    return;
                }
                uiManager = ConnectionUiManager;
                if (uiManager == null)
                {
                    // Left pending; SetConnectionUiManager enqueues another attempt when a manager
                    // arrives.
                    return;
                }
                PendingOnlineConnectionUiVersion = null;
                action = PendingOnlineConnectionUiAction;
                PendingOnlineConnectionUiAction = null;
            }
            // Invoked outside the lock so the lock is not held while UI code runs.
            action(uiManager);
        }
        public ClassicClient LocalClient { get; protected set; }
        public AccountInfo AccountInfo { get; private set; }

        /// <summary>
        /// Cancelled by ResetOnlineServer.
        /// </summary>
        protected CancellationTokenSource ScheduleTasksCancellationToken { get; set; }
        private readonly object OnlineClientSessionLock = new object();
        /// <summary>
        /// Set to false by a successful TryDisconnectFromOnlineServer.
        /// </summary>
        public bool IsTryingToConnectToServer { get; set; }

         // Used to prevent connection issues (for example not remind password process)
        public bool IsStoredAccountValidationPending { get; set; }

        // When attempting to connect failed while letting player choose its environment (prod or test)
        public bool IsAutoConnectSuppressedForCurrentSession { get; set; }
        public bool ShouldReconnectToOnlineServerWhenMenuIsReady { get; set; }
        public bool ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection { get; set; }
        public IReadOnlyList<ClassicDgSimpleInfo> MobileDelayedGamesSnapshotForRecovery { get; private set; }
        public string MobileDelayedGamesSnapshotPlayerId { get; private set; }

        /// <summary>
        /// Copies the games into a new list, so later changes to the source collection do not alter
        /// the snapshot, and stores it with the player id it was taken for.
        /// </summary>
        public void StoreMobileDelayedGamesSnapshotForRecovery(IEnumerable<ClassicDgSimpleInfo> delayedGames, string playerId)
        {
            MobileDelayedGamesSnapshotForRecovery = new List<ClassicDgSimpleInfo>(delayedGames);
            MobileDelayedGamesSnapshotPlayerId = playerId;
        }

        public void ClearMobileDelayedGamesSnapshotForRecovery()
        {
            MobileDelayedGamesSnapshotForRecovery = null;
            MobileDelayedGamesSnapshotPlayerId = null;
        }

        /// <summary>
        /// Passes the current client as the expected one, so nothing happens if it was replaced or
        /// cleared in between.
        /// </summary>
        public void DisconnectFromOnlineServer()
        {
            ClassicClient clientToDisconnect = OnlineClient;
            if (clientToDisconnect != null)
            {
                TryDisconnectFromOnlineServer(clientToDisconnect, out _);
            }
        }

        /// <summary>
        /// Stops local message dispatch before dropping the client, then destroys the local server
        /// if one exists.
        /// </summary>
        public void DisconnectFromLocalServer()
        {
            LocalClient?.StopLocalDispatch();
            ResetLocalClient();
            if (!IsLocalServerNull)
            {
                DestroyLocalServer();
            }
        }

        /// <summary>
        /// Captures the server, destroys it and adds its ShutdownTask to the pending shutdowns,
        /// then clears the reference and cancels scheduled tasks through ResetOnlineServer.
        /// </summary>
        public void DestroyOnlineServer()
        {
            ClassicServer serverToDestroy = OnlineServer;
            if (serverToDestroy != null)
            {
                serverToDestroy.Destroy();
                // Task.WhenAll keeps earlier, possibly unfinished shutdowns in the chain rather
                // than replacing them.
                OnlineServerShutdownTask = Task.WhenAll(OnlineServerShutdownTask, serverToDestroy.ShutdownTask);
            }
            ResetOnlineServer();
        }

        private void DestroyLocalServer()
        {
            ClassicServer serverToDestroy = LocalServer;
            if (serverToDestroy != null)
            {
                serverToDestroy.Destroy();
                LocalServerShutdownTask = Task.WhenAll(LocalServerShutdownTask, serverToDestroy.ShutdownTask);
            }
            ResetLocalServer();
        }

        /// <summary>
        /// These start completed, so ServerShutdownCompletion finishes at once when no server was
        /// ever destroyed.
        /// </summary>
        private Task OnlineServerShutdownTask { get; set; } = Task.CompletedTask;
        private Task LocalServerShutdownTask { get; set; } = Task.CompletedTask;

        public void ResetOnlineServer()
        {
            ScheduleTasksCancellationToken?.Cancel();
            OnlineServer = null;
        }

        public void ResetLocalServer() { LocalServer = null; }
        /// <summary>
        /// Goes through the OnlineClient setter, so clearing a non-null client bumps the session
        /// version and drops pending UI work.
        /// </summary>
        public void ResetOnlineClient() { OnlineClient = null; }
        public void ResetLocalClient() { LocalClient = null; }

        // tool methods
        public bool IsInOnlineMode => !IsOnlineClientNull || !IsLocalClientNull;
        /// <summary>
        /// Each check tests for null first, so a missing client or server reads as not connected
        /// rather than throwing.
        /// </summary>
        public bool IsOnlineClientConnected => !IsOnlineClientNull && OnlineClient.IsConnectedAsPlayer;
        public bool IsOnlineClientTransportConnected => !IsOnlineClientNull && OnlineClient.IsTransportConnectionAlive;
        public bool IsLocalClientConnected => !IsLocalClientNull && LocalClient.IsConnectedAsPlayer;
        public bool IsOnlineServerConnected => !IsOnlineServerNull && OnlineServer.IsSocketNotNull;
        public bool IsLocalServerConnected => !IsLocalServerNull;
        /// <summary>
        /// Unlike the checks above, these two are true when nothing exists, and false only for an
        /// existing but disconnected server or client.
        /// </summary>
        public bool IsOnlineServerNullOrConnected => IsOnlineServerNull || OnlineServer.IsSocketNotNull;
        public bool IsOnlineClientNullOrConnected => IsOnlineClientNull || OnlineClient.IsConnectedAsPlayer;

        public bool IsOnlineClientNull => OnlineClient == null;
        public bool IsLocalClientNull => LocalClient == null;
        public bool IsOnlineServerNull => OnlineServer == null;
        public bool IsLocalServerNull => LocalServer == null;

        public bool IsConnectedAsOnlineClient => !IsOnlineClientNull && OnlineClient.IsConnectedAsClient;
        public bool IsConnectedAsLocalClient => !IsLocalClientNull && LocalClient.IsConnectedAsClient;
        /// <summary>
        /// Total room capacity, e.g. 4 players plus 2 spectators gives 6.
        /// </summary>
        public int MaxRoomPlayersAndSpecsNumber => MaxPlayersNumber + MaxSpecsNumber;
        public bool DisconnectingForInactivity { get; set; }
        public bool IsTryingToUnlockApp { get; set; }

        public abstract void InitServer(CommonUiManager onlineUiManager, int port,
            bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance);
        protected abstract void InitLocalServer(CommonUiManager onlineUiManager);

        /// <summary>
        /// Creates the local server, then connects a local client with player id local_player. On
        /// mobile, a non-licensee account's stored first and last names are sent; otherwise both
        /// are null. Returns null on success or a user-facing retry message.
        /// </summary>
        public string InitLocalClientServer(CommonUiManager onlineUiManager)
        {
            InitLocalServer(onlineUiManager);

            string storedFirstName = null;
            string storedLastName = null;
            if (PlatformTool.IsMobile)
            {
                storedFirstName = IsNotLicencieIdentified ? AccountInfo.StoredNotLicencieFirstName : null;
                storedLastName = IsNotLicencieIdentified ? AccountInfo.StoredNotLicencieLastName : null;
            }
            return TryConnectToLocalServer(onlineUiManager, "local_player", storedFirstName, storedLastName);
        }

        /// <summary>
        /// On failure, DisconnectFromLocalServer tears down the local client and server before the
        /// message is returned.
        /// </summary>
        private string TryConnectToLocalServer(CommonUiManager onlineUiManager, string playerId, string firstName, string lastName)
        {
            if (InitLocalClient(onlineUiManager, playerId))
            {
                LocalClient.SendTryConnectAsPlayer(firstName, lastName, false);
                return null;
            }
            else
            {
                DisconnectFromLocalServer();
                return "Veuillez réessayer puis contactez la RenneTo si le problème persiste.";
            }
        }

        /// <summary>
        /// The base version creates nothing and only reports whether an online client is already
        /// connected as client.
        /// </summary>
        public virtual bool InitClient(CommonUiManager onlineUiManager, string ipAddress, int port, string playerId)
        {
            return IsConnectedAsOnlineClient;
        }

        /// <summary>
        /// The base version creates nothing and only reports whether the local client is already
        /// connected as client.
        /// </summary>
        protected virtual bool InitLocalClient(CommonUiManager onlineUiManager, string playerId)
        {
            return IsConnectedAsLocalClient;
        }


        public string FirebaseToken { get; set; }



        // Check if the user identity is known. If not, the user must be asked to enter or create a license key.
        public bool IsActivationKeyLicencieIdentified => SecurityTool.CurrentPlayerLicenseNumber != null;

        // authenticate user as Licencie or Not Licencie
        public void LogInAsLicencieOrNotLicencie(string identifier, string password,
            string firstName, string lastName, bool rememberMe, bool isNotLicencie)
        {
            // Replaces any previous account, clears the free-player flag and refreshes the
            // analytics user.
            AccountInfo = new AccountInfo(identifier, password, firstName, lastName);
            AccountInfo.RememberAccountInfo = rememberMe;
            AccountInfo.StoredIsNotLicencie = isNotLicencie;
            SecurityTool.IsFreePlayer = false;
            Firebase.FirebaseManager.UpdateAnalyticsUser();
        }

        public void LogOutAsLicencieOrNotLicencie()
        {
            // Disconnects from the online server before the account is cleared.
            DisconnectFromOnlineServer();
            AccountInfo = null;
            AccountInfo.RememberAccountInfo = false;
            Firebase.FirebaseManager.UpdateAnalyticsUser();
        }

        public static bool IsAutoConnectToServerEnabled
        {
            // Stored in player prefs; reads true when never set.
            get { return PlayerPrefsTool.GetBool("auto_connect_to_server", true); }
            set { PlayerPrefsTool.SetBool("auto_connect_to_server", value); }
        }

        /// <summary>
        /// These derive from AccountInfo, so all of them read false while it is null.
        /// </summary>
        public bool IsLicencieOrNotLicencieIdentified => AccountInfo != null;
        public bool IsNotLicencieIdentified => IsLicencieOrNotLicencieIdentified && AccountInfo.StoredIsNotLicencie;
        public bool IsMobileLicencieIdentified => IsLicencieOrNotLicencieIdentified && !AccountInfo.StoredIsNotLicencie;

        // Check if the user identity is known. If not, the user must be asked to enter or create a license key or create a non-licensee account.
        public bool IsLicencieIdentified => !PlatformTool.IsDesktop ? IsMobileLicencieIdentified : IsActivationKeyLicencieIdentified;

        /// <summary>
        /// Only the ACTIVE subscription state counts as subscribed.
        /// </summary>
        public bool IsNotLicencieSubscribed => IsNotLicencieIdentified && AccountInfo.SubscriptionState == SubscriptionState.ACTIVE;
        /// <summary>
        /// True for a free player, or for a non-licensee without an active subscription. E.g. a
        /// non-licensee whose subscription is not ACTIVE plays free games even when IsFreePlayer is
        /// false.
        /// </summary>
        public bool IsPlayingFreeGames => SecurityTool.IsFreePlayer || (IsNotLicencieIdentified && !IsNotLicencieSubscribed);

        /// <summary>
        /// The base connector never bypasses the password; subclasses can override this.
        /// </summary>
        public virtual bool ShouldBypassPassword => false;
    }
}
