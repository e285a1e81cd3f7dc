/*
 * Runs account server requests in the background and reports each result to the common UI manager
 * on the main thread. The requests cover account creation, licencie and not-licencie login,
 * logout, verification and reset emails, and free game counts. Each static Run* method builds a
 * new instance, which may show a progress modal, and starts ExecuteAsync without awaiting it. The
 * wrapped operation awaits an AccountServerTool call and passes its error message, null on
 * success, to CompleteOnMainThread. That method dismisses the modal and calls the success or
 * failure handler. An exception thrown anywhere in the operation is caught in ExecuteAsync and
 * reported as a failure with a fixed message.
 */
using System;
using System.Threading.Tasks;
using Managers.UiManager;
using Utils;
using Tools;

namespace ClientServer
{
    public class AccountServerTask
    {
        /// <summary>
        /// Set only in the constructor, so CompleteOnMainThread dismisses the progress modal only
        /// when this instance opened it.
        /// </summary>
        private bool ProgressModalDisplayed { get; }
        
        /// <summary>
        /// The modal is shown only when both title and text are given; the free game tasks pass
        /// neither and run without one.
        /// </summary>
        private AccountServerTask(string progressDialogTitle = null, string progressDialogText = null)
        {
            if (progressDialogTitle != null && progressDialogText != null) {
                ProgressModalDisplayed = true;
                Modal.ModalsManager.ProgressModal.InitAndDisplay(progressDialogTitle, progressDialogText);
            }
        }
        
