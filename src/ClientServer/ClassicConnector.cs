/*
 * ClassicConnector supplies the classic game's connection settings (server address, ports, and
 * player, spectator and team limits) and builds ClassicServer and ClassicClient instances for
 * hosting, local play and online play. Hosting shows a progress modal, loads the licensed-players
 * cache on a background task, and opens the port and schedules server tasks only once that cache
 * is ready; otherwise it destroys the server and shows an error modal. PrepareOnlineClient can
 * build an online client ahead of time, and InitClient reuses it or else builds a fresh one.
 * SetOnlineUiManager passes a new UI manager to every client and server that exists.
 */
using Managers.UiManager;
using System.Threading;
using Classic.utils;
using Modal;
using Tools;
using UnityEngine.Events;
using Utils;

namespace ClientServer
{
    /// <summary>
    /// Classic connector for online playing
    /// </summary>
    public class ClassicConnector : Connector
    {
        /// <summary>
        /// Identifies the startup progress modal, so the callback dismisses it only while that
        /// modal is the one displayed.
        /// </summary>
        private const string ServerStartupProgressModalId = "server_startup_licencies_cache";

        public const bool IsDebug = false;

        private ClassicClient PreparedOnlineClient
        {
            get;
            set;
        }

		/// <summary>
		/// The GAME_SERVER_IP environment variable takes precedence, and the fixed address is used
		/// only when the variable is unset.
		/// </summary>
		public override string DefaultServerIpAddr => System.Environment.GetEnvironmentVariable("GAME_SERVER_IP") ?? "203.0.113.10";

		public override int DefaultServerPort => ClassicConstants.DefaultServerPort;
		public override int TestServerPort => ClassicConstants.TestServerPort;

		public override int MinPlayersNumber => ClassicConstants.CLASSIC_MIN_PLAYERS_NUMBER;

		public override int MaxPlayersNumber => ClassicConstants.GAME_ROOM_MAX_PLAYERS_NUMBER;

		public override int MaxSpecsNumber => ClassicConstants.GAME_ROOM_MAX_SPECS_NUMBER;

		public override int MaxTeamsNumber => 2;

		public override bool SendKeepAliveMessages => true;

		/// <summary>
		/// Counts as local as soon as either a local server or a local client exists.
		/// </summary>
		public override bool IsLocal => LocalServer != null || LocalClient != null;

        public override bool ShouldCheckProtection => true;

        public override bool IsServer => false;

		public override bool IsClient => true;

        public override bool IsServerChecker => false;


		/// <summary>
		/// IsDelayedGame is false when there is no online client, so the delay is 3 seconds in that
		/// case.
		/// </summary>
		public int GameStartAfterSec => IsDelayedGame ? 0 : 3;	// Pour la synchro des lancements

		private bool IsDelayedGame => OnlineClient != null && OnlineClient.IsDelayedGame;

		public override string TheRoomString => "le match";

		public override string ARoomString => "un match";

        public override string AppOnlineBuildNumberKey => "classijeu_online_build_number_key";
        public override string AppStoredBuildNumberKey => "classijeu_stored_build_number_key";
        public override int MaxLocalBotLevel => OnlineBotHelper.GetMaxBotLevel(true);
        public override int MaxOnlineBotLevel => OnlineBotHelper.GetMaxBotLevel(false);

