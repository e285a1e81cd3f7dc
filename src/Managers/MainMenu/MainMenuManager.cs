/*
 * Runs the main menu scene. The first time the scene starts in a process, it records the build
 * number and launch count, starts background loads of word and reference data, and checks
 * licensing protection. Depending on platform and role, it also logs in from a stored account,
 * connects to the game server, or creates a server. Every start then sets up the menu UI, and the
 * button handlers route through the shared connector. Online actions either run at once or first
 * ask MenuUiManager to connect. Protection results drive key extension and licence renewal
 * prompts, and their messages appear in modals on mobile or in the bottom text on desktop.
 */
using Definitions;
using Dawg;
using System;
using System.Threading.Tasks;
using Platforms;
using UiUtils;
using Tools;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Security;
using Modal;

using static Platforms.PlatformDependant;
using static Managers.UiManager.MenuUiManager;
using static ClientServer.ConnectorManager;
using static Tools.ThreadTool;
using static Modal.ModalsManager;
using static Utils.NotificationsManager;
using static Utils.FirebaseMessagingManager;
using static Utils.StartupPerformanceTracker;
using static Utils.Logger;
using static Tools.FileTool;
using Managers.UiManager;
using ClientServer;
using static ServerBackup.LocalServerBackup;
using static Firebase.FirebaseManager;

using TMPro;

namespace Managers.MainMenu
{

    public class MainMenuManager : MonoBehaviour
    {
        /// <summary>
        /// Identifier passed to the modal that shows the server update countdown.
        /// </summary>
        private const string ServerUpdateProcedureModalId = "server_update_procedure";

        /// <summary>
        /// Scene UI controller that most handlers delegate to. It must be assigned before Start
        /// runs, because Start calls it without a null check.
        /// </summary>
        public MenuUiManager menuUiManager;

        /// <summary>
        /// How long a success message stays in the bottom text before it is cleared, in
        /// milliseconds (15 seconds).
        /// </summary>
        private const int BOTTOM_RIGHT_TMP_MESSAGE_TIME_MS = 15000;
        /// <summary>
        /// How long an error message stays in the bottom text, in milliseconds (20 seconds). This
        /// is longer than the success delay.
        /// </summary>
        private const int BOTTOM_RIGHT_TMP_ERROR_MESSAGE_TIME_MS = 20000;

        public TextMeshProUGUI bottomMessageText;

        /// <summary>
        /// Keeps the text most recently put in the server update procedure modal.
        /// </summary>
        private string LastServerUpdateProcedureMessage { get; set; }
        /// <summary>
        /// Static, so it survives reloads of the menu scene within the same process. The one-time
        /// startup block in Start therefore runs only on the first load per process.
        /// </summary>
        private static bool HasBeenLaunchedBefore { get; set; } = false;

