/*
 * Runs the menu screen. Callbacks from the connector and the account, purchase and version tasks
 * come in here, and the class turns each one into button, layout and modal changes. The rest of
 * its state handling is built around that. On mobile it runs a silent reconnection loop after the
 * app comes back from the background or from the game scene. That loop is bounded by a maximum
 * attempt count, a per-attempt timeout and a cancellation token, and it can hold one user action
 * until the connection is back. Subscription purchases and restores are started here, and their
 * results are polled every frame from Update. The class loads the game scene, reusing a scene
 * preloaded from a notification when one exists. Server and server-checker instances get toggles
 * that edit the static ServerCheckerManager flags and push them to the online server. Start must
 * run Init first, because Init registers this manager with the connector and later callbacks are
 * routed to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Account;
using ClientServer;
using Game;
using Managers.Game;
using Managers.MainMenu;
using Managers.Menus;
using Managers.Purchase;
using Modal;
using Platforms;
using Security;
using TMPro;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Managers.UiManager
{
    /// <summary>
    /// Menu UI manager for both client and server instances. Implementing IChoosePlayerHandler lets
    /// the licencié player list send the chosen player back through PlayerChosen.
    /// </summary>
    public class MenuUiManager : CommonUiManager, Pages.IChoosePlayerHandler
    {
        /// <summary>
        /// Id of the progress modal shown by DisplaySilentStartupGameServerProgressModalIfNeeded.
        /// The modal is displayed with this id so it can be found by id later.
        /// </summary>
        public const string SilentStartupGameServerProgressModalId = "silent_startup_game_server_connection";
        /// <summary>
        /// ConnectionToServerOkUiUpdate uses this id to dismiss a leftover "already connected"
        /// question once a remote connection succeeds.
        /// </summary>
        private const string AlreadyConnectedPlayerModalId = "already_connected_player";
        /// <summary>
        /// HandleSubscriptionResult checks this id so it only dismisses the progress modal that
        /// StartSubscriptionOperation opened.
        /// </summary>
        private const string SubscriptionProgressModalId = "annual_subscription_purchase";
        /// <summary>
        /// Reconnection tuning: at most 3 attempts. The retry after the first failure waits 1000 ms
        /// and later retries wait 10000 ms. An attempt still connecting after 12000 ms is
        /// abandoned. Traced: attempt 1 fails, attempt 2 starts 1 s later, fails, attempt 3 starts
        /// 10 s later, and a third failure ends the flow.
        /// </summary>
        private const int MobileBackgroundReconnectionMaxAttempts = 3;
        private const int MobileBackgroundReconnectionFirstRetryDelayMs = 1000;
        private const int MobileBackgroundReconnectionRetryDelayMs = 10000;
        private const int MobileBackgroundReconnectionAttemptTimeoutMs = 12000;

        /// <summary>
        /// Only used here as the handler of the "Désactiver la clé" button in IdentifyPlayer.
        /// </summary>
        public MainMenuManager mainMenuManager;

        public Button hotlineButton;
        public Button desktopDisconnectButton;
        public Button aboutButton;
        public GameObject connectedPlayerButtonsLayout;
        public GameObject trainingButtonLayout;
        public GameObject connectButtonLayout;
        public TextMeshProUGUI connectButtonText;
        public GameObject newVersionButtonLayout;

        /// <summary>
        /// Shown only on non-client (server) instances, see InitServerManagementLayout.
        /// </summary>
        public GameObject serverManagementLayout;
        public TextMeshProUGUI serverButtonText;
        /// <summary>
        /// Shown only when the connector runs as a server checker.
        /// </summary>
        public GameObject serverCheckerLayout;
        /// <summary>
        /// The same key is used to show the expired dialog and, in TryUnlockAppAfterFreeGames, to
        /// dismiss it before the offers modal opens.
        /// </summary>
        public const string SUBSCRIPTION_EXPIRED_DIALOG_KEY = "subscription_expired_dialog";
        private const string InvitationReceivedModalId = "invitation_received_dialog";

        /// <summary>
        /// Hidden on server and server-checker instances by InitDelayedGamesPanel.
        /// </summary>
        public GameObject delayedGamesPanel;
        /// <summary>
        /// The desktop and mobile list managers are picked by the DelayedGamesInProgressListManager
        /// and DelayedGamesEndedListManager properties according to the platform.
        /// </summary>
        public DelayedGamesSectionManager delayedGamesInProgressListManager;
        public DelayedGamesSectionManager delayedGamesEndedListManager;
        public DelayedGamesSectionManager mobileDelayedGamesInProgressListManager;
        public DelayedGamesSectionManager mobileDelayedGamesEndedListManager;

        /// <summary>
        /// These toggles mirror the static ServerCheckerManager flags. They are set with
        /// SetIsOnWithoutNotify, so syncing them from code never triggers their click handlers.
        /// </summary>
        public Toggle enableWhiteListToggle;
        public Toggle enableMatchToggle;
        public Toggle enableRankedMatchToggle;
        public Toggle enableRennetoServerMaintenanceToggle;
        public TMP_Text enableRennetoServerMaintenanceToggleText;
        public Toggle enableServerCheckerToggle;
        /// <summary>
        /// Lets TriggerMaintenanceEnd dismiss the dialog that TriggerMaintenanceStart opened.
        /// </summary>
        private const string MAINTENANCE_STARTED_AUTOMATICALLY_MODAL_ID = "maintenance_started_automatically_dialog";

        /// <summary>
        /// Its bottom padding is set once, in InitMobileMenuLayout.
        /// </summary>
        public VerticalLayoutGroup mainMobileVerticalLayout;
        /// <summary>
        /// UpdateMobileMenuLayout shows exactly one of these three layouts: not identified,
        /// identified but offline, or connected.
        /// </summary>
        public GameObject mobileNotIdentifiedLayout;
        public GameObject mobileNotConnectedLayout;
        public GameObject mobileConnectedLayout;
        public GameObject mobileConnectedPlayersButton;
        public GameObject mobileRankingButton;
        public GameObject freeGamesStillTextLayout;
        public LayoutElement freeGamesStillTextLayoutElement;
        public TMP_Text freeGamesStillText;
        public GameObject mobileDelayedGamesPanel;
        public GameObject mobileUnlockButtonLayout;
        public GameObject mobileBackgroundReconnectionIndicator;
        public Image mobileBackgroundReconnectionIndicatorImage;
        public Button mobileCreateRoomButton;
        public Button mobileJoinRoomButton;
        public Button mobileRetrieveMatchButton;

        /// <summary>
        /// Scene load started by PreloadGameSceneForNotification. TryLoadGameScene takes it and
        /// sets this back to null, so one preload is activated at most once.
        /// </summary>
        private AsyncOperation NotificationGameSceneLoadOperation { get; set; }
        /// <summary>
        /// Set by FadeIn when the menu must stay opaque. Cleared either by
        /// RevealNotificationLaunchTransitionIfNeeded, which fades the menu in, or by
        /// TryLoadGameScene, which completes the opaque transition into the game scene.
        /// </summary>
        private bool IsNotificationLaunchTransitionHeld { get; set; }
        /// <summary>
        /// Owns the delayed retry and timeout callbacks of the current reconnection flow. Null
        /// means no flow currently owns any callback.
        /// </summary>
        private CancellationTokenSource MobileBackgroundReconnectionCts { get; set; }
        /// <summary>
        /// Attempts made in the current flow. StartMobileBackgroundReconnection resets it to 0, and
        /// StartNextMobileBackgroundReconnectionAttempt increments it.
        /// </summary>
        private int MobileBackgroundReconnectionAttempts { get; set; }
        /// <summary>
        /// True while a delayed retry is queued. A timeout and a real failure can both report the
        /// same attempt, and this flag stops them from queuing two retries.
        /// </summary>
        private bool IsMobileBackgroundReconnectionRetryScheduled { get; set; }
        /// <summary>
        /// Set on pause when the client was connected or reconnecting, then read on resume. While
        /// it is true, ClientErrorWhileListeningMessages leaves recovery to the resume path.
        /// </summary>
        private bool WasOnlineClientConnectedWhenBackgrounded { get; set; }
        /// <summary>
        /// At most one deferred action, stored by TryExecuteOnlineAction.
        /// CompleteMobileBackgroundReconnection runs it, while failure, cancellation or the
        /// progress modal's cancel drop it.
        /// </summary>
        private Action PendingOnlineActionAfterReconnection { get; set; }
        public bool IsMobileBackgroundReconnectionInProgress { get; private set; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each &amp;&amp; pair is one alternative. The
        /// property is true on mobile only. It holds while reconnecting, after going to the
        /// background connected, while connected with the delayed games list still loading, while a
        /// recovery after an unexpected disconnection is pending, or when a reconnection is pending
        /// and a delayed games snapshot was saved.
        /// </summary>
        public bool ShouldKeepMobileDelayedGamesVisible =>
            Tools.PlatformTool.IsMobile &&
            (IsMobileBackgroundReconnectionInProgress ||
             WasOnlineClientConnectedWhenBackgrounded ||
             CommonUiManager.Connector.IsOnlineClientConnected &&
             (CommonUiManager.OnlineClient?.IsDelayedGamesListLoading ?? false) ||
             CommonUiManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection ||
             CommonUiManager.Connector.ShouldReconnectToOnlineServerWhenMenuIsReady &&
             CommonUiManager.Connector.MobileDelayedGamesSnapshotForRecovery != null);

        /// <summary>
        /// Runs every frame: keeps the reconnection indicator spinning and polls for a finished
        /// store operation. Because of this polling, purchase results are handled on the main
        /// thread.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            Tools.UiTool.RotateProgressIcon(mobileBackgroundReconnectionIndicatorImage);
            HandleSubscriptionResult();
        }

        /// <summary>
        /// Init must come first because it registers this manager with the connector. Only after
        /// that does it start the reconnection that follows a return from the game scene, and
        /// resume any pending store purchases.
        /// </summary>
        protected void Start()
        {
            Utils.StartupPerformanceTracker.Mark("menu_ui_initialization_started");
            Init();
            Utils.StartupPerformanceTracker.Mark("menu_ui_initialization_completed");
            TryReconnectToOnlineServerAfterGameDisconnection();
            IapManagerStatic.ResumePendingPurchases();
        }

        /// <summary>
        /// Runs only when the connector asked for a reconnection once the menu is ready. The flag
        /// is cleared before the silent reconnection flow starts, so it is consumed only once.
        /// </summary>
        private void TryReconnectToOnlineServerAfterGameDisconnection()
        {
            if (!CommonUiManager.Connector.ShouldReconnectToOnlineServerWhenMenuIsReady)
            {
                return;
            }

            CommonUiManager.Connector.ShouldReconnectToOnlineServerWhenMenuIsReady = false;
            Utils.Logger.Log("Starting silent server reconnection after returning from the mobile game scene.");
            WasOnlineClientConnectedWhenBackgrounded = true;
            StartMobileBackgroundReconnection();
        }

        /// <summary>
        /// Server flags are set up before anything else, and the delayed games panel is built
        /// before the mobile layout reads connection state. Registering with the connector comes
        /// last, once every widget is ready to be updated by callbacks.
        /// </summary>
        private void Init()
        {
            InitServerManagementLayout();
            TryUpdateFreeGamesPlayedNumberFromServer();
            InitTextsFont();
            InitFreeGamesLayout();
            InitDelayedGamesPanel();
            InitMobileMenuLayout();
            UpdateWindowTitle();
            TryUnlockApp();
            CommonUiManager.Connector.SetOnlineUiManager(this);
        }

        private void InitMobileMenuLayout()
        {
            // Phones get no bottom padding, other devices get 20.
            mainMobileVerticalLayout.padding.bottom = Tools.PlatformTool.IsPhone ? 0 : 20;
            UpdateMobileMenuLayout();
        }

        private void InitFreeGamesLayout()
        {
            // On tablets the "free games left" text keeps its preferred height (flexible 0).
            // Elsewhere it takes spare height (flexible 1).
            freeGamesStillTextLayoutElement.flexibleHeight = Tools.PlatformTool.IsTablet ? 0 : 1;
        }

        private void InitTextsFont()
        {
            connectButtonText.font = Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType);
            freeGamesStillText.font = Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType);
            serverButtonText.font = Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType);
            enableRennetoServerMaintenanceToggleText.font = Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType, false, false);
        }

        /// <summary>
        /// A non-client instance (a server) resets every ServerCheckerManager flag to its default:
        /// whitelist off, matches on, ranked matches on, no maintenance, no scheduled start. It
        /// then syncs its toggles. A client running as a server checker instead syncs the checker
        /// toggle and schedules its first availability check through InvokeTool with a delay of 30.
        /// </summary>
        private void InitServerManagementLayout()
        {
            serverManagementLayout.SetActive(!CommonUiManager.Connector.IsClient);
            serverCheckerLayout.SetActive(CommonUiManager.Connector.IsServerChecker);

            // The checker flag is copied for every instance type, so plain clients end up with
            // checks disabled.
            ServerCheckerManager.IsServerCheckEnabled = CommonUiManager.Connector.IsServerChecker;

            if (!CommonUiManager.Connector.IsClient)
            {
                ServerCheckerManager.IsWhitelistEnabled = false;
                ServerCheckerManager.IsMatchEnabled = true;
                ServerCheckerManager.IsRankedMatchEnabled = true;
                ServerCheckerManager.IsRennetoServerInMaintenance = false;
                ServerCheckerManager.RennetoServerMaintenanceStartTime = null;
                InitServerCheckboxes();
            }
            else if (CommonUiManager.Connector.IsServerChecker)
            {
                InitServerCheckerToggle();
                Tools.InvokeTool.Invoke(this, () => ServerCheckerManager.CheckServerAvailability(this), 30);
            }
        }

        /// <summary>
        /// One-shot request from the connector. The flag is cleared before the unlock flow opens,
        /// so returning to the menu does not reopen it.
        /// </summary>
        private void TryUnlockApp()
        {
            if (CommonUiManager.Connector.IsTryingToUnlockApp)
            {
                CommonUiManager.Connector.IsTryingToUnlockApp = false;
                TryUnlockAppAfterFreeGames();
            }
        }

        /// <summary>
        /// With holdForNotificationLaunch the scene transition stays opaque instead of fading in,
        /// and no menu fade happens until RevealNotificationLaunchTransitionIfNeeded or
        /// TryLoadGameScene ends the hold.
        /// </summary>
        public void FadeIn(bool holdForNotificationLaunch = false)
        {
            IsNotificationLaunchTransitionHeld = holdForNotificationLaunch;
            if (holdForNotificationLaunch)
            {
                sceneTransitionManager.HoldOpaqueTransition();
                return;
            }

            sceneTransitionManager.FadeInTransition();
        }

        /// <summary>
        /// When the base class had nothing to close, the back key becomes a quit request. True is
        /// returned so the key counts as handled.
        /// </summary>
        protected override bool BackKeyPressed()
        {
            var normalBackKeyExecuted = base.BackKeyPressed();

            if (!normalBackKeyExecuted)
            {
                TryToQuit();
                return true;
            }

            return normalBackKeyExecuted;
        }

        protected override void TryToQuit(bool forceCloseApp = false)
        {
            // After the base quit attempt, the window is brought to the front.
            base.TryToQuit(forceCloseApp);
            PlatformDependant.Get().BringWindowToFront();
        }

        /// <summary>
        /// In the menu, creating a match means opening the game start modal with the given options.
        /// Nothing is created until that modal is confirmed.
        /// </summary>
        public override void CreateMatch(ClassicClient client, int botLevel = 0, bool isDelayedGame = false, bool isMatchmakingGame = false, params ClassicOnlinePlayer[] playersToInvite) =>
            ShowGameStartModal(client, botLevel, isDelayedGame, isMatchmakingGame, playersToInvite);

        public override void LoggedAsLicencieOrNotLicenciedUiUpdate(string identifier, bool isNotLicencie)
        {
            // Non-licencié logins refresh the free games counter from the server. On mobile the
            // menu layout is rebuilt for the new identity.
            base.LoggedAsLicencieOrNotLicenciedUiUpdate(identifier, isNotLicencie);
            if (isNotLicencie)
                TryUpdateFreeGamesPlayedNumberFromServer();

            if (Tools.PlatformTool.IsMobile)
                UpdatePlayerStateChangeUi();
        }

        /// <summary>
        /// Asks the account server for the played free games count, only on mobile and only while
        /// the player is in free-games mode. The result comes back through
        /// AccountServerTaskSucceeded with GET_FREE_GAMES_PLAYED_NUMBER.
        /// </summary>
        private static void TryUpdateFreeGamesPlayedNumberFromServer()
        {
            if (Tools.PlatformTool.IsMobile && CommonUiManager.Connector.IsPlayingFreeGames)
            {
                AccountServerTask.RunGetFreeGamesPlayerNumberTask();
            }
        }

        public override void SubscriptionPurchasedUiUpdate(string identifier)
        {
            base.SubscriptionPurchasedUiUpdate(identifier);

            // Acts only on mobile, only when the protection check did not return ERROR, and only
            // when the stored state is ACTIVE. It then closes the offers, refreshes the UI and
            // starts a non-manual connection, which respects the auto-connect settings and still
            // checks internet access.
            if (Tools.PlatformTool.IsMobile && HandleLicencieOrNotLicencieProtectionStuff(identifier, true) &&
                CommonUiManager.Connector.AccountInfo.SubscriptionState == Utils.SubscriptionState.ACTIVE)
            {
                ModalsManager.SubscribeOffersModal?.Dismiss();
                UpdatePlayerStateChangeUi();
                TryConnectDirectlyToServer(false, false);
            }
        }

        /// <summary>
        /// Runs the local protection check for the account and returns false only when the state is
        /// ERROR. The "changed" flag is computed before the stored state is touched, and only
        /// non-licencié accounts get their SubscriptionState overwritten. Example: an identified
        /// non-licencié stored as ACTIVE whose check now returns EXPIRED gets changed = true and
        /// the state set to EXPIRED. The expired dialog then shows unless a login continuation is
        /// pending, the UI refreshes, and the method returns true.
        /// </summary>
        private bool HandleLicencieOrNotLicencieProtectionStuff(string identifier, bool isNotLicencie)
        {
            var protectionResult = Tools.SecurityTool.CheckLicencieOrNotLicencieProtection(identifier, isNotLicencie);
            var abortReason = protectionResult.first;
            var subscriptionState = protectionResult.second;
            var licencieNumberOrPlayerIdChanged = !CommonUiManager.Connector.IsLicencieOrNotLicencieIdentified ||
                                                  CommonUiManager.Connector.AccountInfo.SubscriptionState != subscriptionState;
            if (licencieNumberOrPlayerIdChanged && CommonUiManager.Connector.IsNotLicencieIdentified)
                CommonUiManager.Connector.AccountInfo.SubscriptionState = subscriptionState;

            switch (subscriptionState)
            {
                case Utils.SubscriptionState.ERROR:
                    CommonUiManager.ModalsManager.DisplayAskModal
                    (
                        "Une erreur est survenue lors de la vérification des informations de votre " +
                        (isNotLicencie ? "compte" : "fiche") +
                        " : //" + abortReason + "//",
                        true,
                        false);
                    // Errors trigger a forced logout. If the logout request itself fails,
                    // AccountServerLogOutTaskFailed then disconnects locally.
                    DisconnectManuallyFromAccount(true);
                    break;

                case Utils.SubscriptionState.EXPIRED:
                    Tools.AssertTool.AssertIsTrue(isNotLicencie);
                    // No expired dialog is shown while the login modal still holds a continuation.
                    if (ModalsManager.AccountLoginModal?.HasLoginContinuation ?? false)
                    {
                        break;
                    }

                    CommonUiManager.ModalsManager.DisplayAskModal
                    (
                        "Abonnement expiré",
                        "Votre abonnement a expiré, reprenez-en un pour débloquer toutes les fonctionnalités de ClassiJeu !",
                        null,
                        true,
                        false,
                        false,
                        SUBSCRIPTION_EXPIRED_DIALOG_KEY
                    );
                    break;

                case Utils.SubscriptionState.NONE:
                case Utils.SubscriptionState.ACTIVE:
                case Utils.SubscriptionState.NOT_ACTIVE_YET:
                    break;

                // Any enum value not listed above is rejected.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The UI is rebuilt only when the identity or the subscription state actually changed.
            if (licencieNumberOrPlayerIdChanged)
                LicencieOrNotLicencieStateChangedUiUpdate();
            return subscriptionState != Utils.SubscriptionState.ERROR;
        }

        public void LicencieOrNotLicencieStateChangedUiUpdate()
        {
            if (Tools.PlatformTool.IsMobile)
                UpdatePlayerStateChangeUi();
        }

        /// <summary>
        /// Picks the next screen from the identification flags and the subscription state. The
        /// state counts as NONE when there is no AccountInfo. In the Login case this method is
        /// passed as the login continuation, so the choice is made again after a successful login.
        /// </summary>
        public override void TryUnlockAppAfterFreeGames()
        {
            var destination = SubscriptionOfferAccess.GetDestination(
                CommonUiManager.Connector.IsLicencieIdentified,
                CommonUiManager.Connector.IsNotLicencieIdentified,
                CommonUiManager.Connector.AccountInfo?.SubscriptionState ?? Utils.SubscriptionState.NONE);

            switch (destination)
            {
                case SubscriptionOfferDestination.Login:
                    CommonUiManager.ModalsManager.DisplayAccountLoginModal(null, TryUnlockAppAfterFreeGames);
                    break;

                case SubscriptionOfferDestination.Offer:
                    // The expired dialog is dismissed so it does not stack under the offers modal.
                    // The offers modal is told whether the subscription expired, and it calls
                    // TryPurchaseAnnualSubscription when the user buys.
                    ModalsManager.FindDialogById(SUBSCRIPTION_EXPIRED_DIALOG_KEY)?.Dismiss();
                    CommonUiManager.ModalsManager.DisplaySubscribeOffersModal(
                        CommonUiManager.Connector.AccountInfo.SubscriptionState == Utils.SubscriptionState.EXPIRED,
                        TryPurchaseAnnualSubscription);
                    break;

                case SubscriptionOfferDestination.AlreadyUnlocked:
                    CommonUiManager.ModalsManager.DisplayAskModal("ClassiJeu débloqué", "Votre compte vous permet déjà de jouer en ligne et contre tous les robots.");
                    break;

                case SubscriptionOfferDestination.NotActiveYet:
                    CommonUiManager.ModalsManager.DisplayAskModal("Abonnement à venir", "Un abonnement est déjà associé à votre compte. Il n'est pas encore actif. Vous n'avez pas besoin de souscrire à nouveau.");
                    break;

                case SubscriptionOfferDestination.VerificationError:
                    CommonUiManager.ModalsManager.DisplayAskModal("Abonnement ClassiJeu", "Impossible de vérifier votre abonnement. Veuillez vous reconnecter à votre compte avant de réessayer.");
                    break;
            }
        }

        /// <summary>
        /// The destination is evaluated again at click time because account state may have changed
        /// while the offers were open. Anything other than Offer closes the offers and goes back
        /// through TryUnlockAppAfterFreeGames.
        /// </summary>
        private void TryPurchaseAnnualSubscription()
        {
            var destination = SubscriptionOfferAccess.GetDestination(
                CommonUiManager.Connector.IsLicencieIdentified,
                CommonUiManager.Connector.IsNotLicencieIdentified,
                CommonUiManager.Connector.AccountInfo?.SubscriptionState ?? Utils.SubscriptionState.NONE);
            if (destination != SubscriptionOfferDestination.Offer)
            {
                ModalsManager.SubscribeOffersModal?.Dismiss();
                TryUnlockAppAfterFreeGames();
                return;
            }

            StartSubscriptionOperation(false);
        }

        /// <summary>
        /// Shared by purchase (restore = false) and restore (restore = true). An unsupported
        /// platform gets a message. The IAP manager is initialized, and a second request is ignored
        /// while it is busy. A non-cancellable progress modal with a known id opens before the
        /// store call. The result arrives later through HandleSubscriptionResult.
        /// </summary>
        private void StartSubscriptionOperation(bool restore)
        {
            if (!IapManager.IsSupported)
            {
                CommonUiManager.ModalsManager.DisplayAskModal("Abonnement ClassiJeu", "L'achat et la restauration ne sont pas encore disponibles sur cette plateforme.");
                return;
            }

            IapManagerStatic.Init();
            if (IapManagerStatic.IapManager.IsBusy)
                return;

            Modal.ModalsManager.ProgressModal.InitAndDisplay(
                restore ? "Restauration de l'abonnement" : "Abonnement ClassiJeu",
                "Veuillez patienter pendant la vérification de votre abonnement auprès de " +
                IapManager.StoreDisplayName +
                " et de la RenneTo…",
                cancelAction: null,
                modalId: SubscriptionProgressModalId);
            if (restore)
                IapManagerStatic.IapManager.RestorePurchases();
            else
                IapManagerStatic.IapManager.PurchaseAnnualSubscription();
        }

        /// <summary>
        /// Takes at most one finished result per frame. The null-conditional covers an IAP manager
        /// that was never initialized. The progress modal is closed only for user-requested
        /// operations, and only if the modal shown is the subscription one.
        /// </summary>
        private void HandleSubscriptionResult()
        {
            var result = IapManagerStatic.IapManager?.TakeResult();
            if (result == null)
                return;

            if (result.IsUserRequested && ModalsManager.IsProgressModalDisplayed(SubscriptionProgressModalId))
                ModalsManager.ProgressModal.Dismiss();

            if (result.HasValidatedEntitlement)
            {
                // A validated entitlement for a different, or no, non-licencié account is dropped
                // entirely, including its message.
                if (!CommonUiManager.Connector.IsNotLicencieIdentified ||
                    CommonUiManager.Connector.AccountInfo.Identifier != result.Identifier)
                    return;

                SubscriptionPurchasedUiUpdate(result.Identifier);
                ModalsManager.SubscribeOffersModal?.Dismiss();
            }

            // Cancelled shows nothing. Unlisted statuses show the store's error text, or a generic
            // retry message when that is null.
            var message = result.Status switch
            {
                Account.SubscriptionPurchaseStatus.Cancelled => null,
                Account.SubscriptionPurchaseStatus.Active =>
                    "Votre abonnement ClassiJeu est actif. Vous pouvez jouer en ligne et contre tous les robots.",
                Account.SubscriptionPurchaseStatus.NotActiveYet =>
                    "Votre abonnement est enregistré. Il débloquera ClassiJeu à sa date de début.",
                Account.SubscriptionPurchaseStatus.Deferred =>
                    "Votre paiement est en attente de confirmation par " +
                    IapManager.StoreDisplayName +
                    ". L'abonnement sera validé lorsque le paiement sera terminé.",
                Account.SubscriptionPurchaseStatus.NoPurchases =>
                    "Aucun abonnement ClassiJeu à restaurer n'a été trouvé sur ce compte " +
                    IapManager.StoreDisplayName +
                    ".",
                _ => result.Error ?? "L'opération n'a pas abouti. Veuillez réessayer.",
            };
            if (message != null)
                CommonUiManager.ModalsManager.DisplayAskModal("Abonnement ClassiJeu", message);
        }

        public override void PlayersListResponseMessageReceived(IEnumerable<Utils.SimpleEloPlayer> players)
        {
            base.PlayersListResponseMessageReceived(players);
            // Forwards the requested-players list only while the delayed-game players modal is
            // open.
            if (ModalsManager.IsDgPlayersModalDisplayed)
                ModalsManager.DgPlayersModal.UpdateRequestedPlayers(players);
        }

        public override void InvitationDgMessageReceived(ClassicDgSimpleInfo dgInfo, OnlinePlayer inviterPlayer)
        {
            base.InvitationDgMessageReceived(dgInfo, inviterPlayer);
            // Makes the window blink as an extra signal for a delayed-game invitation.
            PlatformDependant.Get().MakeWindowBlink();
        }

        public override void MatchmakingGameTypesFoundMessageReceived(IEnumerable<MatchmakingGameSettings> gamesSettings)
        {
            // The searching progress modal is closed before the list of matching game types
            // appears.
            ModalsManager.ProgressModal.Dismiss();
            CommonUiManager.ModalsManager.DisplayMatchmakingGameTypesListModal(gamesSettings);
        }

        /// <summary>
        /// Closes the progress modal and any game start or type list modal. It then reopens a
        /// matchmaking game start modal for the current client and explains that the player can
        /// create their own delayed game.
        /// </summary>
        public override void NoMatchmakingGameTypeFoundMessageReceived(MatchmakingGameType gameType)
        {
            base.NoMatchmakingGameTypeFoundMessageReceived(gameType);
            ModalsManager.ProgressModal.Dismiss();

            if (ModalsManager.IsGameStartModalDisplayed)
                ModalsManager.GameStartModal.Dismiss();
            if (ModalsManager.IsMatchmakingGameTypesListModalDisplayed)
                ModalsManager.MatchmakingGameTypesListModal.Dismiss();

            CommonUiManager.ModalsManager.DisplayMatchmakingGameStartModal(CommonUiManager.CurrentClient, gameType);
            CommonUiManager.ModalsManager.DisplayAskModal("Aucune partie correspondant à ces paramètres n'a été trouvée, vous pouvez donc créer votre propre partie en différé.");
        }

        public override void MatchmakingGameFindingErrorMessageReceived(string errorMessage)
        {
            base.MatchmakingGameFindingErrorMessageReceived(errorMessage);
            ModalsManager.ProgressModal.Dismiss();

            // Only a matchmaking game start modal is closed. A regular game start modal stays
            // open.
            if (ModalsManager.IsGameStartModalDisplayed && ModalsManager.GameStartModal.IsMatchmaking)
                ModalsManager.GameStartModal.Dismiss();
            if (ModalsManager.IsMatchmakingGameTypesListModalDisplayed)
                ModalsManager.MatchmakingGameTypesListModal.Dismiss();

            var message = "Un problème est survenu lors de la recherche de partie en différé.\n\n" + errorMessage;
            CommonUiManager.ModalsManager.DisplayAskModal(message);
        }

        public override void MatchmakingGameFoundMessageReceived(int matchId)
        {
            base.MatchmakingGameFoundMessageReceived(matchId);
            // The progress modal is retitled first. The join and the modal cleanup run through
            // InvokeTool with a 2.5 delay.
            UpdateMatchmakingProgressDialog();

            // Short delay, as we want the dialog to have been displayed
            Tools.InvokeTool.Invoke(this, () =>
            {
                CommonUiManager.CurrentClient.JoinBackupGame(matchId, true);

                if (ModalsManager.IsGameStartModalDisplayed && ModalsManager.GameStartModal.IsMatchmaking)
                    ModalsManager.GameStartModal.Dismiss();
                if (ModalsManager.IsMatchmakingGameTypesListModalDisplayed)
                    ModalsManager.MatchmakingGameTypesListModal.Dismiss();
            }, 2.5f);
        }

        private static void UpdateMatchmakingProgressDialog()
        {
            ModalsManager.ProgressModal.UpdateTitle("Match trouvé");
            ModalsManager.ProgressModal.UpdateText("Un match a été trouvé !\nEn attente de connexion...");
        }

        public override void InvitationReceived(OnlinePlayer inviterPlayer)
        {
            // The Unity null check also catches a destroyed manager, so a late callback does
            // nothing.
            if (this == null || inviterPlayer == null)
                return;

            // The client is captured when the invitation arrives. The check below runs both on
            // arrival and again on each button press, so an answer is sent only if that same
            // client is still current, connected as a player and not being torn down by a manual
            // disconnection.
            var invitationClient = CommonUiManager.OnlineClient;
            bool currentInvitationClient()
            {
                return this != null &&
                       ReferenceEquals(invitationClient, CommonUiManager.OnlineClient) &&
                       invitationClient != null &&
                       invitationClient.IsConnectedAsPlayer &&
                       !invitationClient.IsBeingManuallyDestructed;
            }

            if (!currentInvitationClient())
                return;

            // Only one invitation dialog at a time. While one is open, further invitations are
            // ignored without sound or blink.
            if (ModalsManager.FindDialogById(InvitationReceivedModalId) == null)
            {
                audioManager.TryPlayInvitationNotificationSound();
                PlatformDependant.Get().MakeWindowBlink();

                void declineAction()
                {
                    if (currentInvitationClient())
                        invitationClient.DeclineInvitation(inviterPlayer.Id);
                }

                void acceptAction()
                {
                    if (!currentInvitationClient())
                        return;

                    // The connected players list is closed before accepting so it does not stay
                    // over the match flow.
                    if (ModalsManager.IsConnectedPlayersModalDisplayed)
                        ModalsManager.ConnectedPlayersModal.Dismiss();
                    invitationClient.AcceptInvitation(inviterPlayer);
                }

                CommonUiManager.ModalsManager.DisplayAskModal(
                    "Invitation reçue",
                    inviterPlayer.CompleteName + " vous invite à jouer une partie en direct.",
                    "Décliner",
                    "Accepter",
                    declineAction,
                    acceptAction,
                    modalId: InvitationReceivedModalId);
            }
        }

        /// <summary>
        /// Plain clients keep the base title. Servers and checkers append a role part, the app
        /// version, a protocol label and a port label. Example for a server: base + " - Server - v"
        /// + version + " =&gt; Protocol2.8 - Port Prod 1".
        /// </summary>
        protected override string WindowTitle
        {
            get
            {
                var windowTitle = base.WindowTitle;
                if (CommonUiManager.Connector.IsServer || CommonUiManager.Connector.IsServerChecker)
                {
                    windowTitle += GetServerSideWindowTitlePart(CommonUiManager.Connector.IsServer, CommonUiManager.Connector.IsServerChecker);
                    windowTitle += "v" + PlatformDependant.Get().AppFullVersion + " => Protocol2.8";
                    windowTitle += " - ";
                    windowTitle += "Port " + "Prod 1";
                }
                return windowTitle;
            }
        }

        public override void RoomPlayersInfosMessageReceived(IEnumerable<IRoomPlayerInfo> roomPlayerInfos)
        {
            base.RoomPlayersInfosMessageReceived(roomPlayerInfos);
            // Forwards room player infos only while the delayed-game players modal is open.
            if (ModalsManager.IsDgPlayersModalDisplayed)
                ModalsManager.DgPlayersModal.UpdateConnectedPlayers(roomPlayerInfos);
        }

        public override void RoomCantBeJoinedMessageReceived(string errorMessage)
        {
            base.RoomCantBeJoinedMessageReceived(errorMessage);

            // A failed room join also closes the join modal.
            if (ModalsManager.IsJoinMatchModalDisplayed)
                ModalsManager.JoinMatchModal.Dismiss();
        }

        public override void MaintenanceStateChangeMessageReceived(bool isRennetoServerInMaintenance)
        {
            base.MaintenanceStateChangeMessageReceived(isRennetoServerInMaintenance);

            // Entering maintenance refreshes the delayed games and shows the maintenance dialog.
            // Leaving it only runs the base handling.
            if (isRennetoServerInMaintenance)
            {
                UpdateDelayedGamesLayout();
                DisplayRennetoServerMaintenanceDialog();
            }
        }

        public override void AlreadyConnectedPlayerUiUpdate(string playerId)
        {
            // Ignored by normal clients that are already connected or mid-connection. Server
            // checkers always handle it.
            if (!CommonUiManager.Connector.IsServerChecker &&
                (CommonUiManager.Connector.IsOnlineClientConnected || CommonUiManager.Connector.IsTryingToConnectToServer))
                return;

            RevealNotificationLaunchTransitionIfNeeded();
            // During a background reconnection this counts as a failed attempt and is retried
            // silently, so no question is shown.
            if (HandleMobileBackgroundReconnectionFailure())
            {
                return;
            }

            // Outside a reconnection flow, every pending recovery state is dropped before the UI
            // is rebuilt as disconnected.
            WasOnlineClientConnectedWhenBackgrounded = false;
            CommonUiManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection = false;
            CommonUiManager.Connector.ClearMobileDelayedGamesSnapshotForRecovery();
            UpdatePlayerStateChangeUi();
            UpdateDelayedGamesLayout();

            // Server checkers record the result and show a toast instead of asking.
            if (Connector.IsServerChecker)
            {
                ServerCheckerManager.AlreadyConnectedPlayer();
                ModalsManager.ProgressModal.Dismiss();
                ShowToast("SERVER CHECK - La personne est déjà connectée");
                return;
            }

            // The wording depends on whether the id looks like a licence number.
            var playerIdIsLicencieNumber = OnlinePlayer.IsPlayerLicencie(playerId);
            var message = "La personne correspondant " +
                          (playerIdIsLicencieNumber ? "au numéro de licence" : "à l'identifiant") +
                          " //" + playerId + "// est déjà connectée au serveur.\n\n" +
                          "Voulez-vous la déconnecter du serveur et vous connecter à sa place ?";
            ModalsManager.ProgressModal.Dismiss();
            CommonUiManager.ModalsManager.DisplayAskModal
            (
                "Déjà connecté",
                message,
                "Non",
                "Oui",
                null,
                delegate
                {
                    // "Oui" forces the login with a null password, asking the server to disconnect
                    // the other session.
                    TryLogInToGameServer(playerId, null, true);
                },
                modalId: AlreadyConnectedPlayerModalId
            );
        }

        public override void PlayerConnectionKoUiUpdate(string playerId)
        {
            // Server checkers report a failed login with a fixed message. Others go through the
            // base handling.
            if (Connector.IsServerChecker)
            {
                ServerLoginFailed(false, "Personne introuvable", "ClassiJeu");
            }
            else
            {
                base.PlayerConnectionKoUiUpdate(playerId);
            }
        }

        /// <summary>
        /// Order matters. Auto-connect is remembered first and a stale "already connected" question
        /// is closed. Then come the base handling and UI refreshes, the prompts for the user
        /// (welcome, live match, maintenance), the checker hook, and finally completion of a
        /// background reconnection, which runs any deferred action once the UI is up to date.
        /// </summary>
        public override void ConnectionToServerOkUiUpdate(bool isLocal, string liveMatchInProgressRoomId,
            bool isRennetoServerInMaintenance, string infoMessage)
        {
            RememberSuccessfulServerConnection(isLocal);
            if (!isLocal)
            {
                ModalsManager.FindDialogById(AlreadyConnectedPlayerModalId)?.Dismiss();
            }

            base.ConnectionToServerOkUiUpdate(isLocal, liveMatchInProgressRoomId, isRennetoServerInMaintenance, infoMessage);

            ModalsManager.ProgressModal.Dismiss();
            UpdateServerButton();
            if (!isLocal)
                UpdateDelayedGamesLayout();
            UpdatePlayerStateChangeUi();

            // The welcome toast is shown only for a remote, non-silent, non-checker connection. It
            // greets by name when first and last names are known, and on desktop otherwise.
            if (!isLocal && !IsMobileBackgroundReconnectionInProgress && !Connector.IsServerChecker)
            {
                var onlineClient = CommonUiManager.OnlineClient;
                if (onlineClient != null &&
                    onlineClient.ConnectedPlayers.TryGetValue(onlineClient.PlayerId, out var onlinePlayerInfo) &&
                    !string.IsNullOrWhiteSpace(onlinePlayerInfo.FirstName) &&
                    !string.IsNullOrWhiteSpace(onlinePlayerInfo.LastName))
                {
                    ShowToast("Bienvenue, " + onlinePlayerInfo.TruncatedName + " !");
                }
                else if (Tools.PlatformTool.IsDesktop)
                {
                    ShowToast("Vous êtes bien connecté(e) au serveur ClassiJeu");
                }
            }

            // A live match still in progress offers to rejoin its room.
            if (!Connector.IsServerChecker && liveMatchInProgressRoomId != null)
            {
                CommonUiManager.ModalsManager.DisplayAskModal
                (
                    "Match en cours",
                    "Vous avez actuellement un match en cours.\nVoulez-vous vous y reconnecter ?",
                    null,
                    "Se reconnecter",
                    null,
                    delegate { CommonUiManager.TryJoinMatch(liveMatchInProgressRoomId, false); },
                    true,
                    true
                );
            }

            if (isRennetoServerInMaintenance)
            {
                DisplayRennetoServerMaintenanceDialog();
            }

            if (Connector.IsServerChecker)
            {
                ServerCheckerManager.ServerCheckerLoginSuccessed(this);
            }

            if (!isLocal)
            {
                // Ends a reconnection flow if one was running and runs the action deferred by
                // TryExecuteOnlineAction.
                CompleteMobileBackgroundReconnection();
                TryDisplayDesktopAutoConnectNotice();
            }
        }

        /// <summary>
        /// One-time desktop notice about auto-connection, shown only for a connected client. The
        /// PlayerPrefs flag set afterwards keeps it from showing again.
        /// </summary>
        private static void TryDisplayDesktopAutoConnectNotice()
        {
            if (!Tools.PlatformTool.IsDesktop ||
                Connector.IsServer ||
                Connector.IsServerChecker ||
                !CommonUiManager.Connector.IsOnlineClientConnected ||
                Tools.PlayerPrefsTool.GetBool("desktop_auto_connect_notice_shown"))
            {
                return;
            }

            CommonUiManager.ModalsManager.DisplayAskModal(
                "Connexion automatique",
                "La connexion est désormais automatique à l’ouverture de ClassiJeu.\n\n" +
                "Pour vous déconnecter, cliquez sur le bouton de déconnexion en haut à droite.",
                null,
                true,
                true);
            Tools.PlayerPrefsTool.SetBool("desktop_auto_connect_notice_shown", true);
        }

        /// <summary>
        /// A successful remote desktop connection turns auto-connect back on.
        /// DisconnectManuallyFromServer turns it off on desktop.
        /// </summary>
        private void RememberSuccessfulServerConnection(bool isLocal)
        {
            if (!isLocal && Tools.PlatformTool.IsDesktop && !Connector.IsServerChecker)
            {
                ClientServer.Connector.IsAutoConnectToServerEnabled = true;
            }
        }

        /// <summary>
        /// Central refresh called after most state changes: texts, visibility, the settings panel
        /// entries and, on mobile, the three-state menu layout.
        /// </summary>
        public void UpdatePlayerStateChangeUi()
        {
            UpdateButtons();
            UpdateButtonsVisibility();
            TryUpdateRightMenuPanelButtonsLayout();
            UpdateDisconnectButtonVisibility();

            if (Tools.PlatformTool.IsMobile)
                UpdateMobileMenuLayout();
        }

        public void InitButtons()
        {
            UpdatePlayerStateChangeUi();
            UpdateNewVersionButton();
        }

        /// <summary>
        /// Guards against a destroyed manager or a missing layout.
        /// </summary>
        public void UpdateNewVersionButton()
        {
            if (this == null || newVersionButtonLayout == null)
                return;

            // A stored build number of 0 hides the button. That is also the value when
            // AppOnlineVersionRetrieved has not stored one.
            var onlineBuildNumber = Tools.PlayerPrefsTool.GetInt(CommonUiManager.Connector.AppOnlineBuildNumberKey);
            newVersionButtonLayout.SetActive
            (
                onlineBuildNumber != 0 &&
                Utils.OnlineVersionInfo.IsMoreRecent(PlatformDependant.Get().BuildNumber, onlineBuildNumber)
            );
        }

        private void UpdateButtons()
        {
            UpdateMobileTopRightButtonsVisibility();
            UpdateConnectButtonText();
        }

        private void UpdateMobileTopRightButtonsVisibility()
        {
            // A background reconnection counts as connected here, so the top-right buttons stay
            // visible while it runs.
            var onlineClientConnected = CommonUiManager.Connector.IsOnlineClientConnected || IsMobileBackgroundReconnectionInProgress;
            mobileConnectedPlayersButton.SetActive(ShouldDisplayTopRightButtons && onlineClientConnected);
            mobileRankingButton.SetActive(ShouldDisplayTopRightButtons && onlineClientConnected && CommonUiManager.Connector.IsLicencieIdentified);
        }

        /// <summary>
        /// Derives which of three layouts to show. Examples: a licencié that is connected gives
        /// "connected". A subscribed non-licencié that is offline and not reconnecting gives "not
        /// connected". The same player while reconnecting matches the last clause of
        /// connectedLayout, so it gets "connected". An unsubscribed non-licencié gets "connected"
        /// whether online or not.
        /// </summary>
        private void UpdateMobileMenuLayout()
        {
            var freePlayer = Tools.SecurityTool.IsFreePlayer;
            var licencieIdentified = CommonUiManager.Connector.IsMobileLicencieIdentified;
            var notLicencieIdentified = CommonUiManager.Connector.IsNotLicencieIdentified;
            var notLicencieSubscribed = CommonUiManager.Connector.IsNotLicencieSubscribed;
            var onlineClientConnected = CommonUiManager.Connector.IsOnlineClientConnected;
            var backgroundReconnectionInProgress = IsMobileBackgroundReconnectionInProgress;

            var notIdentifiedLayout = !licencieIdentified && !notLicencieIdentified && !freePlayer;
            var notConnectedLayout = (licencieIdentified || notLicencieIdentified && notLicencieSubscribed) &&
                                     !onlineClientConnected && !backgroundReconnectionInProgress;
            var connectedLayout = licencieIdentified && onlineClientConnected ||
                                  freePlayer ||
                                  notLicencieIdentified && (!notLicencieSubscribed || onlineClientConnected) ||
                                  (licencieIdentified || notLicencieIdentified && notLicencieSubscribed) && backgroundReconnectionInProgress;
            // XOR of the three flags asserts that an odd number of them is true.
            Tools.AssertTool.AssertIsTrue(notIdentifiedLayout ^ notConnectedLayout ^ connectedLayout);

            mobileNotIdentifiedLayout.SetActive(notIdentifiedLayout);
            mobileNotConnectedLayout.SetActive(notConnectedLayout);
            mobileConnectedLayout.SetActive(connectedLayout);

            UpdateFreeGamesStillLayout();
            // Delayed games and the unlock button swap places: the games show while connected or
            // reconnecting, the unlock button otherwise.
            mobileDelayedGamesPanel.SetActive((CommonUiManager.Connector.IsOnlineClientConnected || backgroundReconnectionInProgress) && Tools.PlatformTool.IsMobile);
            mobileUnlockButtonLayout.SetActive(!CommonUiManager.Connector.IsOnlineClientConnected && !backgroundReconnectionInProgress && Tools.PlatformTool.IsMobile);
            UpdateMobileOnlineGameButtonsInteractability();
            UpdateMobileBackgroundReconnectionIndicator();
        }

        /// <summary>
        /// Online game buttons are usable by mobile licenciés and by subscribed non-licenciés, and
        /// only while connected or during a background reconnection.
        /// </summary>
        private void UpdateMobileOnlineGameButtonsInteractability()
        {
            var licencieCanCreateOnlineGame = CommonUiManager.Connector.IsMobileLicencieIdentified;
            var notLicencieIdentified = CommonUiManager.Connector.IsNotLicencieIdentified;
            var notLicencieSubscribed = CommonUiManager.Connector.IsNotLicencieSubscribed;
            var onlineClientConnected = CommonUiManager.Connector.IsOnlineClientConnected;
            var interactable = (licencieCanCreateOnlineGame || notLicencieIdentified && notLicencieSubscribed)
                               && (onlineClientConnected || IsMobileBackgroundReconnectionInProgress);

            mobileCreateRoomButton.interactable = interactable;
            mobileJoinRoomButton.interactable = interactable;
            mobileRetrieveMatchButton.interactable = interactable;
        }

        /// <summary>
        /// The text is updated only while it is visible.
        /// </summary>
        private void UpdateFreeGamesStillLayout()
        {
            var isPlayingFreeGames = CommonUiManager.Connector.IsPlayingFreeGames;
            freeGamesStillTextLayout.SetActive(isPlayingFreeGames);
            if (isPlayingFreeGames)
                UpdateFreeGamesStillText();
        }

        private void UpdateFreeGamesStillText()
        {
            freeGamesStillText.text = "Parties gratuites restantes : " + Tools.SecurityTool.StillFreeGamesToPlayNumber;
        }

        /// <summary>
        /// Mobile clients only. Servers and checkers never show the top-right buttons.
        /// </summary>
        private static bool ShouldDisplayTopRightButtons =>
            !Connector.IsServer && !Connector.IsServerChecker && Tools.PlatformTool.IsMobile;

        /// <summary>
        /// The desktop disconnect button appears only for a connected client instance.
        /// </summary>
        private void UpdateDisconnectButtonVisibility()
        {
            desktopDisconnectButton.gameObject.SetActive(
                Tools.PlatformTool.IsDesktop &&
                !Connector.IsServer &&
                !Connector.IsServerChecker &&
                CommonUiManager.Connector.IsOnlineClientConnected);
        }

        private void UpdateConnectButtonText()
        {
            connectButtonText.text = ConnectButtonText;
        }

        /// <summary>
        /// Reads the static connection flag of MainMenuManager, not the connector.
        /// </summary>
        private static string ConnectButtonText => !MainMenuManager.IsOnlineClientConnected ? "Connexion" : "Déconnexion";

        /// <summary>
        /// Sets up the top-right buttons: hotline and about once, plus the connection-dependent
        /// ones.
        /// </summary>
        public void InitTopRightLayout()
        {
            InitHotlineButton();
            InitAboutButton();
            UpdateDisconnectButtonVisibility();
            UpdateMobileTopRightButtonsVisibility();
        }

        private void InitHotlineButton()
        {
            hotlineButton.gameObject.SetActive(ShouldDisplayHotlineButton);
        }

        private void InitAboutButton()
        {
            aboutButton.gameObject.SetActive(ShouldDisplayAboutButton);
        }

        /// <summary>
        /// Training shows for any client instance. The connect button only on desktop, for non-free
        /// players who are not yet connected.
        /// </summary>
        private void UpdateButtonsVisibility()
        {
            connectedPlayerButtonsLayout.SetActive(!Connector.IsServer && !Connector.IsServerChecker && MainMenuManager.IsOnlineClientConnected);
            trainingButtonLayout.SetActive(!Connector.IsServer && !Connector.IsServerChecker);
            connectButtonLayout.SetActive(
                Tools.PlatformTool.IsDesktop &&
                !Connector.IsServer &&
                !Connector.IsServerChecker &&
                !Tools.SecurityTool.IsFreePlayer &&
                !CommonUiManager.Connector.IsOnlineClientConnected);
        }

        private static bool ShouldDisplayHotlineButton =>
            !Connector.IsServer && !Connector.IsServerChecker && Tools.PlatformTool.IsDesktop;

        private static bool ShouldDisplayAboutButton => !Tools.PlatformTool.IsMobile;

        /// <summary>
        /// A move to a clone room keeps the menu. Any other room entry closes the join modals and
        /// starts loading the game scene.
        /// </summary>
        public override void PlayerEnteredInGameRoom(string gameRoomName, bool startsDirectly, bool movedToCloneRoom)
        {
            Utils.StartupPerformanceTracker.Mark("match_room_join_ui_action_started");
            base.PlayerEnteredInGameRoom(gameRoomName, startsDirectly, movedToCloneRoom);

            if (!movedToCloneRoom)
            {
                JoinBackupGameSuccessedMessageReceived();
                Utils.StartupPerformanceTracker.Mark("game_scene_load_requested");
                TryLoadGameScene(startsDirectly);
            }
        }

        /// <summary>
        /// A second call while a preload exists does nothing, so only one preload is started.
        /// </summary>
        public override void PreloadGameSceneForNotification()
        {
            if (NotificationGameSceneLoadOperation != null)
                return;

            NotificationGameSceneLoadOperation = Tools.ScenesTool.PreloadScene("GameScene");
            Utils.StartupPerformanceTracker.Mark("game_scene_notification_preload_started");
        }

        /// <summary>
        /// Reuses the notification preload when there is one and clears it so it cannot be reused.
        /// Its readiness is logged as ready once progress is 0.9 or more. Without a preload a new
        /// one starts here.
        /// </summary>
        private void TryLoadGameScene(bool startsDirectly)
        {
            GameSceneParams.StartsDirectly = startsDirectly;
            var gameSceneLoadOperation = NotificationGameSceneLoadOperation;
            NotificationGameSceneLoadOperation = null;
            if (gameSceneLoadOperation != null)
            {
                Utils.StartupPerformanceTracker.Mark("game_scene_notification_preload_reused");
                Utils.StartupPerformanceTracker.Mark(gameSceneLoadOperation.progress >= 0.9f
                    ? "game_scene_notification_preload_ready"
                    : "game_scene_notification_preload_still_loading");
            }
            else
            {
                gameSceneLoadOperation = Tools.ScenesTool.PreloadScene("GameScene");
                Utils.StartupPerformanceTracker.Mark("game_scene_preload_started");
            }

            // When FadeIn held the menu opaque, the opaque transition is completed instead of
            // faded out, and the hold is cleared first.
            if (IsNotificationLaunchTransitionHeld)
            {
                IsNotificationLaunchTransitionHeld = false;
                sceneTransitionManager.CompleteOpaqueTransition(() => ActivatePreloadedGameScene(gameSceneLoadOperation), true);
                return;
            }

            sceneTransitionManager.FadeOutTransition(() => ActivatePreloadedGameScene(gameSceneLoadOperation), true);
        }

        /// <summary>
        /// Activates the loaded scene, passing whether the keep-screen-on option is enabled.
        /// </summary>
        private static void ActivatePreloadedGameScene(AsyncOperation gameSceneLoadOperation)
        {
            Utils.StartupPerformanceTracker.Mark("game_scene_preload_activation_requested");
            Tools.ScenesTool.ActivatePreloadedScene(
                gameSceneLoadOperation,
                "GameScene",
                Tools.OptionsTool.IsOptionEnabled(OptionsMenuItem.KeepScreenOn));
        }

        /// <summary>
        /// Closes the reconnect-to-match and game type list modals once a backup game is joined.
        /// </summary>
        public override void JoinBackupGameSuccessedMessageReceived()
        {
            if (ModalsManager.IsReconnectToMatchModalDisplayed)
                ModalsManager.ReconnectToMatchModal.Dismiss();

            if (ModalsManager.IsMatchmakingGameTypesListModalDisplayed)
                ModalsManager.MatchmakingGameTypesListModal.Dismiss();
        }

        /// <summary>
        /// The flag is cleared before fading in, so repeated calls fade in only once.
        /// </summary>
        protected override void RevealNotificationLaunchTransitionIfNeeded()
        {
            if (!IsNotificationLaunchTransitionHeld)
                return;

            IsNotificationLaunchTransitionHeld = false;
            sceneTransitionManager.FadeInTransition();
        }

        /// <summary>
        /// Online session modals are closed first. Then, in order: an active reconnection flow
        /// retries silently. An unexpected mobile disconnection starts recovery once, unless one is
        /// already running or pending from resume. A mobile client that went to the background
        /// while connected leaves recovery to OnApplicationPause. Any other case resets the UI to
        /// disconnected and reports the error through the base class.
        /// </summary>
        public override void ClientErrorWhileListeningMessages()
        {
            DismissOnlineSessionModals();
            ModalsManager.DismissOnlineGameStartModals();

            if (HandleMobileBackgroundReconnectionFailure())
            {
                return;
            }

            if (Tools.PlatformTool.IsMobile && CommonUiManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection)
            {
                CommonUiManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection = false;
                // The recovery flag is cleared even when no new flow is started, so it cannot fire
                // twice.
                if (!IsMobileBackgroundReconnectionInProgress && !WasOnlineClientConnectedWhenBackgrounded)
                {
                    StartMobileBackgroundReconnection();
                }

                return;
            }

            // The resume branch of OnApplicationPause reads this flag and starts the reconnection
            // itself.
            if (Tools.PlatformTool.IsMobile && WasOnlineClientConnectedWhenBackgrounded)
            {
                return;
            }

            CommonUiManager.DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();
            ModalsManager.ProgressModal.Dismiss();
            UpdatePlayerStateChangeUi();
            UpdateDelayedGamesLayout();
            if (ModalsManager.IsDelayedGamesModalDisplayed)
                ModalsManager.DelayedGamesModal.Dismiss();

            base.ClientErrorWhileListeningMessages();
        }

        /// <summary>
        /// The invitation and join confirmation dialogs are found by id. The other modals are
        /// closed through their properties when present.
        /// </summary>
        private static void DismissOnlineSessionModals()
        {
            ModalsManager.FindDialogById(InvitationReceivedModalId)?.Dismiss();
            ModalsManager.FindDialogById("join_match_confirmation")?.Dismiss();
            ModalsManager.JoinMatchModal?.Dismiss();
            ModalsManager.ConnectedPlayersModal?.Dismiss();
        }

        /// <summary>
        /// Do not do anything at this point,
        /// as we don't know if we will be able to reconnect or not:
        /// this message can appear even when the menus are changed 
        /// (e.g. after we decline friend invitation or friend invitation timeout).
        /// </summary>
        protected override void ClientErrorWhileListeningMessagesOkAction()
        {
        }

        protected override string DisconnectedFromServerMessage => "";

        /// <summary>
        /// The server accepted this player as an opponent, so a delayed-game start modal opens with
        /// them preselected.
        /// </summary>
        public override void CanBeDgOpponentMessageReceived(IOnlinePlayer player)
        {
            ModalsManager.ProgressModal.Dismiss();
            ShowGameStartModal(CommonUiManager.OnlineClient, 0, true, false, player);
        }

        /// <summary>
        /// Registered as the failure callback of ServerLoginTask. It also handles failures from the
        /// server checker.
        /// </summary>
        public void ServerLoginFailed(bool isWrongPassword, string errorMessage, string gameTypeName, Action nextAction = null)
        {
            // A failure during a background reconnection only schedules the next attempt or ends
            // the flow. No error is shown.
            if (HandleMobileBackgroundReconnectionFailure())
            {
                return;
            }

            CommonUiManager.DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();
            ModalsManager.ProgressModal.Dismiss();

            var logInErrorText = "Problème lors de la connexion au serveur " + gameTypeName;
            // Errors raised while showing the message are logged instead of propagating, so the
            // checker failure hook below still runs.
            try
            {
                if (CommonUiManager.Connector.IsServerChecker)
                {
                    Utils.Logger.Log("ServerLoginFailed: " + errorMessage);
                    ShowToast(logInErrorText);
                }
                else
                {
                    CommonUiManager.ModalsManager.DisplayAskModal(
                        "Erreur", 
                        logInErrorText + ".\n" + errorMessage,
                        nextAction,
                        true,
                        false);
                }
            }
            catch (Exception e)
            {
                Utils.Logger.LogError("CLASSIC ERROR | ServerLoginTask.OnPostExecute | " + e);
            }

            // Server checkers record the failure and whether the password was wrong.
            if (CommonUiManager.Connector.IsServerChecker)
            {
                ServerCheckerManager.ServerCheckerLoginFailed(this, isWrongPassword);
            }
        }

        public static void TryAskSubscribeAsTesterDialog()
        {
            var licenceNumber = Tools.SecurityTool.CurrentPlayerLicenseNumber;
            // Asks only when a licence number is known, and only on a test device or after more
            // than 30 launches.
            if (!string.IsNullOrWhiteSpace(licenceNumber) &&
                (Tools.TestTool.IsTestDevice() || MainMenuManager.LaunchesNumber > 30))
            {
                AskSubscribeAsTesterDialog(licenceNumber);
            }
        }

        private static void AskSubscribeAsTesterDialog(string licenseNumber)
        {
            var message =
                "Afin de vérifier que les nouvelles versions de ClassiJeu sur " +
                PlatformDependant.Get().OsTypeStr + " fonctionnent bien avant leur publication, " +
                "//nous cherchons des licencié(e)s pour les tester// au préalable." +
                "\n\nLe test consiste simplement à //jouer comme vous en avez l'habitude//, sur ces versions bêta." +
                "\n\nSi vous acceptez, nous vous contacterons par email le moment venu." +
                "\n\nMerci !";
            // "Décliner" sends false and "Accepter" sends true through SubscribeAsTesterTask.
            CommonUiManager.ModalsManager.DisplayAskModal
            (
                "Devenir testeur\uFEFF(se)",
                message,
                "Décliner",
                "Accepter",
                delegate { SubscribeAsTester(licenseNumber, false); },
                delegate { SubscribeAsTester(licenseNumber, true); }
            );
        }

        private static void SubscribeAsTester(string licenseNumber, bool setAsTester)
        {
            SubscribeAsTesterTask.Execute(licenseNumber, setAsTester);
        }

        /// <summary>
        /// Applies a hardcoded list of tester changes. Entries with a blank field are skipped with
        /// a note. Each remaining change is awaited in turn, and its success or error is collected.
        /// All results are shown together in one modal, separated by blank lines.
        /// </summary>
        protected async void Admin_ManuallySetTesterStatus()
        {
            var changes = new[]
            {
                ("8103037963", "52924797470", true),
            };

            var results = new List<string>();

            foreach (var change in changes)
            {
                if (string.IsNullOrWhiteSpace(change.Item1) || string.IsNullOrWhiteSpace(change.Item2))
                {
                    results.Add("Entrée ignorée : numéro de licence ou PT manquant.");
                    continue;
                }

                var error = await SubscribeAsTesterTask.Admin_ManuallySetTesterStatus(change.Item1, change.Item3, change.Item2);
                var action = change.Item3 ? "Ajout" : "Retrait";
                results.Add(error == null
                    ? $"{action} de {change.Item1} (PT : {change.Item2}) effectué."
                    : $"{action} de {change.Item1} (PT : {change.Item2}) échoué : {error}");
            }

            CommonUiManager.ModalsManager.DisplayAskModal(string.Join("\n\n", results));
        }

        /// <summary>
        /// Mobile only. On pause it records whether the client was connected or reconnecting and
        /// cancels any flow, so no retry runs in the background. On resume it refreshes the layout
        /// and may drop the old connection. It starts a reconnection when the client was connected
        /// before and is not now. Then it handles a tapped notification and resumes pending
        /// purchases.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            if (Tools.PlatformTool.IsMobile)
            {
                if (isPaused)
                {
                    WasOnlineClientConnectedWhenBackgrounded = CommonUiManager.Connector.IsOnlineClientConnected || IsMobileBackgroundReconnectionInProgress;
                    CancelMobileBackgroundReconnection();
                }
                else
                {
                    UpdateMobileMenuLayout();
                    UpdateMobileTopRightButtonsVisibility();
                    // A client that was connected is reconnected from scratch when auto-connect is
                    // allowed, even if it looks connected. A dropped transport is refreshed in
                    // every case.
                    var shouldRefreshStaleSocket =
                        WasOnlineClientConnectedWhenBackgrounded &&
                        ClientServer.Connector.IsAutoConnectToServerEnabled &&
                        !CommonUiManager.Connector.IsAutoConnectSuppressedForCurrentSession;
                    if (!CommonUiManager.Connector.IsOnlineClientNull &&
                        (shouldRefreshStaleSocket || !CommonUiManager.Connector.IsOnlineClientTransportConnected))
                    {
                        Utils.Logger.Log("Refreshing mobile server connection after resume.");
                        CommonUiManager.Connector.DisconnectFromOnlineServer();
                    }

                    // Example: connected before pause with auto-connect on means the client is
                    // dropped above. If it is then not connected, the silent reconnection starts.
                    // Otherwise the flag is cleared so later error callbacks are handled normally.
                    if (WasOnlineClientConnectedWhenBackgrounded && !CommonUiManager.Connector.IsOnlineClientConnected)
                    {
                        StartMobileBackgroundReconnection();
                    }
                    else
                    {
                        WasOnlineClientConnectedWhenBackgrounded = false;
                    }

                    Utils.FirebaseMessagingManager.TryHandleOpenedNotification();
                    IapManagerStatic.ResumePendingPurchases();
                }
            }
        }

        protected override void DisplayRennetoServerMaintenanceDialog(string title = null, string text = null)
        {
            // Title and text are passed as given, and may be null.
            CommonUiManager.ModalsManager.DisplayAskModal(title, text);
        }

        public void ClickOnClientButton()
        {
            // Desktop always goes to player identification. Mobile does so only when no direct
            // login with stored credentials could be started.
            if (!Tools.PlatformTool.IsMobile || !TryConnectDirectlyToServer(manually: true))
            {
                // Identification is needed:
                IdentifyPlayer(Utils.IdentificationType.ClassicGameServer, false);
            }
        }

        public override void UpdateServerButton()
        {
            // Desktop server instances label the button by whether the online server is running.
            if (Tools.PlatformTool.IsDesktop && !CommonUiManager.Connector.IsClient)
            {
                serverButtonText.text = CommonUiManager.Connector.IsOnlineServerConnected
                    ? "Gérer le serveur"
                    : "Créer un serveur";
            }
        }

        public override void ReconnectionTimeUpdated(int leftSeconds)
        {
            Utils.Logger.LogError("ReconnectionTimeUpdated ERROR: OnlineGameUiManager should be GameUiManager");
        }

        public override void ReconnectionTimeEnded(OnlinePlayer player)
        {
            Utils.Logger.LogError("ReconnectionTimeEnded ERROR: OnlineGameUiManager should be GameUiManager");
        }

        public override void ServerErrorWhileListeningIncomingConnections()
        {
            // After a listening error on the server, the server button label is refreshed.
            base.ServerErrorWhileListeningIncomingConnections();
            UpdateServerButton();
        }

        /// <summary>
        /// Game server login: identified mobile licenciés and subscribed non-licenciés use their
        /// stored credentials. A club key gets an explanation with an offer to deactivate it. An
        /// activation-key licencié picks from the player list, preselecting the stored id when
        /// password storing is on. Server checkers do nothing. ClassicLicencie always opens the
        /// list without preselection, and any other type throws.
        /// </summary>
        public void IdentifyPlayer(Utils.IdentificationType identificationType, bool trySkipPasswordStep = false)
        {
            if (identificationType == Utils.IdentificationType.ClassicGameServer)
            {
                if (CommonUiManager.Connector.IsMobileLicencieIdentified ||
                    (CommonUiManager.Connector.IsNotLicencieIdentified && CommonUiManager.Connector.IsNotLicencieSubscribed))
                {
                    TryLogInToGameServer(AccountInfo.StoredIdentifier, AccountInfo.StoredPassword);
                }
                else
                {
                    if (IsClubActivationKeyActivated())
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal(
                            "Connexion impossible",
                            "Vous avez activé //une clé club//, mais la connexion au serveur nécessite //une clé licencié(e)//." +
                            "\n\nDésactivez votre clé club si besoin pour utiliser une clé licencié(e).",
                            "Désactiver la clé", 
                            "OK", 
                            mainMenuManager.DeactivateKeyButtonClicked,
                            null,
                            true,
                            true);
                    }
                    else if(CommonUiManager.Connector.IsActivationKeyLicencieIdentified)
                    {
                        var selectedPlayerId = Utils.PlayerStoringInfoHelper.IsPasswordStoringEnabled
                            ? Utils.PlayerStoringInfoHelper.StoredPlayerId
                            : null;
                        Tools.DatabaseTool.ShowLicenciesPlayersList(this,
                            true,
                            identificationType,
                            trySkipPasswordStep,
                            selectedPlayerId);
                    }
                    else if (Connector.IsServerChecker)
                    {
                        // Do nothing
                    }
                    else
                    {
                        Tools.AssertTool.ShouldNotBeCalled();
                    }
                }
            }
            else if (identificationType == Utils.IdentificationType.ClassicLicencie)
            {
                Tools.DatabaseTool.ShowLicenciesPlayersList(this, true, identificationType, trySkipPasswordStep);
            }
            else
            {
                throw new Exception("IdentifyPlayer error: identificationType should not be " +
                                    identificationType);
            }
        }

        /// <summary>
        /// A null result from CheckProtection counts as success. A club key is then recognised by a
        /// non-blank pre-licence or club number together with a blank subscriber name.
        /// </summary>
        private static bool IsClubActivationKeyActivated()
        {
            string subscriberName = null;
            string preLicenceOrClubNumber = null;
            string subscriptionEndDate = null;
            var claimNumberOfMaxLicencies = -1;
            return Tools.SecurityTool.Get().CheckProtection(
                ref subscriberName,
                ref preLicenceOrClubNumber,
                ref subscriptionEndDate,
                ref claimNumberOfMaxLicencies) == null && !string.IsNullOrWhiteSpace(preLicenceOrClubNumber)
                                                                  && string.IsNullOrWhiteSpace(subscriberName);
        }

        /// <summary>
        /// Ignored while a connection is in progress or when already connected as the same player.
        /// IsTryingToConnectToServer is set before the task starts. Other paths check it, and the
        /// reconnection timeout clears it. ServerLoginFailed is passed as the failure callback.
        /// </summary>
        public void TryLogInToGameServer(
            string playerId,
            string password,
            bool forceConnection = false,
            bool displayProgressModal = true,
            bool isSilentStartupConnection = false)
        {
            if (CommonUiManager.Connector.IsTryingToConnectToServer ||
                CommonUiManager.Connector.IsOnlineClientConnected &&
                CommonUiManager.OnlineClient.PlayerId == playerId)
                return;

            CommonUiManager.Connector.IsTryingToConnectToServer = true;
            Utils.StartupPerformanceTracker.Mark("game_server_login_requested");

            new ServerLoginTask(
                this,
                playerId,
                password,
                Utils.IdentificationType.ClassicGameServer,
                forceConnection,
                ServerLoginFailed,
                displayProgressModal,
                isSilentStartupConnection).Execute();
        }

        /// <summary>
        /// To set when server starts or client connected:
        /// Adds some text at the end of the window title
        /// </summary>
        public static string GetServerSideWindowTitlePart(bool isServer, bool isServerChecker)
        {
            return " - " + (isServer ? "Server" : isServerChecker ? "Server checker" : "") + " - ";
        }

        /// <summary>
        /// Dispatches on the finished account task. Any task type not handled below throws.
        /// </summary>
        public override void AccountServerTaskSucceeded(Utils.AccountTaskType taskType, string email,
            string identifier, string password, string firstName, string lastName, bool storeInfo, int freeGamesPlayedNumber)
        {
            base.AccountServerTaskSucceeded(taskType, email, identifier, password, firstName, lastName, storeInfo, freeGamesPlayedNumber);

            if (taskType == Utils.AccountTaskType.CREATE_ACCOUNT)
            {
                // The continuation is taken before the old login modal closes, then handed to a
                // new login modal prefilled with the new account's email.
                var loginContinuation = ModalsManager.AccountLoginModal?.TakeLoginContinuation();
                ModalsManager.CreateAccountModal?.Dismiss();
                ModalsManager.AccountLoginModal?.Dismiss();
                CommonUiManager.ModalsManager.DisplayAccountLoginModal(email, loginContinuation);
            }
            else if (taskType == Utils.AccountTaskType.LOG_IN_AS_NOT_LICENCIE ||
                     taskType == Utils.AccountTaskType.LOG_IN_AS_LICENCIE)
            {
                Utils.StartupPerformanceTracker.Mark("account_login_ui_handling_started");
                // The connector records the login first, so the protection check sees the new
                // identity.
                var isNotLicencie = taskType == Utils.AccountTaskType.LOG_IN_AS_NOT_LICENCIE;
                CommonUiManager.Connector.LogInAsLicencieOrNotLicencie(identifier, password, firstName, lastName, storeInfo, isNotLicencie);
                var loginAccepted = HandleLicencieOrNotLicencieProtectionStuff(identifier, isNotLicencie);
                Utils.StartupPerformanceTracker.Mark("account_login_protection_checked");
                CommonUiManager.Connector.IsStoredAccountValidationPending = false;

                if (loginAccepted)
                {
                    // Shows the progress modal only if a game server connection is already under
                    // way at this point.
                    DisplaySilentStartupGameServerProgressModalIfNeeded();

                    if (CommonUiManager.Connector.IsOnlineClientConnected)
                    {
                        CommonUiManager.Connector.OnlineClient.TryJoinMatchFromNotification();
                    }

                    if (Tools.PlatformTool.IsMobile)
                    {
                        // Mobile starts its own non-manual connection and skips the internet
                        // check.
                        TryConnectDirectlyToServer(false, true);
                    }

                    LoggedAsLicencieOrNotLicenciedUiUpdate(identifier, isNotLicencie);
                }
                else
                {
                    // A rejected login drops the match a notification was about to open, and
                    // reveals the menu if it was held opaque.
                    CommonUiManager.DiscardPendingNotificationMatch();
                }

                if (!loginAccepted)
                {
                    RevealNotificationLaunchTransitionIfNeeded();
                }

                Utils.StartupPerformanceTracker.Mark("account_login_ui_handling_completed");

                if (isNotLicencie)
                {
                    if (loginAccepted)
                    {
                        // For an accepted non-licencié login, the continuation is taken before the
                        // modal closes and run after it.
                        var loginContinuation = ModalsManager.AccountLoginModal?.TakeLoginContinuation();
                        ModalsManager.AccountLoginModal?.Dismiss();
                        loginContinuation?.Invoke();
                    }
                }
                else if (ModalsManager.IsPlayerPasswordModalDisplayed)
                {
                    ModalsManager.PlayerPasswordModal.Dismiss();
                }

                if (isNotLicencie && loginAccepted)
                {
                    // Pending purchases resume only once a non-licencié account is accepted.
                    IapManagerStatic.ResumePendingPurchases();
                }
            }
            else if (taskType == Utils.AccountTaskType.LOG_OUT)
            {
                DisconnectFromAccount();
            }
            else if (taskType == Utils.AccountTaskType.SEND_VERIFICATION_EMAIL)
            {
                CommonUiManager.ModalsManager.DisplayAskModal(
                    "Email envoyé",
                    "Un email vient d'être envoyé à l'adresse //" + email + "//, contenant votre identifiant d'utilisateur." +
                    "\n\nVérifiez votre boîte de réception (ou vos spams) et reportez votre identifiant.");
            }
            else if (taskType == Utils.AccountTaskType.SEND_RESET_PASSWORD_EMAIL)
            {
                CommonUiManager.ModalsManager.DisplayAskModal(
                    "Email envoyé",
                    "Un email vient d'être envoyé à l'adresse //" + email + "//, contenant votre identifiant d'utilisateur ainsi qu'un lien pour réinitialiser votre mot de passe.");
                ModalsManager.AccountPasswordResetModal?.Dismiss();
            }
            else if (taskType == Utils.AccountTaskType.NEW_FREE_GAME_STARTED ||
                     taskType == Utils.AccountTaskType.GET_FREE_GAMES_PLAYED_NUMBER)
            {
                // Both free-game tasks only refresh the remaining games text.
                UpdateFreeGamesStillLayout();
            }
            else
                throw new ArgumentOutOfRangeException(nameof(taskType), taskType, null);
        }

        /// <summary>
        /// Mobile only, and only while a server connection is in progress.
        /// </summary>
        private static void DisplaySilentStartupGameServerProgressModalIfNeeded()
        {
            if (Tools.PlatformTool.IsMobile && CommonUiManager.Connector.IsTryingToConnectToServer)
            {
                ModalsManager.ProgressModal.InitAndDisplay(
                    "Connexion au serveur",
                    "Veuillez patienter pendant la connexion au serveur...",
                    cancelAction: null,
                    modalId: SilentStartupGameServerProgressModalId);
                Utils.StartupPerformanceTracker.Mark("game_server_startup_progress_modal_displayed");
            }
        }

        /// <summary>
        /// Clears the pending stored-account validation and any notification match, then reveals
        /// the menu.
        /// </summary>
        protected override void LicencieOrNotLicencieLogInError(string errorMessage, string identifier, bool isNotLicencie)
        {
            CommonUiManager.Connector.IsStoredAccountValidationPending = false;
            CommonUiManager.DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();

            // A plain "not connected" error for an identified user keeps the account and only
            // reruns the local protection check.
            if (errorMessage.Equals(Tools.ConnectionTool.NotConnectedMessage) && CommonUiManager.Connector.IsLicencieOrNotLicencieIdentified)
            {
                HandleLicencieOrNotLicencieProtectionStuff(identifier, isNotLicencie);
                return;
            }

            // Any other error logs the identified user out before the base class reports it.
            if (CommonUiManager.Connector.IsLicencieOrNotLicencieIdentified)
            {
                DisconnectFromAccount();
            }

            base.LicencieOrNotLicencieLogInError(errorMessage, identifier, isNotLicencie);
        }

        protected override void AccountServerLogOutTaskFailed(string errorMessage, bool forceDisconnection)
        {
            // A forced logout that failed on the server still logs out locally.
            if (forceDisconnection)
            {
                DisconnectFromAccount();
            }
            else
            {
                base.AccountServerLogOutTaskFailed(errorMessage, forceDisconnection);
            }
        }

        /// <summary>
        /// Cancels reconnection and marks the client as manually torn down, then clears the login
        /// continuation, closes the offers and logs out in the connector. Mobile also rebuilds the
        /// menu and shows a toast.
        /// </summary>
        public void DisconnectFromAccount()
        {
            PrepareForManualDisconnection();
            ModalsManager.AccountLoginModal?.SetLoginContinuation(null);
            ModalsManager.SubscribeOffersModal?.Dismiss();
            CommonUiManager.Connector.LogOutAsLicencieOrNotLicencie();

            if (Tools.PlatformTool.IsMobile)
            {
                UpdatePlayerStateChangeUi();
                ShowToast("Vous avez été déconnecté(e) de votre compte");
            }
        }

        /// <summary>
        /// Returns true only when a login was actually started. The lock on the connector makes the
        /// check-then-start atomic for callers using the same lock. A start needs, in order: not
        /// connected or connecting; a manual request, or auto-connect enabled and not suppressed
        /// for this session; internet access unless skipped; and a licencié or subscribed
        /// non-licencié identity. Credentials come from AccountInfo on mobile and
        /// PlayerStoringInfoHelper on desktop, and both must be non-null.
        /// </summary>
        public bool TryConnectDirectlyToServer(
            bool manually = false,
            bool skipInternetConnectionCheck = false,
            bool displayProgressModal = true,
            bool isSilentStartupConnection = false)
        {
            // Goal: LogIn to the server with the stored Player Id and Password
            //       Or display an error
            lock (CommonUiManager.Connector)
            {
                if (!CommonUiManager.Connector.IsOnlineClientConnected &&
                    !CommonUiManager.Connector.IsTryingToConnectToServer &&
                    (manually || ClientServer.Connector.IsAutoConnectToServerEnabled && !CommonUiManager.Connector.IsAutoConnectSuppressedForCurrentSession) &&
                    (skipInternetConnectionCheck || Tools.ConnectionTool.IsConnectedToTheInternet()) &&
                    (CommonUiManager.Connector.IsLicencieIdentified ||
                     CommonUiManager.Connector.IsNotLicencieIdentified && CommonUiManager.Connector.IsNotLicencieSubscribed))
                {
                    var playerId = Tools.PlatformTool.IsMobile
                        ? AccountInfo.StoredIdentifier
                        : Utils.PlayerStoringInfoHelper.StoredPlayerId;
                    var password = Tools.PlatformTool.IsMobile
                        ? AccountInfo.StoredPassword
                        : Utils.PlayerStoringInfoHelper.StoredPassword;
                    if (playerId != null && password != null)
                    {
                        TryLogInToGameServer(playerId, password, displayProgressModal: displayProgressModal, isSilentStartupConnection: isSilentStartupConnection);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the action at once when connected. Returns false when neither connected nor
        /// reconnecting, so the caller handles it. During a reconnection it stores the action,
        /// replacing any earlier one, shows a cancellable progress modal whose cancel drops the
        /// action, and returns true.
        /// </summary>
        public bool TryExecuteOnlineAction(Action action)
        {
            if (CommonUiManager.Connector.IsOnlineClientConnected)
            {
                action?.Invoke();
                return true;
            }

            if (!IsMobileBackgroundReconnectionInProgress)
            {
                return false;
            }

            PendingOnlineActionAfterReconnection = action;
            ModalsManager.ProgressModal.InitAndDisplay(
                "Connexion au serveur",
                "Veuillez patienter pendant la reconnexion au serveur...",
                null,
                CancelPendingOnlineActionAfterReconnection,
                null,
                false,
                false);


            // If onlineClient is currently connecting -> this call is no-op. In this case we need to wait until client is connected or disconnected
            if (!CommonUiManager.Connector.IsTryingToConnectToServer)
            // Connection failed or client disconnected previously, launching new try
            {
                // Pulls a queued retry forward instead of waiting out its delay.
                StartNextMobileBackgroundReconnectionAttempt(true);
            }

            return true;
        }

        private void CancelPendingOnlineActionAfterReconnection()
        {
            PendingOnlineActionAfterReconnection = null;
        }

        /// <summary>
        /// Clears the triggers that led here, then completes at once if already connected. Session
        /// modals are closed. When auto-connect is off or suppressed, the saved delayed games
        /// snapshot is dropped and no attempt is made. Otherwise previous callbacks are cancelled,
        /// a new token is created, the count goes back to 0, and the flow is marked in progress
        /// before the first attempt.
        /// </summary>
        private void StartMobileBackgroundReconnection()
        {
            WasOnlineClientConnectedWhenBackgrounded = false;
            CommonUiManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection = false;
            if (CommonUiManager.Connector.IsOnlineClientConnected)
            {
                CompleteMobileBackgroundReconnection();
                return;
            }

            DismissOnlineSessionModals();
            ModalsManager.DismissOnlineGameStartModals();

            if (!ClientServer.Connector.IsAutoConnectToServerEnabled ||
                CommonUiManager.Connector.IsAutoConnectSuppressedForCurrentSession)
            {
                CommonUiManager.Connector.ClearMobileDelayedGamesSnapshotForRecovery();
                UpdatePlayerStateChangeUi();
                return;
            }

            // A new reconnection flow should supersede any delayed callback from a previous one.
            CancelMobileBackgroundReconnectionCallbacks();
            MobileBackgroundReconnectionCts = new CancellationTokenSource();
            MobileBackgroundReconnectionAttempts = 0;
            IsMobileBackgroundReconnectionInProgress = true;
            UpdatePlayerStateChangeUi();
            StartNextMobileBackgroundReconnectionAttempt(false);
        }

        /// <summary>
        /// Runs one attempt. It completes instead when the flow ended or the client is already
        /// connected, and does nothing while a connection is already in progress, because that
        /// connection's own result continues the flow.
        /// </summary>
        private void StartNextMobileBackgroundReconnectionAttempt(bool expediteScheduledRetry)
        {
            if (!IsMobileBackgroundReconnectionInProgress || CommonUiManager.Connector.IsOnlineClientConnected)
            {
                CompleteMobileBackgroundReconnection();
                return;
            }

            if (CommonUiManager.Connector.IsTryingToConnectToServer)
            {
                return;
            }

            if (expediteScheduledRetry && IsMobileBackgroundReconnectionRetryScheduled)
            {
                // Replace the delayed callback so the queued attempt is not launched again.
                ResetMobileBackgroundReconnectionCallbacks();
            }

            // Cleared here because this call is the retry that was queued.
            IsMobileBackgroundReconnectionRetryScheduled = false;
            // The limit is checked before incrementing. Example: with 3 attempts already made, the
            // flow ends as failed.
            if (MobileBackgroundReconnectionAttempts >= MobileBackgroundReconnectionMaxAttempts)
            {
                FinishMobileBackgroundReconnectionAfterFailure();
                return;
            }

            MobileBackgroundReconnectionAttempts++;
            var attemptNumber = MobileBackgroundReconnectionAttempts;
            Utils.Logger.Log("Trying silent mobile background reconnection (attempt " +
                             attemptNumber + "/" + MobileBackgroundReconnectionMaxAttempts + ").");

            // Non-manual, so it respects the auto-connect settings, and no progress modal is
            // shown. When no login can be started, this counts as a failed attempt.
            if (!TryConnectDirectlyToServer(false, displayProgressModal: false))
            {
                HandleMobileBackgroundReconnectionFailure();
                return;
            }

            // A close/error callback may have been handled synchronously while starting.
            if (!IsMobileBackgroundReconnectionInProgress || MobileBackgroundReconnectionCts == null)
            {
                return;
            }

            // The timeout is ignored if the token was cancelled, if the flow ended, or if a newer
            // attempt started. attemptNumber must still match the counter.
            var cancellationToken = MobileBackgroundReconnectionCts.Token;
            // Keep the timeout on the Unity main thread because disconnection mutates UI-owned state.
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                if (IsMobileBackgroundReconnectionInProgress &&
                    MobileBackgroundReconnectionAttempts == attemptNumber &&
                    !CommonUiManager.Connector.IsOnlineClientConnected &&
                    CommonUiManager.Connector.IsTryingToConnectToServer)
                {
                    Utils.Logger.Log("Silent mobile background reconnection timed out.");
                    // If the backend never calls the failure callback, this main-thread callback
                    // cancels the stale connection attempt and schedules or finishes recovery.
                    CommonUiManager.Connector.IsTryingToConnectToServer = false;
                    CommonUiManager.Connector.DisconnectFromOnlineServer();
                    HandleMobileBackgroundReconnectionFailure();
                }
            }, MobileBackgroundReconnectionAttemptTimeoutMs, cancellationToken);
        }

        /// <summary>
        /// Returns false when no flow is running or the client is connected, and the caller then
        /// shows its normal error UI. True means the failure was absorbed: a retry is queued or the
        /// flow ended.
        /// </summary>
        private bool HandleMobileBackgroundReconnectionFailure()
        {
            if (!IsMobileBackgroundReconnectionInProgress || CommonUiManager.Connector.IsOnlineClientConnected)
            {
                return false;
            }

            // Timeout and real connection failure can race; only one retry may be queued.
            if (IsMobileBackgroundReconnectionRetryScheduled)
            {
                return true;
            }

            // Drops the half-open connection so the next attempt starts clean.
            CommonUiManager.Connector.IsTryingToConnectToServer = false;
            CommonUiManager.Connector.DisconnectFromOnlineServer();

            if (MobileBackgroundReconnectionAttempts >= MobileBackgroundReconnectionMaxAttempts)
            {
                FinishMobileBackgroundReconnectionAfterFailure();
                return true;
            }

            IsMobileBackgroundReconnectionRetryScheduled = true;

            // A missing token means no callback can be scheduled, so the flow ends as failed.
            if (MobileBackgroundReconnectionCts == null)
            {
                FinishMobileBackgroundReconnectionAfterFailure();
                return true;
            }

            var cancellationToken = MobileBackgroundReconnectionCts.Token;
            // Example: a failure after attempt 1 waits 1000 ms. Failures after attempt 2 wait
            // 10000 ms. A failure after attempt 3 never reaches here, because of the limit check
            // above.
            var delayMs = MobileBackgroundReconnectionAttempts == 1
                ? MobileBackgroundReconnectionFirstRetryDelayMs
                : MobileBackgroundReconnectionRetryDelayMs;
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                IsMobileBackgroundReconnectionRetryScheduled = false;
                StartNextMobileBackgroundReconnectionAttempt(false);
            }, delayMs, cancellationToken);
            return true;
        }

        /// <summary>
        /// The pending action is read and cleared before the state changes, so it runs once, after
        /// the UI shows the connected state. The delayed games layout is skipped while the list is
        /// still loading.
        /// </summary>
        private void CompleteMobileBackgroundReconnection()
        {
            if (!IsMobileBackgroundReconnectionInProgress)
            {
                return;
            }

            var pendingAction = PendingOnlineActionAfterReconnection;
            PendingOnlineActionAfterReconnection = null;
            IsMobileBackgroundReconnectionInProgress = false;
            IsMobileBackgroundReconnectionRetryScheduled = false;
            CancelMobileBackgroundReconnectionCallbacks();
            UpdatePlayerStateChangeUi();
            if (CommonUiManager.CurrentClient?.IsDelayedGamesListLoading != true)
            {
                UpdateDelayedGamesLayout();
            }

            pendingAction?.Invoke();
        }

        /// <summary>
        /// Same cleanup as a success, plus dropping the saved snapshot and closing game start
        /// modals. An error dialog is shown only if the user was waiting on a deferred action.
        /// </summary>
        private void FinishMobileBackgroundReconnectionAfterFailure()
        {
            var hadPendingOnlineAction = PendingOnlineActionAfterReconnection != null;
            PendingOnlineActionAfterReconnection = null;
            IsMobileBackgroundReconnectionInProgress = false;
            IsMobileBackgroundReconnectionRetryScheduled = false;
            CancelMobileBackgroundReconnectionCallbacks();
            CommonUiManager.Connector.ClearMobileDelayedGamesSnapshotForRecovery();
            UpdatePlayerStateChangeUi();
            ModalsManager.DismissOnlineGameStartModals();

            if (hadPendingOnlineAction)
            {
                ModalsManager.ProgressModal.Dismiss();
                CommonUiManager.ModalsManager.DisplayAskModal
                (
                    "Connexion impossible",
                    "La reconnexion au serveur n'a pas abouti. Veuillez réessayer plus tard."
                );
            }
        }

        /// <summary>
        /// Stops the flow without touching the UI. Used on pause and before manual disconnections.
        /// </summary>
        private void CancelMobileBackgroundReconnection()
        {
            PendingOnlineActionAfterReconnection = null;
            IsMobileBackgroundReconnectionInProgress = false;
            IsMobileBackgroundReconnectionRetryScheduled = false;
            CancelMobileBackgroundReconnectionCallbacks();
        }

        /// <summary>
        /// Cancels queued callbacks but keeps a live token, so the attempt started next can still
        /// schedule its timeout.
        /// </summary>
        private void ResetMobileBackgroundReconnectionCallbacks()
        {
            CancelMobileBackgroundReconnectionCallbacks();
            MobileBackgroundReconnectionCts = new CancellationTokenSource();
        }

        private void CancelMobileBackgroundReconnectionCallbacks()
        {
            // Cancelled before being disposed, so delayed callbacks holding the token see the
            // cancellation. Null then means no flow owns callbacks.
            MobileBackgroundReconnectionCts?.Cancel();
            MobileBackgroundReconnectionCts?.Dispose();
            MobileBackgroundReconnectionCts = null;
        }

        private void UpdateMobileBackgroundReconnectionIndicator()
        {
            mobileBackgroundReconnectionIndicator.SetActive(
                Tools.PlatformTool.IsMobile &&
                IsMobileBackgroundReconnectionInProgress);
        }

        /// <summary>
        /// Setting IsBeingManuallyDestructed makes pending invitation buttons do nothing, because
        /// currentInvitationClient checks it.
        /// </summary>
        private void PrepareForManualDisconnection()
        {
            DismissOnlineSessionModals();
            CancelMobileBackgroundReconnection();
            WasOnlineClientConnectedWhenBackgrounded = false;
            CommonUiManager.Connector.ShouldStartMobileMenuRecoveryAfterUnexpectedDisconnection = false;
            CommonUiManager.Connector.ClearMobileDelayedGamesSnapshotForRecovery();

            var onlineClient = CommonUiManager.OnlineClient;
            if (onlineClient != null)
            {
                onlineClient.IsBeingManuallyDestructed = true;
            }
        }

        /// <summary>
        /// Suppresses auto-connect for the rest of the session. Desktop also stores auto-connect as
        /// off, until RememberSuccessfulServerConnection turns it back on after a later success.
        /// </summary>
        public void DisconnectManuallyFromServer()
        {
            PrepareForManualDisconnection();
            CommonUiManager.Connector.IsAutoConnectSuppressedForCurrentSession = true;
            if (Tools.PlatformTool.IsDesktop)
            {
                ClientServer.Connector.IsAutoConnectToServerEnabled = false;
            }

            CommonUiManager.Connector.DisconnectFromOnlineServer();
            UpdatePlayerStateChangeUi();
            UpdateDelayedGamesLayout();
            ShowToast("Vous êtes bien déconnecté(e) du serveur ClassiJeu");
        }

        public void TryShowPlayDgModal()
        {
            // When no new delayed game can be started, a message gives the limit instead.
            if (CommonUiManager.CurrentClient.CanStartNewDg)
            {
                CommonUiManager.ModalsManager.DisplayAskModal
                (
                    "Choix de l'adversaire",
                    "Choisissez si vous voulez jouer contre quelqu'un en particulier, ou bien contre quelqu'un de votre niveau choisi par le serveur.",
                    "Choisir son adversaire",
                    "Choix automatique",
                    ShowDgOpponentsPlayersList,
                    ChooseMatchmakingForDelayedGame,
                    true,
                    true
                );
            }
            else
            {
                CommonUiManager.ModalsManager.DisplayAskModal("Vous ne pouvez pas débuter une nouvelle partie en différé car vous avez déjà " +
                                                              10 + " parties en cours.");
            }
        }

        /// <summary>
        /// Opens the modal with an empty list. While it is open, RoomPlayersInfosMessageReceived
        /// and PlayersListResponseMessageReceived fill it.
        /// </summary>
        private static void ShowDgOpponentsPlayersList()
        {
            var onlineClient = CommonUiManager.CurrentClient;
            if (onlineClient == null)
            {
                return;
            }

            CommonUiManager.ModalsManager.DisplayDgPlayersModal(new List<ClassicOnlinePlayer>());
            onlineClient.SubscribeToRoomPlayerInfosListUpdate();
        }

        private void ChooseMatchmakingForDelayedGame()
        {
            ShowGameStartModal(CommonUiManager.OnlineClient, isDelayedGame: true, isMatchmakingGame: true);
        }

        public void ClickOnAboutButton()
        {
            // The about modal's check button runs a user-triggered version check.
            ModalsManagerLocator.Get().DisplayAboutModal(false, () => CheckForNewAppVersion(true));
        }

        public void PlayFreelyButtonClicked()
        {
            PlayFreely();
        }

        /// <summary>
        /// The free player flag is set before the UI refresh so the connected layout applies. The
        /// message gives the remaining free games, or the no-more-games dialog shows when none are
        /// left.
        /// </summary>
        private void PlayFreely()
        {
            Tools.SecurityTool.IsFreePlayer = true;
            TryUpdateFreeGamesPlayedNumberFromServer();
            UpdatePlayerStateChangeUi();

            if (Tools.SecurityTool.StillFreeGamesToPlay)
            {
                var message = "Vous pouvez maintenant jouer //" +
                              Tools.TextTool.HandlePlural(Tools.SecurityTool.StillFreeGamesToPlayNumber, "partie", "gratuite") +
                              " contre des robots//.\n\n" +
                              "Si vous appréciez, abonnez-vous pour avoir //un accès illimité à ClassiJeu// " +
                              "et jouer en ligne contre d'autres personnes !";
                CommonUiManager.ModalsManager.DisplayAskModal("Tester gratuitement", message);
            }
            else
            {
                ShowNoMoreFreeGamesDialog();
            }
        }

        public void IamLicensedButtonClicked()
        {
            TryLogInMobileLicencie();
        }

        private void TryLogInMobileLicencie()
        {
            IdentifyPlayer(Utils.IdentificationType.ClassicLicencie);
        }

        public void IamNotLicensedButtonClicked()
        {
            CommonUiManager.ModalsManager.DisplayAccountLoginModal();
        }

        /// <summary>
        /// The manager may be destroyed during the await, hence the Unity null check. An automatic
        /// check without internet stays silent.
        /// </summary>
        public async void CheckForNewAppVersion(bool triggeredByUser)
        {
            var isConnectedToInternet = await Tools.ConnectionTool.IsConnectedToTheInternetAsync();
            if (this == null)
                return;

            if (isConnectedToInternet)
            {
                Utils.RetrieveAppOnlineVersionTask.Execute(triggeredByUser, onlineVersion => AppOnlineVersionRetrieved(onlineVersion, triggeredByUser));
            }
            else if (triggeredByUser)
            {
                ModalsManager.StaticDisplayAskModal(Tools.ConnectionTool.NotConnectedMessage);
            }
        }

        /// <summary>
        /// Stores the online build number for UpdateNewVersionButton. When a newer version exists,
        /// a held opaque menu is revealed so the dialog is visible. Example: a Date plus a
        /// DayVersion give " (dd/MM/yyyy, sous-version N)" after the version.
        /// </summary>
        private void AppOnlineVersionRetrieved(Utils.OnlineVersionInfo onlineVersionInfo, bool canDisplayNoNewVersionDialog)
        {
            if (this == null || onlineVersionInfo == null)
                return;

            Tools.PlayerPrefsTool.SetInt(CommonUiManager.Connector.AppOnlineBuildNumberKey, onlineVersionInfo.BuildNumber);

            if (onlineVersionInfo.IsNewVersion(PlatformDependant.Get().BuildNumber))
            {
                RevealNotificationLaunchTransitionIfNeeded();

                var dayVersion = onlineVersionInfo.DayVersion != null ? ", sous-version " + onlineVersionInfo.DayVersion : "";
                var dateText = onlineVersionInfo.Date != null ? " (" + Tools.DateTools.DateToString(onlineVersionInfo.Date.Value, "dd/MM/yyyy") + dayVersion + ")" : "";
                var message =
                    "La version " + onlineVersionInfo.FullVersion + dateText +
                    " de ClassiJeu est disponible !";
                ModalsManager.StaticDisplayAskModal(
                    "Nouvelle version",
                    message,
                    "Mettre à jour",
                    () => DoAppUpdate(onlineVersionInfo),
                    true,
                    true);
            }
            else if (canDisplayNoNewVersionDialog)
            {
                ModalsManager.StaticDisplayAskModal("Vous avez la dernière version de ClassiJeu.");
            }

            // Runs whatever the outcome, so the new version button reflects the stored build
            // number.
            UpdateNewVersionButton();
        }

        private static void DoAppUpdate(Utils.OnlineVersionInfo versionInfo)
        {
            // Mobile, or a version without a download URL, opens the new version page. Desktop
            // otherwise downloads the file with progress.
            if (Tools.PlatformTool.IsMobile || versionInfo.DownloadUrl == null)
                PlatformDependant.OpenNewVersionPage();
            else
            {
                new Utils.DownloadFileWithProgressTask(versionInfo, Utils.DownloadFileWithProgressTask.DownloadFileType.CLASSIJEU, false).Execute();
            }
        }

        /// <summary>
        /// Routes the password by identification type: game server login or licencié account login.
        /// Other types are ignored.
        /// </summary>
        public void PasswordRetrieved(TournamentPlayer player, string password, Utils.IdentificationType identificationType, bool rememberMe)
        {
            if (identificationType == Utils.IdentificationType.ClassicGameServer)
                TryLogInToGameServer(player.LicenseNumber, password);
            else if (identificationType == Utils.IdentificationType.ClassicLicencie)
                AccountServerTask.RunLogInAsLicencieTask(player.LicenseNumber, password, rememberMe);
        }

        #region IChoosePlayerHandler implementation

        /// <summary>
        /// On mobile an open password modal is switched to the new player in place. When none is
        /// open, one is opened, with the connector's password bypass setting. On desktop an open
        /// modal is left unchanged.
        /// </summary>
        public void PlayerChosen(TournamentPlayer player, Utils.IdentificationType identificationType, bool trySkipPasswordStep = false)
        {
            // On mobile, only one modal at a time (not two like on desktop)
            if (Tools.PlatformTool.IsMobile && ModalsManager.IsPlayerPasswordModalDisplayed)
            {
                ModalsManager.PlayerPasswordModal.UpdatePlayer(player);
            }

            if (!ModalsManager.IsPlayerPasswordModalDisplayed)
            {
                CommonUiManager.ModalsManager.DisplayPlayerPasswordModal(
                    this, 
                    player, 
                    identificationType, 
                    CommonUiManager.Connector.ShouldBypassPassword);
            }
        }

        #endregion IChoosePlayerHandler implementation

        private DelayedGamesSectionManager DelayedGamesInProgressListManager =>
            !Tools.PlatformTool.IsMobile ? delayedGamesInProgressListManager : mobileDelayedGamesInProgressListManager;

        private DelayedGamesSectionManager DelayedGamesEndedListManager =>
            !Tools.PlatformTool.IsMobile ? delayedGamesEndedListManager : mobileDelayedGamesEndedListManager;

        /// <summary>
        /// Hidden on server and checker instances. The in-progress list is initialized with false
        /// and the ended list with true.
        /// </summary>
        private void InitDelayedGamesPanel()
        {
            delayedGamesPanel.SetActive(!CommonUiManager.Connector.IsServer && !CommonUiManager.Connector.IsServerChecker);
            DelayedGamesInProgressListManager.Init(false);
            DelayedGamesEndedListManager.Init(true);
            UpdateDelayedGamesLayout();
        }

        protected override void UpdateDelayedGamesLayout()
        {
            base.UpdateDelayedGamesLayout();
            // Both lists are refreshed with false.
            DelayedGamesInProgressListManager.UpdateDelayedGames(false);
            DelayedGamesEndedListManager.UpdateDelayedGames(false);
        }

        #region Server Management

        /// <summary>
        /// Syncs the server toggles without triggering their handlers, then sets ranked match
        /// interactability and the maintenance label.
        /// </summary>
        private void InitServerCheckboxes()
        {
            enableWhiteListToggle.SetIsOnWithoutNotify(ServerCheckerManager.IsWhitelistEnabled);
            enableMatchToggle.SetIsOnWithoutNotify(ServerCheckerManager.IsMatchEnabled);
            enableRankedMatchToggle.SetIsOnWithoutNotify(ServerCheckerManager.IsRankedMatchEnabled);
            enableRennetoServerMaintenanceToggle.SetIsOnWithoutNotify(ServerCheckerManager.IsRennetoServerInMaintenance);
            UpdateRankedMatchCheckBoxUi();
            UpdateMaintenanceCheckBoxUi();
        }

        private void InitServerCheckerToggle()
        {
            enableServerCheckerToggle.SetIsOnWithoutNotify(ServerCheckerManager.IsServerCheckEnabled);
        }

        private CancellationTokenSource MaintenanceToken { get; set; }

        /// <summary>
        /// Both callbacks share one token, so EnableMaintenance(false) cancels both. Example: a
        /// start 2 h ahead and an end 5 h ahead give delays of 7200 and 18000 seconds. Storing the
        /// start time makes the toggle show "programmée" until the start fires.
        /// </summary>
        private void DelayMaintenanceStart(DateTime startDate, DateTime endDate)
        {
            var startSpan = startDate - DateTime.Now;
            var endSpan = endDate - DateTime.Now;

            MaintenanceToken = new CancellationTokenSource();
            
            Tools.InvokeTool.Invoke(this, TriggerMaintenanceStart, (float)startSpan.TotalSeconds, MaintenanceToken);
            Tools.InvokeTool.Invoke(this, TriggerMaintenanceEnd, (float)endSpan.TotalSeconds, MaintenanceToken);
            
            ServerCheckerManager.RennetoServerMaintenanceStartTime = startDate;

            UpdateMaintenanceCheckBoxUi();

            CommonUiManager.OnlineServer?.MaintenanceStateChanged(
                ServerCheckerManager.IsMatchEnabled,
                ServerCheckerManager.IsRankedMatchEnabled,
                ServerCheckerManager.IsRennetoServerInMaintenance,
                ServerCheckerManager.RennetoServerMaintenanceStartTime);
        }

        /// <summary>
        /// The dialog id lets TriggerMaintenanceEnd close this message.
        /// </summary>
        private void TriggerMaintenanceStart()
        {
            EnableMaintenance(true);
            CommonUiManager.ModalsManager.DisplayAskModal("La maintenance a été activée automatiquement.",
                modalId: MAINTENANCE_STARTED_AUTOMATICALLY_MODAL_ID);
        }

        /// <summary>
        /// Ending maintenance also cancels any remaining scheduled callback through
        /// EnableMaintenance.
        /// </summary>
        private void TriggerMaintenanceEnd()
        {
            EnableMaintenance(false);
            ModalsManager.FindDialogById(MAINTENANCE_STARTED_AUTOMATICALLY_MODAL_ID)?.Dismiss();
            CommonUiManager.ModalsManager.DisplayAskModal("La maintenance a été arrêtée automatiquement.");
        }

        /// <summary>
        /// Disabling cancels scheduled callbacks and clears the start time. Enabling keeps any
        /// scheduled start time. The new state is pushed to the online server if one exists.
        /// </summary>
        private void EnableMaintenance(bool enable)
        {
            if (!enable)
            {
                MaintenanceToken?.Cancel();

                ServerCheckerManager.RennetoServerMaintenanceStartTime = null;
            }

            ServerCheckerManager.IsRennetoServerInMaintenance = enable;

            UpdateRankedMatchCheckBoxUi();
            UpdateMaintenanceCheckBoxUi();

            CommonUiManager.OnlineServer?.MaintenanceStateChanged(
                ServerCheckerManager.IsMatchEnabled,
                ServerCheckerManager.IsRankedMatchEnabled,
                ServerCheckerManager.IsRennetoServerInMaintenance,
                ServerCheckerManager.RennetoServerMaintenanceStartTime);
        }

        /// <summary>
        /// The toggle reads as on when maintenance is active or scheduled. The label adds the
        /// scheduled date only while maintenance is scheduled but not yet active.
        /// </summary>
        private void UpdateMaintenanceCheckBoxUi()
        {
            enableRennetoServerMaintenanceToggle.SetIsOnWithoutNotify(
                ServerCheckerManager.IsRennetoServerInMaintenance || ServerCheckerManager.IsRennetoServerMaintenanceScheduled);
            enableRennetoServerMaintenanceToggleText.text =
                "Maintenance serveur RenneTo" +
                (ServerCheckerManager.IsRennetoServerMaintenanceScheduled && !ServerCheckerManager.IsRennetoServerInMaintenance
                    ? " programmée (" + Tools.DateTools.DateToString(ServerCheckerManager.RennetoServerMaintenanceStartTime.Value, "dd/MM/yyyy à HH'h'mm)")
                    : "");
        }

        private void UpdateRankedMatchCheckBoxUi()
        {
            // Ranked matches can be toggled only while matches are enabled and no maintenance is
            // running.
            enableRankedMatchToggle.interactable = ServerCheckerManager.IsMatchEnabled && !ServerCheckerManager.IsRennetoServerInMaintenance;
        }

        /// <summary>
        /// Flips the whitelist and pushes it to both the online and the local server, whichever
        /// exist.
        /// </summary>
        public static void WhitelistToggleClicked()
        {
            var isNowEnabled = !ServerCheckerManager.IsWhitelistEnabled;
            ServerCheckerManager.IsWhitelistEnabled = isNowEnabled;

            ConnectorManager.Connector.OnlineServer?.SetWhitelistEnabled(isNowEnabled);
            ConnectorManager.Connector.LocalServer?.SetWhitelistEnabled(isNowEnabled);
        }

        public void MatchToggleClicked()
        {
            // Flipping matches also changes whether the ranked toggle can be used, and the new
            // state is pushed to the online server.
            ServerCheckerManager.IsMatchEnabled = !ServerCheckerManager.IsMatchEnabled;
            UpdateRankedMatchCheckBoxUi();

            CommonUiManager.OnlineServer?.MaintenanceStateChanged(
                ServerCheckerManager.IsMatchEnabled,
                ServerCheckerManager.IsRankedMatchEnabled,
                ServerCheckerManager.IsRennetoServerInMaintenance,
                ServerCheckerManager.RennetoServerMaintenanceStartTime);
        }

        public static void RankedMatchToggleClicked()
        {
            ServerCheckerManager.IsRankedMatchEnabled = !ServerCheckerManager.IsRankedMatchEnabled;

            CommonUiManager.OnlineServer?.MaintenanceStateChanged(
                ServerCheckerManager.IsMatchEnabled,
                ServerCheckerManager.IsRankedMatchEnabled,
                ServerCheckerManager.IsRennetoServerInMaintenance,
                ServerCheckerManager.RennetoServerMaintenanceStartTime);
        }

        /// <summary>
        /// The toggle is put back at once. Its real state changes only after a confirmation,
        /// through EnableMaintenance or DelayMaintenanceStart, which resync it. Turning it on reads
        /// the schedule file. Turning it off asks to stop an active maintenance or to cancel a
        /// scheduled one.
        /// </summary>
        public void RennetoServerMaintenanceToggleClicked()
        {
            var newValue = enableRennetoServerMaintenanceToggle.isOn;
            enableRennetoServerMaintenanceToggle.SetIsOnWithoutNotify(!newValue);

            if (newValue)
            {
                ParseMaintenanceDateAndDisplayDialog((startNow, startDate, endDate) =>
                {
                    if (startNow)
                    {
                        EnableMaintenance(true);
                        CommonUiManager.ModalsManager.DisplayAskModal("La maintenance a été activée et devra être //arrêtée manuellement//.");
                    }
                    else
                    {
                        DelayMaintenanceStart(startDate.Value, endDate.Value);
                    }
                });
            }
            else
            {
                void CancelMaintenance()
                {
                    // Stopping is refused while the online server is still preparing maintenance.
                    if (CommonUiManager.OnlineServer?.IsPreparingRennetoMaintenance ?? false)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal(
                            "La maintenance est en cours d’activation. Veuillez attendre la fin de la préparation avant de l’arrêter.");
                        return;
                    }

                    EnableMaintenance(false);
                }

                if (ServerCheckerManager.IsRennetoServerInMaintenance)
                {
                    CommonUiManager.ModalsManager.DisplayAskModal(
                        "Maintenance",
                        "Voulez-vous arrêter la maintenance ?",
                        null,
                        "Arrêter",
                        null,
                        CancelMaintenance,
                        true,
                        true);
                }
                else if (ServerCheckerManager.IsRennetoServerMaintenanceScheduled)
                {
                    CommonUiManager.ModalsManager.DisplayAskModal(
                        "Maintenance",
                        "Voulez-vous déprogrammer la maintenance prévue ?",
                        null,
                        "Déprogrammer",
                        null,
                        CancelMaintenance,
                        true,
                        true);
                }
            }
        }

        /// <summary>
        /// With a schedule file, the dates are checked in order: unreadable, end not after start,
        /// start in the past, start 100 days away or more, duration 7 days or more. Any failure
        /// shows a message. Valid dates ask for confirmation of the schedule. A missing file, or
        /// two lines starting with '#', offer an immediate start instead. Example: a start tomorrow
        /// at 22:00:00 and an end the day after at 02:00:00 last 4 h and pass every check.
        /// </summary>
        private static void ParseMaintenanceDateAndDisplayDialog(Action<bool, DateTime?, DateTime?> validateAction)
        {
            var filePath = ClassicServer.GetServerMaintenanceTextFilePath;

            var skipToDemandStartOrErrorAlert = false;
            var fileExists = Tools.FileTool.DoesFileExist(filePath);
            if (fileExists)
            {
                var (startDate, endDate) = ParseMaintenanceDate(filePath, out var askStartDirectly);
                skipToDemandStartOrErrorAlert = askStartDirectly;

                if (!skipToDemandStartOrErrorAlert)
                {
                    if (startDate == null || endDate == null)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("Le fichier //" + filePath + "// contient des dates invalides." +
                                "\n\nIl doit y avoir deux lignes de la forme //dd/MM/yyyy HH:mm:ss//.");
                    }
                    else if (endDate <= startDate)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("La date de fin doit être ultérieure à la date de début.");
                    }
                    else if (startDate < DateTime.Now)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("La date de début ne doit pas être dans le passé.");
                    }
                    else if ((startDate - DateTime.Now)?.TotalDays >= 100)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("La date de début ne doit pas être si loin dans le futur.");
                    }
                    else if ((endDate - startDate)?.TotalDays >= 7)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("La durée de maintenance ne doit pas être si longue.");
                    }
                    else
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal(
                            "Maintenance",
                            "Voulez-vous programmer la maintenance du //" + Tools.DateTools.DateToString(startDate.Value, "dd/MM/yyyy HH:mm:ss") +
                            "// au //" + Tools.DateTools.DateToString(endDate.Value, "dd/MM/yyyy HH:mm:ss") + "// ?",
                            null,
                            "Programmer",
                            null,
                            () => validateAction(false, startDate.Value, endDate.Value),
                            true,
                            true);
                    }
                }
            }

            // Cannot be parsed automatically
            if (!fileExists || skipToDemandStartOrErrorAlert)
            {
                CommonUiManager.ModalsManager.DisplayAskModal("Maintenance",
                    (fileExists
                        ? ""
                        : "Le fichier //" + filePath + "// n'existe pas.\n\n") +
                    "Voulez-vous déclencher la maintenance tout de suite ?" +
                    "\n\nSi vous voulez la programmer, éditez ce fichier pour qu'il ait deux lignes de la forme //dd/MM/yyyy HH:mm:ss//.",
                    null,
                    "Démarrer",
                    null,
                    () => validateAction(true, null, null),
                    true,
                    true);
            }
        }

        /// <summary>
        /// Reads the first two lines, and further lines are ignored. Fewer than two lines give
        /// (null, null), which the caller reports as invalid dates. An empty line throws on index
        /// 0, and the catch also returns (null, null).
        /// </summary>
        private static (DateTime? startDate, DateTime? endDate) ParseMaintenanceDate(string filePath, out bool askStartDirectly)
        {
            askStartDirectly = false;
            try
            {
                DateTime? startDate = null;
                DateTime? endDate = null;

                var lines = File.ReadAllLines(filePath);
                if (lines.Length >= 2)
                {
                    if (lines[0][0] == '#' && lines[1][0] == '#')
                    {
                        askStartDirectly = true;
                    }
                    else
                    {
                        var startTimeStr = lines[0];
                        var endTimeStr = lines[1];

                        startDate = Tools.DateTools.ConvertToDateTime(startTimeStr, "dd/MM/yyyy HH:mm:ss");
                        endDate = Tools.DateTools.ConvertToDateTime(endTimeStr, "dd/MM/yyyy HH:mm:ss");
                    }
                }

                return (startDate, endDate);
            }
            catch (Exception e)
            {
                Utils.Logger.Log("ParseMaintenanceDate error: " + e);

                return (null, null);
            }
        }

        public void ServerCheckToggleClicked()
        {
            // Flips the static flag that ServerCheckerManager reads.
            ServerCheckerManager.IsServerCheckEnabled = !ServerCheckerManager.IsServerCheckEnabled;
        }
        #endregion Server Management

        /// <summary>
        /// Builds the settings panel entries in display order. The server disconnect entry appears
        /// while connected, and account entries when identified, with subscription management for
        /// subscribed non-licenciés. A licencié entry is offered to free players and non-licenciés,
        /// restore when the store is supported or on iOS for unsubscribed accounts, the
        /// auto-connect switch when identified, and the about entry last.
        /// </summary>
        protected override void TryUpdateRightMenuPanelButtonsLayout()
        {
            base.TryUpdateRightMenuPanelButtonsLayout();

            var buttonInfos = new List<RightPanelButtonInfo>();
            if (CommonUiManager.Connector.IsOnlineClientConnected)
            {
                buttonInfos.Add(new RightPanelButtonInfo(null, "Se déconnecter du serveur", DisconnectManuallyFromServer, true));
            }
            if (CommonUiManager.Connector.IsLicencieOrNotLicencieIdentified)
            {
                buttonInfos.Add(new RightPanelButtonInfo(null, "Se déconnecter du compte", ClickOnDisconnectAccountMenuButton, true));
                if (CommonUiManager.Connector.IsNotLicencieSubscribed)
                {
                    buttonInfos.Add(new RightPanelButtonInfo(null, "Gérer mon abonnement", ClickOnHandleMySubscriptionMenuButton, true));
                }
            }
            if (Tools.SecurityTool.IsFreePlayer)
            {
                buttonInfos.Add(new RightPanelButtonInfo(null, "Je suis licencié(e)", TryLogInMobileLicencie, true));
            }
            else if (CommonUiManager.Connector.IsNotLicencieIdentified)
            {
                buttonInfos.Add(new RightPanelButtonInfo(null, "Je suis licencié(e)", DisplayIAmLicencieExplanationDialog, true));
                if (IapManager.IsSupported ||
                    Tools.PlatformTool.IsIos && !CommonUiManager.Connector.IsNotLicencieSubscribed)
                {
                    buttonInfos.Add(new RightPanelButtonInfo(null, "Restaurer mon abonnement", TryRestorePurchases, true));
                }
            }
            if (CommonUiManager.Connector.IsLicencieOrNotLicencieIdentified)
            {
                buttonInfos.Add(new RightPanelButtonInfo(null,
                    "Connexion auto " + (ClientServer.Connector.IsAutoConnectToServerEnabled ? "activée" : "désactivée"),
                    ClickOnAutoConnectToServerButton,
                    false));
            }
            buttonInfos.Add(new RightPanelButtonInfo(null, "À propos de ClassiJeu", ClickOnAboutButton, true));
            rightMenuPanel.UpdateButtons(this, "Paramètres", "settings_panel_wheel_mobile_icon", buttonInfos);
        }

        /// <summary>
        /// The prompt names the account differently for non-licencié and licencié storage.
        /// Confirming asks for a non-forced logout.
        /// </summary>
        private static void ClickOnDisconnectAccountMenuButton()
        {
            CommonUiManager.ModalsManager.DisplayAskModal(
                "Déconnexion",
                "Voulez-vous vous déconnecter de votre compte " +
                (AccountInfo.StoredIsNotLicencie
                    ? "//" + CommonUiManager.Connector.AccountInfo.Identifier + "//"
                    : "licencié(e) (//" + CommonUiManager.Connector.AccountInfo.Identifier + "//)") +
                " ?",
                null,
                "Se déconnecter",
                null,
                () => DisconnectManuallyFromAccount(false),
                true,
                true);
        }

        /// <summary>
        /// Opens the store's subscription management page on Android or iOS. Other platforms do
        /// nothing.
        /// </summary>
        private static void ClickOnHandleMySubscriptionMenuButton()
        {
            if (Tools.PlatformTool.IsAndroid)
                PlatformDependant.OpenWebPage("https://play.google.com/store/account/subscriptions?sku=annual_subscription&package=fr.renneto.classijeu");
            else if (Tools.PlatformTool.IsIos)
                PlatformDependant.OpenWebPage("https://apps.apple.com/account/subscriptions");
        }

        private static void DisplayIAmLicencieExplanationDialog()
        {
            // "Se déconnecter" logs out of the non-licencié account so the user can sign in as a
            // licencié.
            CommonUiManager.ModalsManager.DisplayAskModal(
                "Je suis licencié(e)",
                "Si vous êtes licencié(e), déconnectez-vous de votre compte non-licencié(e) " +
                "et reconnectez-vous avec les identifiants de votre espace \"Ma Fiche\".",
                "OK",
                "Se déconnecter",
                null,
                () => DisconnectManuallyFromAccount(false),
                true,
                false);
        }

        private void TryRestorePurchases()
        {
            // Same flow as a purchase, but restoring earlier purchases.
            StartSubscriptionOperation(true);
        }

        private void ClickOnAutoConnectToServerButton()
        {
            // Turning auto-connect back on also lifts the suppression that a manual disconnection
            // set for this session. The panel is rebuilt so the label shows the new value.
            ClientServer.Connector.IsAutoConnectToServerEnabled = !ClientServer.Connector.IsAutoConnectToServerEnabled;
            if (ClientServer.Connector.IsAutoConnectToServerEnabled)
            {
                CommonUiManager.Connector.IsAutoConnectSuppressedForCurrentSession = false;
            }

            TryUpdateRightMenuPanelButtonsLayout();
        }

        public static void SetNotFreePlayerAnymore()
        {
            Tools.SecurityTool.IsFreePlayer = false;
        }

        protected static void DisconnectManuallyFromAccount(bool forceDisconnection)
        {
            // Sends the logout for the current identifier and licencié flag. With
            // forceDisconnection, a failed request still logs out locally in
            // AccountServerLogOutTaskFailed.
            AccountServerTask.RunLogOutTask(CommonUiManager.Connector.AccountInfo.Identifier, CommonUiManager.Connector.IsLicencieIdentified, forceDisconnection);
        }
    }
}