        /// <summary>
        /// A null errorMessage means success. For the two login types the performance trackers are
        /// marked on the calling thread before the switch, and a failed login also completes the
        /// connection tracker. All modal and UI manager calls are then queued to the main thread.
        /// </summary>
        private void CompleteOnMainThread(string errorMessage, AccountTaskType taskType, string email = null, string identifier = null,
            string password = null, string firstName = null, string lastName = null, bool storeInfo = false, int freeGamesPlayedNumber = default, 
            bool forceDisconnection = false)
        {
            if (taskType == AccountTaskType.LOG_IN_AS_NOT_LICENCIE || taskType == AccountTaskType.LOG_IN_AS_LICENCIE)
            {
                StartupPerformanceTracker.Mark("account_login_response_received");
                ConnectionPerformanceTracker.Mark("account_login_operation_completed");
                if (errorMessage != null)
                {
                    ConnectionPerformanceTracker.Complete("account_login_failed");
                }
            }
            
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                if (ProgressModalDisplayed) {
                    Modal.ModalsManager.ProgressModal.Dismiss();
                }

                if (errorMessage != null)
                {
                    // On failure only the identifier, task type and forceDisconnection reach the
                    // UI; email, password and names are not passed.
                    CommonUiManagerLocator.Get().AccountServerTaskFailed(errorMessage, identifier, taskType, forceDisconnection);
                }
                else
                {
                    CommonUiManagerLocator.Get().AccountServerTaskSucceeded(taskType, email, identifier, password, firstName, lastName, storeInfo, freeGamesPlayedNumber);
                }
            });
        }
        
        /// <summary>
        /// Ensures an exception still ends in CompleteOnMainThread, so the progress modal is
        /// dismissed and the UI gets a failure. Identifier and forceDisconnection are forwarded so
        /// that failure carries the same values a returned error would. Callers drop the returned
        /// Task, so nothing outside observes its completion.
        /// </summary>
        private async Task ExecuteAsync(AccountTaskType taskType, Func<Task> operation, string identifier = null, bool forceDisconnection = false) {
            try {
                await operation();
            }
            catch (Exception e) {
                Logger.LogError("Account task " + taskType + " failed: " + e);
                CompleteOnMainThread("Une erreur inattendue est survenue.", taskType, null, identifier, null, null, null, false, default, forceDisconnection);
            }
        }
        
        public static void RunCreateAccountTask(Civility civility, string lastName, string firstName, Country country, string email, string password)
        {
            var task = new AccountServerTask("Création du compte", "Veuillez patienter pendant que votre compte est créé...");
            task.ExecuteAsync(AccountTaskType.CREATE_ACCOUNT,
                () => task.CreateAccountAsync(civility, lastName, firstName, country, email, password));
        }
        
        public static void RunLogInAsNotLicencieTask(string identifier, string password, bool storeInfo)
        {
            // The tracker is begun before the instance is built, and the following mark comes
            // after the constructor has shown the modal.
            ConnectionPerformanceTracker.Begin("unlicensed_account_login");

            var task = new AccountServerTask(progressDialogTitle: "Connexion", progressDialogText: "Veuillez patienter pendant la connexion à votre compte...");
            ConnectionPerformanceTracker.Mark("account_progress_modal_displayed");

            // The identifier is also given to ExecuteAsync so a thrown exception is reported
            // against the same account.
            task.ExecuteAsync(AccountTaskType.LOG_IN_AS_NOT_LICENCIE,
                operation: () => task.LogInAsNotLicencieAsync(identifier, password, storeInfo),
                identifier: identifier);
        }
        
        public static void RunLogInAsLicencieTask(string licenceNumber, string password, bool storeInfo)
        {
            ConnectionPerformanceTracker.Begin("licensed_account_login");

            var task = new AccountServerTask(progressDialogTitle: "Connexion", progressDialogText: "Veuillez patienter pendant la connexion à votre compte...");
            ConnectionPerformanceTracker.Mark("account_progress_modal_displayed");

            task.ExecuteAsync(AccountTaskType.LOG_IN_AS_LICENCIE, 
                operation: () => task.LogInAsLicencieAsync(licenceNumber, password, storeInfo),
                identifier: licenceNumber);
        }

        /// <summary>
        /// forceDisconnection goes both to the operation and to ExecuteAsync, so it reaches the UI
        /// whether the logout returns an error or throws.
        /// </summary>
        public static void RunLogOutTask(string identifier, bool isLicencie, bool forceDisconnection)
        {
            var task = new AccountServerTask("Déconnexion", "Veuillez patienter pendant la déconnexion de votre compte...");
            task.ExecuteAsync(AccountTaskType.LOG_OUT, 
                operation: () => task.LogOutAsync(identifier, isLicencie, forceDisconnection),
                identifier: identifier,
                forceDisconnection: forceDisconnection);
        }
        
        public static void RunSendVerificationEmailTask(string email)
        {
            var task = new AccountServerTask("Envoi de l'email", "Veuillez patienter pendant que l'email de vérification vous est renvoyé...");
            task.ExecuteAsync(AccountTaskType.SEND_VERIFICATION_EMAIL,
                () => task.SendVerificationEmailAsync(email));
        }
        
        public static void RunReinitPasswordTask(string email)
        {
            var task = new AccountServerTask("Envoi de l'email", "Veuillez patienter pendant que l'email de réinitialisation vous est envoyé...");
            task.ExecuteAsync(AccountTaskType.SEND_RESET_PASSWORD_EMAIL,
                () => task.SendReinitPasswordEmailAsync(email));
        }
        
        public static void RunNewFreeGameStartedTask()
        {
            // No title or text, so this request runs without a progress modal; the same holds for
            // RunGetFreeGamesPlayerNumberTask.
            var task = new AccountServerTask();
            task.ExecuteAsync(AccountTaskType.NEW_FREE_GAME_STARTED, task.NewFreeGameStartedAsync);
        }
        
        public static void RunGetFreeGamesPlayerNumberTask()
        {
            var task = new AccountServerTask();
            task.ExecuteAsync(AccountTaskType.GET_FREE_GAMES_PLAYED_NUMBER, task.GetFreeGamesPlayedNumberAsync);
        }
        
        private async Task CreateAccountAsync(Civility civility, string lastName, string firstName, Country country, string email, string password)
        {
            CompleteOnMainThread(await AccountServerTool.TryCreateAccount(
                                     civility: civility,
                                     lastName: lastName,
                                     firstName: firstName, 
                                     country: country, 
                                     email: email,
                                     password: password), 
                            AccountTaskType.CREATE_ACCOUNT,
                            email: email);
        }

        private async Task LogInAsNotLicencieAsync(string identifier, string password, bool storeInfo)
        {
            // result.first is the error message and result.second holds the first and last name.
            // The names are read only when there is no error, so a failed login passes null names.
            Pair<string,Pair<string,string>> result = await AccountServerTool.TryLoginAsNotLicencie(identifier, password);
            
            string errorMessage = result.first;
            string firstName = errorMessage == null ? result.second.first : null;
            string lastName = errorMessage == null ? result.second.second : null;
            CompleteOnMainThread(errorMessage,
                                 AccountTaskType.LOG_IN_AS_NOT_LICENCIE,
                                 identifier: identifier,
                                 password: password,
                                 firstName: firstName,
                                 lastName: lastName,
                                 storeInfo: storeInfo);
        }

        private async Task LogInAsLicencieAsync(string licenceNumber, string password, bool storeInfo)
        {
            // The licencie login returns only an error message, so unlike the not-licencie login
            // no names are passed on.
            CompleteOnMainThread(await AccountServerTool.TryLoginAsLicencie(licenceNumber, password),
                                 AccountTaskType.LOG_IN_AS_LICENCIE,
                                 identifier: licenceNumber,
                                 password: password,
                                 storeInfo: storeInfo);
        }
        
        private async Task LogOutAsync(string identifier, bool isLicencie, bool forceDisconnection)
        {
            CompleteOnMainThread(await AccountServerTool.TryLogout(identifier, isLicencie), AccountTaskType.LOG_OUT, identifier: identifier, forceDisconnection: forceDisconnection);
        }

        private async Task SendVerificationEmailAsync(string email)
        {
            CompleteOnMainThread(await AccountServerTool.SendVerificationEmail(email), AccountTaskType.SEND_VERIFICATION_EMAIL, email: email);
        }
        
        private async Task SendReinitPasswordEmailAsync(string email)
        {
            CompleteOnMainThread(await AccountServerTool.SendReinitPasswordEmail(email), AccountTaskType.SEND_RESET_PASSWORD_EMAIL, email: email);
        }

        private async Task NewFreeGameStartedAsync()
        {
            // The counter is raised before the server call, so the value sent is the one it had on
            // entry; e.g. 3 becomes 4 and 3 is sent.
            ++SecurityTool.FreeGameToPlayNum;
            // SecurityTool.FreeGameToPlayNum - 1 is important to send the last free game number that was effectively played
            var result = await AccountServerTool.NewFreeGameStarted(SecurityTool.FreeGameToPlayNum - 1);
            // result.first is the error message and result.second the count returned by the
            // server, handed to the UI as freeGamesPlayedNumber.
            CompleteOnMainThread(result.first, AccountTaskType.NEW_FREE_GAME_STARTED, freeGamesPlayedNumber: result.second);
        }
        
        private async Task GetFreeGamesPlayedNumberAsync()
        {
            var result = await AccountServerTool.GetFreeGamesPlayedNumber();
            CompleteOnMainThread(result.first, AccountTaskType.GET_FREE_GAMES_PLAYED_NUMBER, freeGamesPlayedNumber: result.second);
        }
    }
}