        private void Start()
        {
            Mark("main_menu_scene_started");
            // The bottom text gets its font and is emptied before anything can write to it, such
            // as an early protection error on desktop.
            InitBottomMessageText();

            if (!HasBeenLaunchedBefore)
            {

                // Stores the running build number under the connector's key on each process
                // launch, so other code can read which build last ran.
                PlayerPrefsTool.SetInt(Connector.AppStoredBuildNumberKey, PlatformDependant.Get().BuildNumber);

                // Persisted counter; it goes up once per process because of the flag below.
                ++LaunchesNumber;

                HasBeenLaunchedBefore = true;

                // On desktop, startup modals are shown before notification handling and protection
                // checks. On mobile, they are deferred until after the stored-account login has
                // been started.
                if (!PlatformTool.IsMobile)
                {
                    HandleStartupModals();
                }

                TryHandleOpenedNotification();

                if (PlatformTool.IsMobile)
                {

                    // A stored login is only attempted when the user chose to remember the
                    // account.
                    if (ClientServer.AccountInfo.RememberAccountInfo)
                    {
                        TryLoginAsLicencieOrNotLicencieFromStoredInfo();
                    }
                    StartBackgroundReferenceDataLoads();
                }
                else
                {
                    StartBackgroundReferenceDataLoads();
                    // Protection is checked only on non-mobile platforms, after the background
                    // loads have been requested.
                    TryHandleProtectionStuff();

                    // Desktop clients connect straight to the server. Processes running as a
                    // server or a server checker skip this.
                    if (PlatformTool.IsDesktop && !Connector.IsServer && !Connector.IsServerChecker)
                    {
                        menuUiManager.TryConnectDirectlyToServer(false, false, true, false);
                    }
                }

                if (PlatformTool.IsMobile)
                {
                    HandleStartupModals();
                }

                if (Connector.IsServer)
                {
                    // A server process opens its server half a second later, with manually set to
                    // false. This leads to CreateServer on the default port without the
                    // confirmation dialog.
                    InvokeTool.Invoke(this, () =>
                    {
                        ClickOnServerButton(false);
                    }, 0.5f);
                }
            }

            // Runs on every start, first or not, so the menu reflects the current connection and
            // licence state after returning from another scene.
            menuUiManager.InitTopRightLayout();
            menuUiManager.InitButtons();
            menuUiManager.UpdateServerButton();
            // The fade keeps the transition opaque when a notification launch will lead straight
            // into a match with the remembered account.
            menuUiManager.FadeIn(ShouldKeepNotificationLaunchTransitionOpaque);
            TryAutoUpdateLicenciesDatabase();
            TryRequestNotificationsPermission();
            Mark("main_menu_start_completed");
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Fires off the reference data loads without awaiting them. Each loader reports its own
        /// failure, so Start keeps going while they run.
        /// </summary>
        private void StartBackgroundReferenceDataLoads()
        {
            // Server checker processes do not preload the licensed players list.
            if (!Connector.IsServerChecker)
            {
                DatabaseTool.PreloadLicensedPlayersListAsync();
            }
            LoadDawg();
            LoadDefs();
            LoadYoungVoc();
            Mark("background_reference_data_loads_requested");
        }

        /// <summary>
        /// True only when every condition holds: a match notification was received, the account is
        /// remembered, the notification's first value equals the stored identifier, a password is
        /// stored, and no other instance blocks the launch.
        /// </summary>
        private static bool ShouldKeepNotificationLaunchTransitionOpaque =>
            PlatformDependant.Get().MatchIdNotificationInfo != null
            && ClientServer.AccountInfo.RememberAccountInfo
            && string.Equals(PlatformDependant.Get().MatchIdNotificationInfo.first, ClientServer.AccountInfo.StoredIdentifier)
            && ClientServer.AccountInfo.StoredPassword != null
            && (!ShouldCheckOtherInstanceOpened || !PlatformDependant.Get().IsSomeInstanceOpenYet);

        /// <summary>
        /// Persistent launch counter kept in player prefs under "launches_number", so it survives
        /// restarts.
        /// </summary>
        public static int LaunchesNumber
        {
            get
            {
                return PlayerPrefsTool.GetInt("launches_number");
            }
            set
            {
                PlayerPrefsTool.SetInt("launches_number", value);
            }
        }

        /// <summary>
        /// Logs in from the stored account. Both the identifier and the password must be present;
        /// otherwise it tells the user which credentials must be re-entered.
        /// </summary>
        private void TryLoginAsLicencieOrNotLicencieFromStoredInfo()
        {
            string identifier = ClientServer.AccountInfo.StoredIdentifier;
            string password = ClientServer.AccountInfo.StoredPassword;
            string notLicFirstName = ClientServer.AccountInfo.StoredNotLicencieFirstName;
            string notLicLastName = ClientServer.AccountInfo.StoredNotLicencieLastName;
            bool isNotLic = ClientServer.AccountInfo.StoredIsNotLicencie;

            if (identifier != null && password != null)
            {
                Mark("stored_account_login_requested");
                // Marked as pending before the login call, so code handling the login result can
                // tell that a stored-account check is in progress.
                ClientServer.ConnectorManager.Connector.IsStoredAccountValidationPending = true;
                ClientServer.ConnectorManager.Connector.LogInAsLicencieOrNotLicencie(identifier, password, notLicFirstName, notLicLastName,
                    true, isNotLic);

                // Licensed accounts also start the direct game server connection in parallel.
                // Unlicensed accounts only run the account task.
                if (!isNotLic)
                {
                    Mark("stored_licensed_game_server_login_requested");
                    menuUiManager.TryConnectDirectlyToServer(false, true, false, true);
                }
                if (isNotLic)
                {
                    ClientServer.AccountServerTask.RunLogInAsNotLicencieTask(identifier, password, true);
                }
                else
                {
                    ClientServer.AccountServerTask.RunLogInAsLicencieTask(identifier, password, true);
                }
            }
            else
            {
                // The message depends on the account type. Unlicensed accounts need an identifier
                // and password, while licensed ones need to log in again with their licence
                // details.
                string message = isNotLic ? "L'identifiant et le mot de passe du compte doivent être spécifiés." :
                        "Une reconnexion avec les identifiants de votre fiche est nécessaire.";

                ModalsManager.StaticDisplayAskModal("Identifiants manquants", message, null);
            }
        }

        /// <summary>
        /// Loads the word graph dictionary in the background. The async void method means the
        /// caller never sees its result or errors; failures are handled here.
        /// </summary>
        private static async void LoadDawg()
        {
            int? odsNumProblem = null;
            bool problemOccurred = false;
            try
            {
                // A null result means success. A value is a problem number that is appended to the
                // error message, so a problem 3 yields "... ODS 3.".
                odsNumProblem = await WordsList.LoadDawgAsync();
                problemOccurred = odsNumProblem.HasValue;
            }
            catch (Exception e)
            {
                // An exception also counts as a failure, but odsNumProblem stays null, so the
                // message carries no number.
                problemOccurred = true;
            }

            if (problemOccurred)
            {
                // The modal offers to quit the app through CloseApp, because the game cannot work
                // without the dictionary.
                ModalsManager.StaticDisplayAskModal("Chargement du dictionnaire",
                    "Problème lors du chargement du dictionnaire ODS" + (!odsNumProblem.HasValue ? "" : (" " + odsNumProblem)) + ".",
                    null, "Quitter ClassiJeu", null, CloseApp, true);
            }
        }

        /// <summary>
        /// Loads word definitions. Verb conjugations are built on a thread pool thread only after
        /// the definitions load succeeds. On failure, a toast says definitions will be unavailable
        /// and conjugations are not initialised.
        /// </summary>
        private async void LoadDefs()
        {
            bool success = await WordsDefinitions.LoadAssetsDataAsync();

            if (!success)
            {
                menuUiManager.ShowToast("Suite à un problème, les définitions ne seront pas disponibles");
            } else
            {
                await Task.Run(Definitions.VerbConjugations.Init);
            }
        }

        private static async void LoadYoungVoc()
        {
            // Yields first, so Start finishes its synchronous work before the vocabulary file load
            // begins.
            await Task.Yield();
            bool success = await YoungVoc.TryLoadYoungVocFile();

            if (!success)
            {
                // A server shows a modal when loading fails; clients only log the error.
                if (Connector.IsServer)
                {
                    ModalsManager.StaticDisplayAskModal("Le vocabulaire jeunes n'a pas pu être chargé.");
                }
                else
                {
                    LogError("Young voc not loaded");
                }
            }
        }

        /// <summary>
        /// Warns about another open instance, checks for a new app version unless this process is a
        /// server or server checker, and warns when app data directories could not be created.
        /// </summary>
        private void HandleStartupModals()
        {
            CheckOpenInstanceYet();

            if (ShouldCheckForNewAppVersion)
            {
                menuUiManager.CheckForNewAppVersion(false);
            }

            if (Init.Loader.AppDirectoriesInitializationFailed)
            {
                ModalsManager.StaticDisplayAskModal(
                    "Stockage indisponible",
                    "Les dossiers de données de ClassiJeu n'ont pas pu être créés.\n\n" +
                    "Certaines données de l'application pourraient ne pas être enregistrées ou mises à jour. Vérifiez l'espace " +
                    "disponible et les droits d'accès aux dossiers de l'application, puis redémarrez ClassiJeu.");
            }
        }

        private static bool ShouldCheckForNewAppVersion => !Connector.IsServer && !Connector.IsServerChecker;

        /// <summary>
        /// Shows a warning modal when the platform reports that another instance is already open.
        /// Server checker processes skip this check.
        /// </summary>
        private static void CheckOpenInstanceYet()
        {
            if (ShouldCheckOtherInstanceOpened && PlatformDependant.Get().IsSomeInstanceOpenYet)
            {
                Utils.Logger.Log("TalreLia instance opened yet");
                ModalsManager.StaticDisplayAskModal("ClassiJeu semble déjà ouvert. Il est //fortement conseillé de fermer l'autre instance// de l'application avant de continuer.\n\nSi ClassiJeu n'est ouvert qu'une seule fois, vous pouvez ignorer ce message.");
            }
        }

        private static bool ShouldCheckOtherInstanceOpened => !Connector.IsServerChecker;

        /// <summary>
        /// Only for an identified licensed user: if the stored licences database update date is
        /// older than 7 days, a quiet update runs after a 17000 ms delay. A missing date becomes
        /// now minus 8 days, so it always counts as too old; a date 3 days old does not trigger an
        /// update.
        /// </summary>
        private void TryAutoUpdateLicenciesDatabase()
        {
            if (Connector.IsLicencieIdentified)
            {
                string licenciesDbStoredDate = LastLicenciesDbUpdateStr;
                // The stored date must use the "yyyy-MM-dd HH:mm:ss" format for the conversion.
                DateTime lastLicenciesFileUpdateDate = licenciesDbStoredDate == null ? DateTime.Now.AddDays(-8) : DateTools.ConvertToDateTime(licenciesDbStoredDate, "yyyy-MM-dd HH:mm:ss");
                bool isLicenciesDbTooOld = DateTime.Now > lastLicenciesFileUpdateDate.AddDays(7);

                if (isLicenciesDbTooOld)
                {
                    ThreadTool.Delay(15000 + 2000, () =>
                    {
                        // The callback shows the result through
                        // DisplayExtendAccessValidationMessage, with a success text for desktop.
                        TryAutoUpdateLicenciesDatabaseTask.Execute(null, LicenciesDatabaseQuietlyUpdated);
                    });
                }
            }
        }

        /// <summary>
        /// Callback for the quiet update. A null errorMessage means success, which on desktop shows
        /// the success text in the bottom label.
        /// </summary>
        public void LicenciesDatabaseQuietlyUpdated(string errorMessage)
        {
            DisplayExtendAccessValidationMessage(errorMessage, "La base de données des licencié(e)s a été mise à jour");
        }

        /// <summary>
        /// Null until the licences database check date has been stored.
        /// HasCheckedLicenciesDbUpdateYet relies on this.
        /// </summary>
        public static string LastLicenciesDbUpdateStr => PlayerPrefsTool.GetString("last_licencies_db_check_date_key");

        public static int GetAndroidSDKInt()
        {
            return 0;
        }

        /// <summary>
        /// Dismisses the shared progress modal only if one exists.
        /// </summary>
        private static void TryDismissProgressModal()
        {
            if (ModalsManager.ProgressModal != null)
            {
                ModalsManager.ProgressModal.Dismiss();
            }
        }

        /// <summary>
        /// Reports a failed purchase. It closes the progress modal first, so the error is not left
        /// behind a spinner.
        /// </summary>
        public static void PurchaseFailed(string failureReason)
        {
            TryDismissProgressModal();
            ModalsManager.StaticDisplayAskModal("Erreur", "Un problème est survenu lors de l'achat.\nRaison : " + failureReason + ".", null, "OK", null, null, true);
        }

        /// <summary>
        /// Shorthand for ConnectorManager.Connector, used by most members below.
        /// </summary>
        private static ClientServer.ClassicConnector Connector => ConnectorManager.Connector;

        /// <summary>
        /// Runs the protection check only when the connector requires it. The club key result is
        /// not needed here.
        /// </summary>
        private void TryHandleProtectionStuff()
        {
            if (Connector.ShouldCheckProtection)
            {
                bool isClubKey;
                HandleProtectionStuff(out isClubKey);
            }
        }

        /// <summary>
        /// Checks the activation key through SecurityTool, which fills licensee, club, email and
        /// provenance and returns null on success. On failure it clears the stored licence number
        /// and may show the activation modal. On success it stores the licence number, extends the
        /// key, and checks whether the licence needs renewing. The menu and analytics are refreshed
        /// only when the licensed state changed.
        /// </summary>
        private void HandleProtectionStuff(out bool isClubKey)
        {
            string email = null;
            string licensee = null;
            string club = null;
            int provenance = -1;
            string errorMessage = SecurityTool.Get().CheckProtection(ref licensee, ref club, ref email, ref provenance);
            // A club key is a valid key that carries a club but no licensee.
            isClubKey = errorMessage == null && !string.IsNullOrWhiteSpace(club) && string.IsNullOrWhiteSpace(licensee);

            bool isLicenciesStateChanged = false;

            if (errorMessage != null)
            {
                // The state changes only if a licence number was stored before the failure.
                if (SecurityTool.CurrentPlayerLicenseNumber != null)
                {
                    isLicenciesStateChanged = true;
                    PlayerPrefsTool.DeleteKeys("player_license_number_key");
                }

                // Free players and identified unlicensed accounts are not shown the activation
                // problem.
                if (!SecurityTool.IsFreePlayer && !Connector.IsNotLicencieIdentified)
                {
                    Utils.Logger.Log("Protection KO [error = " + errorMessage + "]");
                    // The dialog is forced when the check returned an email.
                    HandleProtectionProblem(errorMessage, false, email != null);
                }
            }
            else
            {
                // Going from no stored licence number to a valid key counts as a state change. An
                // existing number being overwritten does not.
                if (SecurityTool.CurrentPlayerLicenseNumber == null)
                {
                    isLicenciesStateChanged = true;
                }
                SecurityTool.CurrentPlayerLicenseNumber = licensee;

                if (SecurityTool.IsFreePlayer)
                {
                    MenuUiManager.SetNotFreePlayerAnymore();
                }

                // A valid key replaces an unlicensed account session, so that account is
                // disconnected.
                if (Connector.IsNotLicencieIdentified)
                {
                    menuUiManager.DisconnectFromAccount();
                }

                // Extension uses the licence number, or the club key when there is no licensee. It
                // runs only when that value and the email are both non-empty.
                string licenseNumberOrClubKey = licensee ?? club;
                if (!string.IsNullOrEmpty(licenseNumberOrClubKey) && !string.IsNullOrEmpty(email))
                {
                    ExtendActivationKeyTask.Execute(licenseNumberOrClubKey, email, ExtendKeyTaskDone);
                }
                // Renewal is only checked for personal licences, not club keys.
                if (licensee != null)
                {
                    CheckIfNeedsRenewLicense(licensee);
                }
            }

            if (isLicenciesStateChanged)
            {
                menuUiManager.LicencieOrNotLicencieStateChangedUiUpdate();
            }

            if (isLicenciesStateChanged)
            {
                UpdateAnalyticsUser();
            }
        }

        /// <summary>
        /// Only runs after the licences database has been checked at least once. The renewal query
        /// runs on a thread pool thread; a null or false result shows nothing.
        /// </summary>
        private static async void CheckIfNeedsRenewLicense(string licenseNumber)
        {
            if (HasCheckedLicenciesDbUpdateYet)
            {

                bool? needsToRenewLicense = await Task.Run(() => DatabaseTool.NeedsToRenewLicense(licenseNumber));

                if (needsToRenewLicense == true)
                {
                    DateTime now = DateTime.Now;
                    // Computes the season's starting year, where a season starts in September. If
                    // the current year is Y, any month before September gives Y-1 and the season
                    // "Y-1/Y"; September or later gives "Y/Y+1".
                    int year = now.Year - (now.Month < 9 ? 1 : 0);
                    ModalsManager.StaticDisplayAskModal(
                        "Votre licence n'est pas à jour !",
                        "//Pensez à régler votre cotisation pour la saison " + year + "/" + (year + 1) + " pour continuer à jouer avec TalreLia.//" +
                            "\n\nSi c'est déjà fait, cliquez sur 'Mettre à jour' pour que ce message ne s'affiche plus." +
                            "\n\nNotez que l'inscription de votre renouvellement dans la base de données par la RenneTo peut prendre quelques jours.",
                        "Mettre à jour", "OK", () =>
                        {
                            // "Mettre à jour" rechecks the online licence files and shows the
                            // offline message if there is no connection.
                            CheckForNewLicenciesFileVersion(true);
                        }, null);
                }
            }

        }

        /// <summary>
        /// Starts the online check for new licence files when connected to the internet. Otherwise
        /// it shows the not-connected modal only when canShowNotConnectedToast is true; isDebug and
        /// successCallback are passed to the task.
        /// </summary>
        public static void CheckForNewLicenciesFileVersion(bool canShowNotConnectedToast, bool isDebug = false, System.Action successCallback = null)
        {
            if (ConnectionTool.IsConnectedToTheInternet())
            {
                new Utils.RetrieveLicencieFilesOnlineVersionTask(isDebug, successCallback).Execute();
            }
            else
            {
                if (canShowNotConnectedToast)
                {
                    ModalsManager.StaticDisplayAskModal(ConnectionTool.NotConnectedMessage);
                }
            }
        }

        public static bool HasCheckedLicenciesDbUpdateYet => LastLicenciesDbUpdateStr != null;

        /// <summary>
        /// Shows the activation key modal on non-mobile platforms only. On mobile nothing is
        /// displayed, whatever forceDisplayDialog is.
        /// </summary>
        protected void HandleProtectionProblem(string errorMessage, bool canBeDismissed, bool forceDisplayDialog)
        {
            if (forceDisplayDialog || !PlatformTool.IsMobile)
            {
                if (!PlatformTool.IsMobile)
                {
                    ModalsManagerLocator.Get().DisplayActivationKeyModal(errorMessage, canBeDismissed, KeyActivatedSuccessfullyAction);
                }
            }
        }

        protected static bool IsOnlineServerConnected => Connector.IsOnlineServerConnected;

        /// <summary>
        /// Called by the activation modal once a key is accepted. It leaves free-player and
        /// unlicensed-account states, stores the key in upper case, then reruns the protection
        /// check.
        /// </summary>
        private void KeyActivatedSuccessfullyAction(string activationKey)
        {
            if (SecurityTool.IsFreePlayer)
            {
                MenuUiManager.SetNotFreePlayerAnymore();
            }

            if (Connector.IsNotLicencieIdentified)
            {
                menuUiManager.DisconnectFromAccount();
            }

            PlayerPrefsTool.SetString("talrelia_stored_activation_key", activationKey.ToUpper());
            KeyActivatedSuccessfully();
        }

        /// <summary>
        /// Reruns the full protection check, so the stored licence number and UI follow the new
        /// key. It then warns when the key is a club key, since only a licensed-player key allows
        /// server connection.
        /// </summary>
        private void KeyActivatedSuccessfully()
        {
            bool isClubKey;
            HandleProtectionStuff(out isClubKey);

            string message = "Votre clé d'activation a été correctement validée.\n\n";
            message += isClubKey ? "//Attention !// Vous utilisez actuellement //une clé club//, mais la connexion au serveur ClassiJeu nécessite //une clé licencié(e)//." : "Vous pouvez maintenant utiliser ClassiJeu en tant que licencié(e) de la RenneTo.";
            ModalsManager.StaticDisplayAskModal("Clé activée", message);
            if (PlatformTool.IsMobile)
            {
                menuUiManager.UpdatePlayerStateChangeUi();
            }
        }

        /// <summary>
        /// Errors are displayed. When there is no error and isTester is null, the user is asked
        /// whether to subscribe as a tester. A non-null isTester prompts nothing.
        /// </summary>
        private void ExtendKeyTaskDone(string errorMessage, bool? isTester)
        {
            if (errorMessage != null)
            {
                Utils.Logger.Log("Displaying extension error message [error = " + errorMessage + "]");
                DisplayExtendAccessValidationMessage(errorMessage);
            }

            if (errorMessage == null && isTester == null)
            {
                MenuUiManager.TryAskSubscribeAsTesterDialog();
            }
        }

        /// <summary>
        /// On mobile, only errors appear, as a modal, and success is silent. On desktop, the bottom
        /// text shows the error or successText, with the error colour for errors, then is cleared
        /// after 20 s for errors or 15 s otherwise.
        /// </summary>
        private void DisplayExtendAccessValidationMessage(string errorMessage, string successText = null)
        {
            bool isError = errorMessage != null;

            if (PlatformTool.IsMobile)
            {
                if (isError)
                {
                    ModalsManager.StaticDisplayAskModal(errorMessage);
                }
            }
            else
            {
                bottomMessageText.text = isError ? errorMessage : successText;
                bottomMessageText.color = errorMessage != null ? Colors.WordIsNotValidTextColor : Color.black;
                DelayOnMainThread(errorMessage != null ? BOTTOM_RIGHT_TMP_ERROR_MESSAGE_TIME_MS : BOTTOM_RIGHT_TMP_MESSAGE_TIME_MS, ResetBottomMessageText);
            }
        }

        private void InitBottomMessageText()
        {
            // The font is set from code before first use.
            bottomMessageText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            ResetBottomMessageText();
        }

        private void ResetBottomMessageText()
        {
            bottomMessageText.text = "";
        }

        public void HotlineButtonClicked()
        {
            PlatformDependant.OpenWebPage("https://hotline.example/tele-assistance.php");
        }

        public void AboutButtonClicked()
        {
            menuUiManager.ClickOnAboutButton();
        }

        public void AboutButtonRightClicked()
        {
            // The extended about modal is limited to Windows test devices. Its callback forces a
            // new version check.
            if (PlatformTool.IsWindows && TestTool.IsTestDevice())
            {
                ModalsManagerLocator.Get().DisplayAboutModal(true, () =>
                {
                    menuUiManager.CheckForNewAppVersion(true);
                });
            }
        }

        public void DeactivateKeyButtonClicked()
        {
            // Deactivation needs a stored JWT. Without one, the user is sent to support instead of
            // the confirmation dialog.
            if (string.IsNullOrWhiteSpace(FileTool.Get().GetStoredJwt()))
            {
                ModalsManager.StaticDisplayAskModal("Il semble y avoir un problème, merci de contacter le support pour désactiver votre clé.");
            }
            else
            {
                ModalsManager.StaticDisplayAskModal("Désactivation", "Vous vous apprêtez à désactiver la clé actuellement activée sur cet appareil." +
                "\n\nConfirmez-vous la désactivation ?", null, "Désactiver", null, DeactivateKeyTask.Execute, true, true);
            }
        }

        public void ConnectButtonClicked()
        {
            // Connected users are offered a confirmed disconnect; others go to the client
            // connection flow.
            if (IsOnlineClientConnected)
            {
                ModalsManager.StaticDisplayAskModal("Déconnexion", "Voulez-vous vous déconnecter du serveur ClassiJeu ?", null, "Se déconnecter", null, menuUiManager.DisconnectManuallyFromServer, true, true);
            }
            else
            {
                menuUiManager.ClickOnClientButton();
            }
        }

        public void ConnectInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal(IsOnlineClientConnected ? "Déconnectez-vous du serveur ClassiJeu." : "Connectez-vous au serveur ClassiJeu pour jouer contre d\'autres personnes en ligne.");
        }

