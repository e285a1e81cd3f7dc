/*
 * Runs the license-key, player-lookup, game-server login and tester-subscription flows. Each flow
 * hands its blocking work to a worker through TaskTool or Task.Run and ends in a callback that
 * reports the outcome. Several flows open a progress modal first and dismiss it in that callback
 * before showing an error or success modal. Worker results come back as an error string, with null
 * meaning success, or as a pair or tuple holding that string plus one flag. The callbacks merge
 * the task-level error with the result-level one, with the task error taking precedence.
 * ServerLoginTask chains the website login, socket client setup and the connect request, and
 * resets the mobile client it prepared if the attempt fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientServer;
using Firebase.Analytics;
using Game;
using Managers.UiManager;
using Modal;
using Pages;
using Platforms;
using Tools;
using Utils;

namespace Security
{
    /// <summary>
    /// Activates a license key in two stages. It builds the activation URL on the calling thread,
    /// then calls the activation on a worker. The key is passed to the success callback only when
    /// neither stage reported an error.
    /// </summary>
    public static class ActivateKeyTask
    {
        private static void KeyActivationFailure(string errorMessage)
        {
            Logger.Log("Key activation failure [error = " + errorMessage + "]");
            ModalsManager.StaticDisplayAskModal("Erreur", errorMessage, null, true);
        }

        public static void Execute(string activationKey, Action<string> keyActivatedSuccessfullyAction)
        {
            ModalsManager.ProgressModal.InitAndDisplay("Activation de la clé",
                "Veuillez patienter pendant que la clé est activée...");

            string url;
            // GetActivationKeyUrl returns an error message, null on success, and hands the URL
            // back through the out parameter. url is only used when urlErrorMessage is null.
            string urlErrorMessage = SecurityTool.Get().GetActivationKeyUrl(activationKey, out url);

            // This local function serves both as the TaskTool completion callback and as the
            // direct handler for the URL error path. Either way, the progress modal opened above
            // is dismissed on every exit route.
            void EndAction(string taskErrorMessage, string resultErrorMessage)
            {
                //retrieve potential errors
                string errorMessage = taskErrorMessage ?? resultErrorMessage;

                //stop progress modal
                ModalsManager.ProgressModal.Dismiss();

                //if an error occurred
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    // Reached only for a non-blank message. An empty or whitespace-only error
                    // falls through to the success callback below.
                    KeyActivationFailure(errorMessage); //display error
                    return;
                }

                keyActivatedSuccessfullyAction?.Invoke(activationKey);
            }

            // A URL error skips the worker entirely. EndAction is called directly so the modal
            // still closes and the error is shown.
            if (urlErrorMessage != null)
            {
                EndAction(urlErrorMessage, null);
                return;
            }

            // Run executes through TaskTool, and its returned string reaches EndAction as the
            // result error.
            TaskTool.RunTask(() => Run(activationKey, url), nameof(ActivateKeyTask), EndAction);
        }

        private static string Run(string activationKey, string url)
        {
            return SecurityTool.Get().ActivateKey(activationKey, url);
        }
    }

    /// <summary>
    /// Deactivates the key on this device. On success it clears the stored license number and shows
    /// a modal whose close action shuts the app.
    /// </summary>
    public static class DeactivateKeyTask
    {
        private static void KeyActivationFailure(string errorMessage)
        {
            Logger.Log("Key deactivation failure [error = " + errorMessage + "]");
            ModalsManager.StaticDisplayAskModal("Erreur", errorMessage, null, true);
        }

        private static void KeyActivationSuccess()
        {
            Logger.Log("Key deactivation success");
            ModalsManager.StaticDisplayAskModal("Désactivation",
                "Votre clé a été désactivée sur cet appareil, ClassiJeu va maintenant se fermer.",
                PlatformDependant.CloseApp);
        }

        public static void Execute()
        {
            ModalsManager.ProgressModal.InitAndDisplay("Désactivation de la clé",
                "Veuillez patienter pendant que la clé est désactivée...");
            TaskTool.RunTask(Run, nameof(DeactivateKeyTask), EndAction);
        }

        private static string Run()
        {
            return SecurityTool.Get().DeactivateKey();
        }

        /// <summary>
        /// Unlike activation, success here requires a null message. An empty string returned by the
        /// worker counts as a failure and is shown as the error.
        /// </summary>
        private static void EndAction(string taskErrorMessage, string resultErrorMessage)
        {
            //retrieve potential errors
            string errorMessage = taskErrorMessage ?? resultErrorMessage;

            //stop progress modal
            ModalsManager.ProgressModal.Dismiss();

            //if there is no error
            if (errorMessage == null)
            {
                //reset license number
                PlayerPrefsTool.DeleteKeys(new[] { "player_license_number_key" });

                // The stored license number is deleted before this modal appears, so it is already
                // gone when closing the modal shuts the app.
                KeyActivationSuccess();
            }
            else
                KeyActivationFailure(errorMessage); //display error
        }
    }

    /// <summary>
    /// Asks SecurityTool to extend access validation for a license or club code and a jti, without
    /// showing any modal. It forwards an error message plus the nullable isKo flag to endAction.
    /// </summary>
    public static class ExtendActivationKeyTask
    {
        public static void Execute(string licenseOrClubCode, string jti, Action<string, bool?> endAction)
        {
            TaskTool.RunTask(() => Run(licenseOrClubCode, jti), nameof(ExtendActivationKeyTask),
            (taskErrorMessage, result) =>
            {
                // Error precedence is the task's own message first, then the worker's message in
                // result.first.
                string errorMessage;
                if (taskErrorMessage != null)
                    errorMessage = taskErrorMessage;
                else
                    errorMessage = result?.first;

                // A null result with no task error becomes a no-response message. This way
                // endAction never gets a null error together with a missing result.
                if (errorMessage == null && result == null)
                    errorMessage = "Aucune réponse n'a été retournée.";

                // result?.second is null whenever result is null, so callers receive a null flag
                // on failures that produced no pair.
                endAction?.Invoke(errorMessage, result?.second);
            });
        }

        /// <summary>
        /// Wraps the error message and the out flag into one Pair so the task can return both as a
        /// single result.
        /// </summary>
        private static Pair<string, bool?> Run(string licenseOrClubCode, string jti)
        {
            string errorMessage = SecurityTool.Get().TryExtendAccessValidation(licenseOrClubCode, jti, out bool? isKo);
            return new Pair<string, bool?>(errorMessage, isKo);
        }
    }

    /// <summary>
    /// Resolves which licensed player is using the app. On desktop with TryPickPlayerFromJwt set,
    /// it looks the player up directly. If no player comes back, it shows a chooser over the
    /// licensed-player list.
    /// </summary>
    public class RetrievePlayerInDatabaseTask
    {
        public RetrievePlayerInDatabaseTask(IChoosePlayerHandler choosePlayerHandler, bool tryPickPlayerFromJwt,
            IdentificationType identificationType, bool trySkipPasswordStep = false, string preferredPlayerId = null)
        {
            this.ChoosePlayerHandler = choosePlayerHandler;
            this.TryPickPlayerFromJwt = tryPickPlayerFromJwt;
            this.IdentificationType = identificationType;
            this.TrySkipPasswordStep = trySkipPasswordStep;
            this.PreferredPlayerId = preferredPlayerId;
        }

        private IChoosePlayerHandler ChoosePlayerHandler { get; }

        private bool TryPickPlayerFromJwt { get; }

        private IdentificationType IdentificationType { get; }

        private bool TrySkipPasswordStep { get; }

        private string PreferredPlayerId { get; }

        public async void Execute()
        {
            // The list preload starts before the direct lookup so both can run at the same time.
            // Its result is awaited only when no player was found.
            Task<List<TournamentPlayer>> playersLoadingTask = DatabaseTool.PreloadLicensedPlayersListAsync();
            // The progress modal is shown only when the list is not cached yet. The same flag
            // decides the dismissal below, so showing and dismissing stay paired.
            bool shouldDisplayProgressModal = !DatabaseTool.IsLicensedPlayersListCached;
            string progressTitle = TryPickPlayerFromJwt ? "Récupération des informations" : "Récupération de la liste";
            string progressMessage = TryPickPlayerFromJwt
                ? "Veuillez patienter pendant que la personne est identifiée dans la base de données..."
                : "Veuillez patienter pendant que la liste des licencié(e)s est récupérée...";

            if (shouldDisplayProgressModal)
                ModalsManager.ProgressModal.InitAndDisplay(progressTitle, progressMessage);

            TournamentPlayer player = await this.FindPlayerAsync();
            // When a player was found, the preload is not awaited and an empty list is used
            // instead, because the chooser is not shown in that case.
            List<TournamentPlayer> players = player == null ? await playersLoadingTask : new List<TournamentPlayer>();

            if (shouldDisplayProgressModal)
                ModalsManager.ProgressModal.Dismiss();

            if (player != null)
            {
                this.ChoosePlayerHandler.PlayerChosen(player, this.IdentificationType,
                    this.TrySkipPasswordStep);
            }
            else
                Managers.UiManager.CommonUiManager.ModalsManager.DisplayChooseLicenciePlayerModal(
                    this.ChoosePlayerHandler, players ?? new List<TournamentPlayer>(), this.IdentificationType);
        }

        private Task<TournamentPlayer> FindPlayerAsync()
        {
            // The direct lookup only happens on desktop with TryPickPlayerFromJwt set. Every other
            // case returns an already completed null task, so Execute goes straight to the
            // chooser.
            if (!PlatformTool.IsDesktop || !this.TryPickPlayerFromJwt)
                return Task.FromResult<TournamentPlayer>(null);

            // The database lookup runs on the thread pool. PreferredPlayerId, when given, takes
            // priority over the license number held by SecurityTool.
            return Task.Run(() => DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase(
                this.PreferredPlayerId ?? SecurityTool.CurrentPlayerLicenseNumber, true));
        }
    }

    /// <summary>
    /// Logs a player into the game server in three steps: an optional website login with the
    /// password, then socket client initialization, then a player connection or health-check
    /// request. Failures are reported through LoginFailedAction.
    /// </summary>
    public class ServerLoginTask
    {
        /// <summary>
        /// Called on failure with the wrong-password flag, the error message and the game type
        /// name. It also receives an action that clears the password field after a wrong password.
        /// </summary>
        private Action<bool, string, string, Action> LoginFailedAction { get; }

        private bool DisplayProgressModal { get; }

        private bool IsSilentStartupConnection { get; }

        /// <summary>
        /// Set in Execute on mobile only. OnPostExecute reads it to reset the online client after a
        /// failed attempt.
        /// </summary>
        private bool HasPreparedMobileClient { get; set; }

        public ServerLoginTask(CommonUiManager onlineUiManager, string playerId, string password,
            IdentificationType identificationType, bool forceConnection, Action<bool, string, string, Action> loginFailedAction,
                bool displayProgressModal = true, bool isSilentStartupConnection = false)
        {
            this.OnlineUiManager = onlineUiManager;
            this.IdentificationType = identificationType;
            this.PlayerId = playerId;
            this.Password = password;
            this.ForceConnection = forceConnection;
            this.LoginFailedAction = loginFailedAction;
            this.DisplayProgressModal = displayProgressModal;
            this.IsSilentStartupConnection = isSilentStartupConnection;
        }

        private CommonUiManager OnlineUiManager { get; }

        private IdentificationType IdentificationType { get; }

        private string PlayerId { get; }

        private string Password { get; }

        ///<summary> Indicator that the player must be logged in without the website login step. </summary>
        private bool ForceConnection { get; set; }

        private static ClassicConnector Connector => ConnectorManager.Connector;

        ///<summary> <c>true</c> only for desktop clients that are not <b>ServerChecker</b> and have <c>Connector.ShouldBypassPassword</c> to <c>false</c>.
        ///Mobile clients, <b>ServerChecker</b> or skip-password platform sessions do not need this logging step. </summary>
        private static bool NeedsLogToRenneto => PlatformTool.IsDesktop && !Connector.IsServerChecker && !Connector.ShouldBypassPassword;

        /// <summary>
        /// Runs as the TaskTool completion callback. A non-null error stops the connection attempt,
        /// undoes the client preparation and reports the failure. Otherwise it stores the login
        /// when needed and closes the password modal.
        /// </summary>
        private void OnPostExecute(bool isWrongPassword, string errorMessage)
        {
            if (errorMessage != null)
            {
                ConnectionPerformanceTracker.Complete("game_server_login_failed");
                Connector.IsTryingToConnectToServer = false;
                if (this.HasPreparedMobileClient)
                {
                    Connector.ResetOnlineClient();
                }
                // && binds before ||, so the modal is dismissed in two cases: when this task
                // displayed one, or when a silent startup connection's own progress modal is open.
                if (DisplayProgressModal || IsSilentStartupConnection &&
                    ModalsManager.IsProgressModalDisplayed("silent_startup_game_server_connection"))
                    ModalsManager.ProgressModal.Dismiss();

                if (IsSilentStartupConnection)
                    Logger.Log("Silent game-server startup connection failed: " + errorMessage);

                // The action handed to the failure handler resets the password field only after a
                // wrong password, and only if the password modal is still open. Its argument is
                // true on non-mobile platforms.
                LoginFailedAction?.Invoke(isWrongPassword, errorMessage, this.GameTypeName, () =>
                {
                    if (isWrongPassword)
                    {
                        if(ModalsManager.IsPlayerPasswordModalDisplayed)
                            ModalsManager.PlayerPasswordModal.ResetPasswordField(!PlatformTool.IsMobile);
                    }
                });
                return;
            }

            //  at this point, error message is null so the login to the game server was successful

            bool shouldStoreLogin = NeedsLogToRenneto || Connector.IsServerChecker;
            // The server checker also stores the login, even though NeedsLogToRenneto excludes
            // it.
            if (shouldStoreLogin) //mobile clients are not logged to the website, only desktop
            {
                // Forced connections skip the website login in Run, so their credentials are not
                // stored.
                if (!ForceConnection)
                    PlayerStoringInfoHelper.TryStorePlayerLogin(PlayerId, Password);
            }

            //if the modal is displayed, dismiss it
            if (ModalsManager.IsPlayerPasswordModalDisplayed)
                ModalsManager.PlayerPasswordModal.Dismiss();
        }

        /// <summary>
        /// This is the name passed to LoginFailedAction. ClassicGameServer yields a name, and any
        /// value other than the two listed cases throws.
        /// </summary>
        private string GameTypeName
        {
            get
            {
                switch (this.IdentificationType)
                {
                    case IdentificationType.ClassicGameServer:
                        return "ClassiJeu";
                    case IdentificationType.ClassicLicencie:
                        AssertTool.ShouldNotBeCalled();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(this.IdentificationType));
                }
                return null;
            }
        }

        /// <summary>
        /// ConnectionPerformanceTracker marks record each stage of the login. On mobile, the online
        /// client is prepared on the calling thread before the worker is queued.
        /// </summary>
        public void Execute()
        {
            ConnectionPerformanceTracker.EnsureStarted("game_server_login");
            if (DisplayProgressModal)
                ModalsManager.ProgressModal.InitAndDisplay("Connexion au serveur",
                    "Veuillez patienter pendant la connexion au serveur...");
            ConnectionPerformanceTracker.Mark("game_server_progress_modal_displayed");

            if (PlatformTool.IsMobile)
                this.HasPreparedMobileClient = Connector.PrepareOnlineClient(this.OnlineUiManager, this.PlayerId);
            ConnectionPerformanceTracker.Mark("game_server_client_prepared");

            TaskTool.RunTaskAsync(this.Run, nameof(ServerLoginTask), (taskErrorMessage, resultErrorMessage) =>
            {
                // Run returns the pair (isWrongPassword, error). A task-level error takes
                // precedence over the tuple's message, and a missing tuple counts as not a wrong
                // password.
                string errorMessage = taskErrorMessage ?? resultErrorMessage?.Item2;
                bool isWrongPassword = resultErrorMessage?.Item1 ?? false;
                OnPostExecute(isWrongPassword, errorMessage);
            });
            ConnectionPerformanceTracker.Mark("game_server_worker_queued");
        }

        /// <summary>
        /// The website login runs first, but only when it is required and the connection is not
        /// forced. Any login error is treated as a wrong password and skips the socket step. Errors
        /// from the socket step leave isWrongPassword false.
        /// </summary>
        private async Task<Tuple<bool, string>> Run()
        {
            ConnectionPerformanceTracker.Mark("game_server_worker_started");
            StartupPerformanceTracker.Mark("game_server_login_worker_started");

            //log and try to connect to server
            string errorMessage = NeedsLogToRenneto && !this.ForceConnection
                ? await LoginTool.Login(this.PlayerId, this.Password) //log site like website
                : null; //no login
            ConnectionPerformanceTracker.Mark("game_server_authentication_completed");
            StartupPerformanceTracker.Mark("game_server_authentication_completed");

            bool isWrongPassword = errorMessage != null;
            if (errorMessage == null) //try to establish socket connection
            {
                try
                {
                    errorMessage = this.TryConnectToServer(this.OnlineUiManager, this.PlayerId,
                        this.ForceConnection);
                }
                catch (Exception e)
                {
                    Logger.LogError("CLASSIC ERROR | ServerLoginTask.Run | " + e);
                    // Exceptions from client setup or from the connect request become the generic
                    // retry message instead of leaving the worker.
                    errorMessage = ConnectionFailedMessage;
                }
            }

            return new Tuple<bool, string>(isWrongPassword, errorMessage);
        }

        ///<summary> Returns <c>null</c> if the connection is successfully established,
        ///an error message otherwise. </summary>
        private string TryConnectToServer(CommonUiManager onlineUiManager, string playerId, bool forceConnection = false)
        {
            // Test player ids use the test port and every other id uses the default port. Both
            // connect to the default address.
            int port = GetServerPort(playerId);

            return this.TryConnectToServer(onlineUiManager, Connector.DefaultServerIpAddr, port, playerId,
                forceConnection);
        }

        private static int GetServerPort(string playerId)
        {
            return TestTool.IsTestPlayerId(playerId) ? Connector.TestServerPort : Connector.DefaultServerPort;
        }

        /// <summary>
        /// Returns null once the connect request has been sent. A failed init disconnects the
        /// connector before returning the generic message.
        /// </summary>
        private string TryConnectToServer(CommonUiManager onlineUiManager, string ipAddress, int port, string playerId,
            bool forceConnection)
        {
            //init client and dispatcher
            if (InitClient(onlineUiManager, ipAddress, port, playerId))
            {
                StartupPerformanceTracker.Mark("game_server_socket_ready");
                // Runs synchronously on the main thread, so any leftover disconnected-from-server
                // dialog is closed before the connect request goes out.
                ThreadTool.RunOnMainThreadSynchronously(() =>
                {
                    var disconnectedModal = ModalsManager.FindDialogById("disconnected_from_server");
                    disconnectedModal?.Dismiss();
                });

                //connect to server
                if (!ConnectToServer(forceConnection)) //  failed to connect
                    return ConnectionFailedMessage;
            }
            else //connection was a failure
            {
                Connector.DisconnectFromOnlineServer();
                return ConnectionFailedMessage;
            }

            return null;
        }

        /// <summary>
        /// Mobile users also get a hint about turning off the automatic server connection in the
        /// settings.
        /// </summary>
        private static string ConnectionFailedMessage =>
            "Veuillez réessayer puis contactez la RenneTo si le problème persiste." +
            (PlatformTool.IsMobile
                ? "\n\nVous pouvez désactiver la connexion automatique au serveur dans les paramètres, en haut à droite du menu principal."
                : "");

        private static bool InitClient(CommonUiManager onlineUiManager, string ipAddress, int port, string playerId)
        {
            return Connector.InitClient(onlineUiManager, ipAddress, port, playerId);
        }

        /// <summary>
        /// Returns false when there is no client, when the client is being torn down, or when its
        /// transport is not alive. A server checker sends a health check instead of a player
        /// connection request.
        /// </summary>
        private bool ConnectToServer(bool forceConnection)
        {
            ClassicClient onlineClient = Connector.OnlineClient;
            if (onlineClient == null || onlineClient.IsBeingManuallyDestructed || !onlineClient.IsTransportConnectionAlive)
                return false;

            if (Connector.IsServerChecker)
            {
                onlineClient.SendServerHealthCheck();
                ConnectionPerformanceTracker.Mark("game_server_health_check_request_sent");
                if (this.OnlineUiManager is MenuUiManager menuUiManager)
                    ServerCheckerManager.ConnectedToServer(menuUiManager);
                return true;
            }

            // Stored first and last names are sent only for players identified as non-licensed.
            // For everyone else, nulls are sent.
            string storedFirstName = Connector.IsNotLicencieIdentified ? ClientServer.AccountInfo.StoredNotLicencieFirstName : null;
            string storedLastName = Connector.IsNotLicencieIdentified ? ClientServer.AccountInfo.StoredNotLicencieLastName : null;
            onlineClient.SendTryConnectAsPlayer(storedFirstName, storedLastName, forceConnection);
            ConnectionPerformanceTracker.Mark("game_server_connection_request_sent");
            StartupPerformanceTracker.Mark("game_server_player_connection_request_sent");
            return true;
        }
    }

    /// <summary>
    /// Sends the player's answer to the tester invitation. It then shows a modal that confirms the
    /// subscription or the refusal, or that reports an error with the failure text appended.
    /// </summary>
    public static class SubscribeAsTesterTask
    {
        public static void Execute(string licenseNumber, bool setAsTester)
        {
            ModalsManager.ProgressModal.InitAndDisplay("Envoi de la réponse",
                "Veuillez patienter pendant que votre réponse est envoyée...");

            TaskTool.RunTaskAsync(() => Run(licenseNumber, setAsTester), nameof(SubscribeAsTesterTask),
            (taskErrorMessage, resultErrorMessage) =>
            {
                //retrieve potential errors
                string errorMessage = taskErrorMessage ?? resultErrorMessage;

                //stop progress modal
                ModalsManager.ProgressModal.Dismiss();

                //prepare modal message
                string modalMessage;

                //if something wrong happened
                if(!string.IsNullOrWhiteSpace(errorMessage))
                    modalMessage = "Problème lors de l'envoi de votre réponse, merci de " +
                        "//nous contacter à l'adresse app@support.example//.\n\n" + errorMessage;
                
                //else (it was a success)
                else
                    modalMessage = setAsTester ? "Votre inscription en tant que testeur" +
                        "\uFEFF(se) //est bien validée//, nous vous en remercions.\n\n" +
                        "Nous reviendrons vers vous par email en temps voulu." : "Votre refus //est bien validé//, " +
                        "contactez-nous à l'adresse //app@support.example// si vous changez d'avis.";

                //display a modal with the user's subscription status
                ModalsManager.StaticDisplayAskModal(modalMessage, true);
            });
        }

        /// <summary>
        /// Returns TesterTool's message. The callback in Execute treats a null or blank value as
        /// success.
        /// </summary>
        private static async Task<string> Run(string licenseNumber, bool setAsTester)
        {
            return await TesterTool.SubscribeAsTester(licenseNumber, setAsTester);
        }

        /// <summary>
        /// Sets the tester status directly through TesterTool with the pt argument, without any
        /// modal, and hands back TesterTool's string result.
        /// </summary>
        public static async Task<string> Admin_ManuallySetTesterStatus(string licenseNumber, bool isTester, string pt)
        {
            return await TesterTool.SetTesterStatus(licenseNumber, isTester, pt);
        }
    }
}