        public override void InitServer(CommonUiManager onlineUiManager, int port, bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance)
        {
            // The server is stored in OnlineServer before its cache loads, so the callback can
            // tell whether it has been replaced in the meantime.
            var server = new ClassicServer(onlineUiManager, port, isMatchEnabled, isRankedMatchEnabled, isRennetoServerInMaintenance, false, ServerCheckerManager.IsWhitelistEnabled);
            OnlineServer = server;
            ModalsManager.ProgressModal.InitAndDisplay(
                "Création du serveur",
                "Chargement de la base des licencié(e)s…",
                null,
                null,
                null,
                false,
                true,
                ServerStartupProgressModalId,
                false);

            // The callback receives an error message and a readiness flag from
            // TryInitializeOnlineServerCache.
            TaskTool.RunTask(
                server.TryInitializeOnlineServerCache,
                "InitializeServerLicensedPlayersCache",
                (errorMessage, cacheReady) =>
            {
                // If another server took its place or this one is being torn down during loading,
                // only the modal is cleared and the outdated server is never started.
                if (OnlineServer != server || server.IsBeingManuallyDestructed)
                {
                    if (ModalsManager.IsProgressModalDisplayed(ServerStartupProgressModalId))
                    {
                        ModalsManager.ProgressModal.Dismiss(true);
                    }

                    return;
                }

                if (ModalsManager.IsProgressModalDisplayed(ServerStartupProgressModalId))
                {
                    ModalsManager.ProgressModal.Dismiss(true);
                }

                // Either an error or a cache that is not ready aborts startup, and the log reads
                // "snapshot-unavailable" when there is no message.
                if (errorMessage != null || !cacheReady)
                {
                    Utils.Logger.LogWarning("LICENCIES CACHE | state=server-startup-failed | error=" + (errorMessage ?? "snapshot-unavailable"));
                    DestroyOnlineServer();
                    onlineUiManager.UpdateServerButton();
                    ModalsManager.StaticDisplayAskModal(
                        "Création du serveur impossible",
                        "La base des licencié(e)s n'a pas pu être chargée. Le serveur n'a pas été démarré.\n\nConsultez le fichier log pour le diagnostic.");
                    return;
                }

                // The port is opened only after the cache is ready, and a failure to open it also
                // destroys the server.
                if (!server.StartOnlineServer())
                {
                    DestroyOnlineServer();
                    onlineUiManager.UpdateServerButton();
                    ModalsManager.StaticDisplayAskModal(
                        "Création du serveur impossible",
                        "Le port du serveur n'a pas pu être ouvert. Le serveur n'a pas été démarré.\n\nConsultez le fichier log pour le diagnostic.");
                    return;
                }

                // A new token source is created on each successful start and handed to the server
                // for its scheduled tasks.
                ScheduleTasksCancellationToken = new CancellationTokenSource();
                server.Init(ScheduleTasksCancellationToken);
                onlineUiManager.UpdateServerButton();
                onlineUiManager.ShowToast("Le serveur a bien été créé");
            });
        }

        protected override void InitLocalServer(CommonUiManager onlineUiManager)
        {
            // Unlike the online server, the local one uses port 0, enables matches and ranked
            // matches, and passes true for the sixth flag.
            LocalServer = new ClassicServer(onlineUiManager, 0, true, true, false, true, ServerCheckerManager.IsWhitelistEnabled);
        }

        public bool PrepareOnlineClient(CommonUiManager onlineUiManager, string playerId)
        {
            // Returns false without building anything when a client already exists, so an existing
            // client is never replaced.
            if (!IsOnlineClientNull)
            {
                return false;
            }

            Utils.StartupPerformanceTracker.Mark("game_server_client_preconstruction_started");
            // The client is always constructed on the main thread here, whatever thread calls this
            // method.
            OnlineClient = ThreadTool.GetOnMainThread(() => new ClassicClient(onlineUiManager, playerId, false));
            PreparedOnlineClient = OnlineClient;
            Utils.StartupPerformanceTracker.Mark("game_server_client_preconstruction_completed");
            return true;
        }

        public override bool InitClient(CommonUiManager onlineUiManager, string ipAddress, int port, string playerId)
        {
            // A client is reused only when the current client is exactly the prepared instance.
            // Both branches clear PreparedOnlineClient, so a later call cannot reuse a stale
            // client.
            if (!IsOnlineClientNull && ReferenceEquals(OnlineClient, PreparedOnlineClient))
            {
                PreparedOnlineClient = null;
                Utils.StartupPerformanceTracker.Mark("game_server_client_preconstruction_reused");
            }
            else
            {
                PreparedOnlineClient = null;
                Utils.StartupPerformanceTracker.Mark("game_server_client_construction_started");
                // Mobile builds construct the client on the main thread, and other platforms
                // construct it on the calling thread.
                OnlineClient = PlatformTool.IsMobile
                    ? ThreadTool.GetOnMainThread(() => new ClassicClient(onlineUiManager, playerId, false))
                    : new ClassicClient(onlineUiManager, playerId, false);
                Utils.StartupPerformanceTracker.Mark("game_server_client_construction_completed");
            }

            // Reused and newly built clients alike get the address and port before the base
            // initialization runs.
            OnlineClient.Init(ipAddress, port);
            return base.InitClient(onlineUiManager, ipAddress, port, playerId);
        }

        protected override bool InitLocalClient(CommonUiManager commonUiManager, string playerId)
        {
            LocalClient = new ClassicClient(commonUiManager, playerId, true);
            return base.InitLocalClient(commonUiManager, playerId);
        }

        /// <summary>
        /// IsServerChecker is false in this class, so this always equals the base value.
        /// </summary>
        public override bool ShouldBypassPassword => base.ShouldBypassPassword || IsServerChecker;

        public void SetOnlineUiManager(CommonUiManager uiManager)
        {
            SetConnectionUiManager(uiManager);
            // The null-conditional calls skip any client or server that has not been created.
            OnlineClient?.SetOnlineUiManager(uiManager);
            LocalClient?.SetOnlineUiManager(uiManager);
            OnlineServer?.SetOnlineUiManager(uiManager);
            LocalServer?.SetOnlineUiManager(uiManager);
        }
    }
}