        public void TrainingButtonClicked()
        {
            // Blocks training when the user is on free games and none are left.
            if (Connector.IsPlayingFreeGames && !SecurityTool.StillFreeGamesToPlay)
            {
                menuUiManager.ShowNoMoreFreeGamesDialog();
            }
            else
            {
                // Returns an error message, or null when the local client and server are ready.
                // Only then is the bot choice shown.
                string errorMessage = Connector.InitLocalClientServer(menuUiManager);
                if (errorMessage != null)
                {
                    ModalsManager.StaticDisplayAskModal("Problème lors de l'ouverture du mode Entraînement.\n" + errorMessage);
                }
                else
                {
                    CommonUiManager.ModalsManager.DisplayChooseBotModal(ChooseBot);
                }
            }
        }

        public void ConnectedPlayersButtonClicked()
        {
            ExecuteOnlineAction(() =>
            {
                // The modal opens with an empty list, then the subscription fills it as updates
                // arrive from the server.
                CommonUiManager.ModalsManager.DisplayConnectedPlayersModal(new List<IRoomPlayerInfo>(), false);
                CommonUiManager.OnlineClient.SubscribeToRoomPlayerInfosListUpdate();
            });
        }

        public void CreateMatchButtonClicked()
        {
            ExecuteOnlineAction(() =>
            {
                menuUiManager.CreateMatch(Connector.OnlineClient, 0, false);
            });
        }

        public void PlayDgButtonClicked()
        {
            ExecuteOnlineAction(() =>
            {
                menuUiManager.TryShowPlayDgModal();
            });
        }

        public void JoinMatchButtonClicked()
        {
            ExecuteOnlineAction(() =>
            {
                // Same pattern as the connected players list: an empty list first, then the rooms
                // list updates fill it.
                CommonUiManager.ModalsManager.DisplayJoinMatchModal(new List<GameRoomTransfer>());
                CommonUiManager.OnlineClient.SubscribeToRoomsListUpdate();
            });
        }

        public void ReconnectToMatchButtonClicked()
        {
            ExecuteOnlineAction(() =>
            {
                // During maintenance, reconnecting is refused before any match list is requested.
                if (ConnectorManager.Connector.OnlineClient.IsRennetoServerInMaintenance)
                {
                    ModalsManager.StaticDisplayAskModal("Il n\'est pour l\'instant pas possible de se reconnecter à un match car le serveur est en maintenance.\n\n" +
                    "Veuillez réessayer un peu plus tard.");
                }
                else
                {
                    RetrieveMatchsList();
                }
            });
        }

        public void UnlockAppButtonClicked()
        {
            menuUiManager.TryUnlockAppAfterFreeGames();
        }

        /// <summary>
        /// Requests the player's backed-up match list from the server, or shows the not-connected
        /// dialog.
        /// </summary>
        private static void RetrieveMatchsList()
        {
            if (IsOnlineClientConnected)
            {
                ServerBackup.ServerBackupMatchesListTask.Execute(Connector.OnlineClient.PlayerId, null, 0);
            }
            else
            {
                ShowNotConnectedToServerDialog();
            }
        }

        public void RankingButtonClicked()
        {
            TryRetrieveRanking(false);
        }

        /// <summary>
        /// When not connected, it asks the current MenuUiManager to connect and rerun this method
        /// with the same flag. If that request is accepted, it returns at once. Otherwise it falls
        /// through: still not connected, it shows the not-connected dialog.
        /// </summary>
        public static void TryRetrieveRanking(bool isTopRanking)
        {
            if (!IsOnlineClientConnected)
            {
                MenuUiManager _this = CommonUiManagerLocator.Get() as MenuUiManager;
                if (_this != null && _this.TryExecuteOnlineAction(() =>
                {
                    TryRetrieveRanking(isTopRanking);
                }))
                {
                    return;
                }
            }

            if (IsOnlineClientConnected)
            {
                // The progress modal is shown before the request, so the ranking response is
                // expected to close it.
                ModalsManager.ProgressModal.InitAndDisplay("Chargement du classement", "Veuillez patienter pendant le chargement du classement...", cancelAction: null);
                Connector.OnlineClient?.RetrieveRanking(isTopRanking);
            }
            else
            {
                ShowNotConnectedToServerDialog();
            }
        }

        public static void ShowNotConnectedToServerDialog()
        {
            ModalsManager.StaticDisplayAskModal("Vous n\'êtes pas connecté(e) au serveur.");
        }

        /// <summary>
        /// Runs the action when already online. Otherwise MenuUiManager may take the action and run
        /// it after connecting; if it refuses, the not-connected dialog is shown.
        /// </summary>
        private void ExecuteOnlineAction(Action action)
        {
            if (IsOnlineClientConnected)
            {
                if (action != null)
                {
                    action();
                }
            }
            else
            {
                if (!menuUiManager.TryExecuteOnlineAction(action))
                {
                    ShowNotConnectedToServerDialog();
                }
            }
        }

        public static void TrainingInfoButtonClicked()
        {
            // The bot count in the text comes from the maximum bot level.
            ModalsManager.StaticDisplayAskModal("Entraînez-vous contre l\'ordinateur, en jouant avec " + OnlineBotHelper.GetMaxBotLevel(true) + " robots de niveaux différents.");
        }

        public static void CreateMatchInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal("Créez un match pour pouvoir inviter d\'autres personnes et jouer en mode Classique.");
        }

        public static void PlayDelayedGameInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal("Jouez contre une autre personne en différé.");
        }

        public static void JoinMatchInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal("Rejoignez un match déjà créé par d\'autres personnes. Seuls les matchs \'ouverts\' sont accessibles (les matchs \'privés\' requièrent une invitation).");
        }

        public static void ReconnectToMatchInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal("Reconnectez-vous à un match ajourné, ou récupérez un match terminé ou annulé.");
        }

        public static void ConnectedPlayersInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal("Ouvrez la liste des personnes connectées pour les inviter à jouer.");
        }

        public static void RankingInfoButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal("Affichez votre classement actuel, ou les " + 20 + " premiers du classement.");
        }

        public static void CheckWordButtonClicked()
        {
            CommonUiManager.ModalsManager.DisplayCheckWordModal();
        }

        public static void VerifyWordButtonClicked()
        {
            CommonUiManager.ModalsManager.DisplayVerifyWordModal();
        }

        public static bool IsOnlineClientConnected => ClientServer.ConnectorManager.Connector.IsOnlineClientConnected;

        /// <summary>
        /// Resumes a saved training match for this bot level if a backup file exists. If loading
        /// fails, it shows the error; if nothing was loaded, it creates a new match against the
        /// bot.
        /// </summary>
        private void ChooseBot(int botLevel)
        {
            string pathToCheck = ServerBackup.LocalServerBackup.GetBotBackupDbFilePath(botLevel);

            ServerBackup.RetrievedClassicMatchInfo<ServerBackup.GameWithRoundSettingsBackupJson> loadedMatch = null;
            string displayLoadErrorMessage = null;
            if (FileTool.DoesFileExist(pathToCheck))
            {
                var loadResult = ServerBackup.LocalServerBackup.TryLoadMatch(botLevel);
                displayLoadErrorMessage = loadResult.first;
                // The loaded match is cast to the classic match backup type with round settings.
                loadedMatch = (ServerBackup.RetrievedClassicMatchInfo<ServerBackup.GameWithRoundSettingsBackupJson>)loadResult.second;
            }
            // An error takes precedence over a loaded match.
            if (displayLoadErrorMessage != null)
            {
                ModalsManager.StaticDisplayAskModal(displayLoadErrorMessage);
            }
            else if (loadedMatch != null)
            {
                ModalsManager.ProgressModal.InitAndDisplay("Chargement de la partie", "Veuillez patienter pendant le chargement de la partie...", cancelAction: null);
                // Hands the saved match to the local server with the local player's id.
                ConnectorManager.Connector.LocalServer.LocalMatchRetrieved(loadedMatch, botLevel, Connector.LocalClient.PlayerId);
            }
            else
            {
                menuUiManager.CreateMatch(Connector.LocalClient, botLevel, false);
            }
        }

        public void ServerButtonClicked()
        {
            ClickOnServerButton(true);
        }

        /// <summary>
        /// Only with an online server. If the procedure is already running, it shows the countdown;
        /// otherwise it asks to start it, which shuts the server down after 1800000 ms, that is
        /// 30:00.
        /// </summary>
        public void ServerUpdateProcedureButtonClicked()
        {
            if (IsOnlineServerConnected)
            {
                if (Connector.OnlineServer.IsUpdateProcedureStarted)
                {
                    DisplayServerUpdateProcedureModal();
                }
                else
                {
                    ModalsManager.StaticDisplayAskModal(
                        "Mise à jour",
                        "Voulez-vous déclencher la procédure de mise à jour du serveur ?\n" +
                        "Le serveur sera coupé dans " + TimeTool.FormatMsToMinSec(1800000f) + ".",
                        null,
                        "Déclencher",
                        null,
                        TriggerServerUpdateProcedure,
                        true,
                        true);
                }
            }
            else
            {
                ModalsManager.StaticDisplayAskModal("Le serveur n'est pas en ligne.");
            }
        }

        /// <summary>
        /// The procedure is triggered before the modal is shown, so the countdown reads the new
        /// remaining time.
        /// </summary>
        private void TriggerServerUpdateProcedure()
        {
            Connector.OnlineServer.TriggerServerUpdate();
            DisplayServerUpdateProcedureModal();
        }

        private void DisplayServerUpdateProcedureModal()
        {
            LastServerUpdateProcedureMessage = GetServerUpdateProcedureMessage();
            ModalsManager.StaticDisplayAskModal(
                "Mise à jour",
                LastServerUpdateProcedureMessage,
                null,
                true,
                false,
                false,
                ServerUpdateProcedureModalId);
        }

        /// <summary>
        /// Negative remaining time is clamped to zero, so an overdue shutdown shows as 0 rather
        /// than a negative duration.
        /// </summary>
        private string GetServerUpdateProcedureMessage()
        {
            long leftMs = Connector.OnlineServer.ComputeServerUpdateLeftTime();
            long displayedLeftMs = Math.Max(0L, leftMs);
            return "La procédure de mise à jour du serveur a déjà été lancée.\n" +
                "Le serveur sera coupé dans " + TimeTool.FormatMsToMinSec(displayedLeftMs) + ".";
        }

        /// <summary>
        /// Refuses to create a server while no online server exists and the app is connected as an
        /// online client. Otherwise it goes to the server configuration path.
        /// </summary>
        private void ClickOnServerButton(bool manually)
        {
            if (Connector.IsOnlineServerNull && Connector.IsConnectedAsOnlineClient)
            {
                menuUiManager.ShowToast("Vous ne pouvez pas créer de serveur si vous êtes déjà connecté(e) à un serveur");
            }
            else
            {
                TryDisplayServerConfigurationDialog(manually);
            }
        }

        private void TryDisplayServerConfigurationDialog(bool manually)
        {
            // A manual click shows a dialog whose button creates or destroys the server, depending
            // on whether one exists. An automatic start creates it directly on the default port.
            if (manually)
            {
                ModalsManager.StaticDisplayAskModal("Serveur",
                    "Configurez le serveur sur cet écran", null,
                    Connector.IsOnlineServerNull ? "Créer le serveur" : "Détruire le serveur",
                    null, CreateOrDestroyServer, true, true);
            }
            else
            {
                CreateServer(Connector.DefaultServerPort);
            }
        }

        private void CreateOrDestroyServer()
        {
            if (!Connector.IsOnlineServerNull)
            {
                Utils.Logger.Log("Destroying server via dialog");
                // Flagged before destruction, so the server's teardown can tell it was stopped by
                // hand. The server button is refreshed afterwards.
                Connector.OnlineServer.IsBeingManuallyDestructed = true;
                Connector.DestroyOnlineServer();
                menuUiManager.UpdateServerButton();
            }
            else
            {
                CreateServer(Connector.DefaultServerPort);
            }
        }

        /// <summary>
        /// Starts the online server on the given port, with match, ranked match and maintenance
        /// flags read from ServerCheckerManager.
        /// </summary>
        private void CreateServer(int port)
        {
            Connector.InitServer(menuUiManager,
                port, ClientServer.ServerCheckerManager.IsMatchEnabled, ClientServer.ServerCheckerManager.IsRankedMatchEnabled, ClientServer.ServerCheckerManager.IsRennetoServerInMaintenance);
        }

        public void NewVersionButtonClicked()
        {
            menuUiManager.CheckForNewAppVersion(true);
        }

        public void MobilePlayMatchButtonClicked()
        {
            // Each choice maps to a handler that goes through ExecuteOnlineAction, so the
            // connection check still applies.
            ModalsManager.StaticDisplayAskModal("Type de partie", "Choisissez si vous voulez jouer une partie en direct ou en différé.", "Jouer en direct", "Jouer en différé", CreateMatchButtonClicked, PlayDgButtonClicked, true, true);
        }

        /// <summary>
        /// Signature for callbacks that receive an error message.
        /// </summary>
        public delegate void DisplayError(string errorMessage);
    }
}
