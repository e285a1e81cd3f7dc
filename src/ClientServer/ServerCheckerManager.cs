/*
 * Runs a repeating two-stage health check of the online server: first whether a connection can be
 * made, then whether a player can log in, with each stage bounded by a timeout.
 * CheckServerAvailability starts a cycle and reschedules itself, and connection and login
 * callbacks move the shared stage forward. Most handlers first compare
 * IsCheckingServerAvailability and CurrentCheckStage so that late or out-of-order callbacks are
 * ignored. A success ends the cycle quietly. A transport failure, or a second authentication
 * failure in a row, can kill the server process and send a throttled alert email. When checks are
 * enabled, the checker disconnects one second after each success or counted failure.
 */
using Modal;
using Platforms;
using System;
using System.Threading;
using Tools;
using UnityEngine;
using Utils;

namespace ClientServer
{
    public static class ServerCheckerManager
    {
        /// <summary>
        /// Tracks which stage a running check is in, and is None when no check is active; timeouts
        /// and callbacks compare against it to drop stale events.
        /// </summary>
        private enum ServerCheckStage
        {
            None,
            Transport,
            Authentication
        }

        /// <summary>
        /// With 2, the first authentication failure in a row only disconnects and waits for the
        /// next cycle; the second triggers the recovery steps.
        /// </summary>
        private const int AuthenticationFailuresBeforeRecovery = 2;
        private static bool IsCheckingServerAvailability { get; set; } = false;
        private static ServerCheckStage CurrentCheckStage { get; set; } = ServerCheckStage.None;
        private static int ConsecutiveAuthenticationFailures { get; set; } = 0;

        /// <summary>
        /// Time of the last alert email, null at start and after each success, in which case the
        /// next qualifying failure sends one at once.
        /// </summary>
        private static DateTime? ServerCheckLastEmailSend { get; set; } = null;

        /// <summary>
        /// Cancels the pending timeout of the current stage; it is replaced on each new stage and
        /// cancelled when a check ends.
        /// </summary>
        private static CancellationTokenSource ServerCheckerTimeOutCancellationToken { get; set; } = null;

        /// <summary>
        /// Persisted in PlayerPrefs and off by default. It gates starting checks, killing the
        /// server process, alert emails and the disconnect after each outcome.
        /// </summary>
        public static bool IsServerCheckEnabled
        {
            get { return Tools.PlayerPrefsTool.GetBool("is_server_check_enabled_key", false); }
            set { Tools.PlayerPrefsTool.SetBool("is_server_check_enabled_key", value); }
        }

        public static bool IsWhitelistEnabled
        {
            get { return Tools.PlayerPrefsTool.GetBool("is_whitelist_enabled_key", false); }
            set { Tools.PlayerPrefsTool.SetBool("is_whitelist_enabled_key", value); }
        }

        /// <summary>
        /// The match toggles default to true, while the checker, whitelist and maintenance toggles
        /// default to false.
        /// </summary>
        public static bool IsMatchEnabled
        {
            get { return Tools.PlayerPrefsTool.GetBool("is_any_match_enabled_key", true); }
            set { Tools.PlayerPrefsTool.SetBool("is_any_match_enabled_key", value); }
        }

        public static bool IsRankedMatchEnabled
        {
            get { return Tools.PlayerPrefsTool.GetBool("is_ranked_match_enabled_key", true); }
            set { Tools.PlayerPrefsTool.SetBool("is_ranked_match_enabled_key", value); }
        }

        public static bool IsRennetoServerInMaintenance
        {
            get { return Tools.PlayerPrefsTool.GetBool("is_renneto_server_in_maintenance_key", false); }
            set { Tools.PlayerPrefsTool.SetBool("is_renneto_server_in_maintenance_key", value); }
        }

        /// <summary>
        /// Kept only in memory, unlike the toggles above; any non-null value counts as scheduled
        /// maintenance.
        /// </summary>
        public static DateTime? RennetoServerMaintenanceStartTime { get; set; } = null;
        public static bool IsRennetoServerMaintenanceScheduled => RennetoServerMaintenanceStartTime != null;
    
        public static void ConnectedToServer(Managers.UiManager.MenuUiManager menuUiManager)
        {
            // Only a connection made during the transport stage of a running check arms the
            // transport timeout; every other connection is ignored.
            if (!IsCheckingServerAvailability || CurrentCheckStage != ServerCheckStage.Transport)
            {
                return;
            }

            StartTimeout(ServerCheckStage.Transport);
        }

        /// <summary>
        /// Cancels the previous stage's timer before arming a new one, so at most one timeout is
        /// pending. The callback runs on the main thread after ServerCheckTimeoutTimeMs unless its
        /// token is cancelled first.
        /// </summary>
        private static void StartTimeout(ServerCheckStage stage)
        {
            ServerCheckerTimeOutCancellationToken?.Cancel();
            ServerCheckerTimeOutCancellationToken = new CancellationTokenSource();
            Tools.ThreadTool.RunOnMainThreadAsynchronously(() => ServerCheckTimedOut(stage), Classic.utils.ClassicConstants.ServerCheckTimeoutTimeMs, ServerCheckerTimeOutCancellationToken.Token);
        }

        private static void ServerCheckTimedOut(ServerCheckStage stage)
        {
            // A timer armed for one stage that fires after the check has moved on or ended does
            // nothing.
            if (!IsCheckingServerAvailability || CurrentCheckStage != stage)
            {
                return;
            }

            string stageName = stage == ServerCheckStage.Transport ? "réseau" : "authentification";
            ToastManagerLocator.Get().ShowToast($"SERVER CHECK - Time out lors du contrôle {stageName} du serveur", false);
            // Dismisses the progress modal before recording a failure for the stage that ran out
            // of time.
            ModalsManager.ProgressModal.Dismiss();
            HandleServerCheckFailure(stage);
        }

        // Note : From MonoBehaviour (might not be Main Thread)
        public static void ServerCheckerLoginSuccessed(MonoBehaviour mb)
        {
            ServerCheckerAuthenticationSucceeded();
        }

        // Note : From MonoBehaviour (might not be Main Thread)
        public static void ServerCheckerTransportCheckSucceeded()
        {
            // Reads the shared state early to avoid a needless post; StartAuthenticationCheck
            // checks again on the main thread because the state may have changed in between.
            if (!IsCheckingServerAvailability || CurrentCheckStage != ServerCheckStage.Transport)
            {
                return;
            }

            Tools.ThreadTool.RunOnMainThreadAsynchronously(StartAuthenticationCheck);
        }

        private static void StartAuthenticationCheck()
        {
            if (!IsCheckingServerAvailability || CurrentCheckStage != ServerCheckStage.Transport)
            {
                return;
            }

            // The stage changes first so any transport timeout still queued is ignored, and
            // StartTimeout also cancels it, all before the login request is sent.
            CurrentCheckStage = ServerCheckStage.Authentication;
            StartTimeout(ServerCheckStage.Authentication);
            ConnectorManager.Connector.OnlineClient.SendTryConnectAsPlayer();
            ConnectionPerformanceTracker.Mark("game_server_checker_authentication_request_sent");
        }

        private static void ServerCheckerAuthenticationSucceeded()
        {
            if (!IsCheckingServerAvailability || CurrentCheckStage != ServerCheckStage.Authentication)
            {
                return;
            }

            FinishSuccessfulCheck();
        }

        /// <summary>
        /// Resets all check state, including the failure counter and the email throttle, so the
        /// next failure starts counting from zero and may alert immediately.
        /// </summary>
        private static void FinishSuccessfulCheck()
        {
            IsCheckingServerAvailability = false;
            CurrentCheckStage = ServerCheckStage.None;
            ConsecutiveAuthenticationFailures = 0;
            ServerCheckLastEmailSend = null;
            ServerCheckerTimeOutCancellationToken?.Cancel();

            if (IsServerCheckEnabled)
            {
                // Disconnects after 1000 ms on the main thread; the next cycle logs in again.
                ThreadTool.DelayOnMainThread(1000, ConnectorManager.Connector.DisconnectFromOnlineServer);
            }
        }

        public static void ServerCheckerLoginFailed(Managers.UiManager.MenuUiManager menuUiManager, bool isWrongPassword)
        {
            // A wrong password is not counted as a server failure. The check ends without touching
            // the failure counter, the stored login is cleared, and the menu's client button
            // action runs.
            if (isWrongPassword)
            {
                IsCheckingServerAvailability = false;
                CurrentCheckStage = ServerCheckStage.None;
                ServerCheckerTimeOutCancellationToken?.Cancel();
                Utils.PlayerStoringInfoHelper.ResetLoginInfo();
                menuUiManager.ClickOnClientButton();
                return;
            }

            // Any other login failure counts against whatever stage is current; if no check is
            // running, the handler returns at once.
            HandleServerCheckFailure(CurrentCheckStage);
        }

        private static void HandleServerCheckFailure(ServerCheckStage failedStage)
        {
            // Returns if the check already ended, so a timeout and a login failure for the same
            // check are handled only once.
            if (!IsCheckingServerAvailability)
            {
                return;
            }

            IsCheckingServerAvailability = false;
            CurrentCheckStage = ServerCheckStage.None;
            ServerCheckerTimeOutCancellationToken?.Cancel();

            // For example, with two authentication failures in a row, the first raises the counter
            // to 1, logs "1/2" and only schedules a disconnect, while the second reaches 2 and
            // falls through to recovery. A transport failure resets the counter and goes straight
            // to recovery.
            bool wasAuthenticationFailure = failedStage == ServerCheckStage.Authentication;
            if (wasAuthenticationFailure)
            {
                ConsecutiveAuthenticationFailures++;
                Utils.Logger.LogWarning($"SERVER CHECK - Transport is healthy but the player-authentication pipeline failed (attempt {ConsecutiveAuthenticationFailures}/{AuthenticationFailuresBeforeRecovery}).");

                if (ConsecutiveAuthenticationFailures < AuthenticationFailuresBeforeRecovery)
                {
                    ScheduleCheckerDisconnect();
                    return;
                }
            }
            else
            {
                ConsecutiveAuthenticationFailures = 0;
            }

            if (IsServerCheckEnabled)
            {
                Utils.Logger.LogWarning(wasAuthenticationFailure
                    ? "SERVER CHECK - Authentication pipeline unavailable."
                    : "SERVER CHECK - Transport unavailable.");
                PlatformDependant.Get().TryKillServerProcess();

                // Throttles alerts: an email goes out if none has been sent yet or the last one is
                // older than ServerCheckTimeBetweenTwoAlertsEmailSec. For example, if that were
                // 3600, a failure ten minutes after the last email would kill the process but send
                // nothing.
                if (ServerCheckLastEmailSend == null || ServerCheckLastEmailSend < DateTime.Now.AddSeconds(-Classic.utils.ClassicConstants.ServerCheckTimeBetweenTwoAlertsEmailSec))
                {
                    ServerCheckLastEmailSend = DateTime.Now;
                    ServerCheckerSendEmail.Run();
                }
            }

            // Reset after recovery, so the next authentication failure again only disconnects.
            ConsecutiveAuthenticationFailures = 0;
            ScheduleCheckerDisconnect();
        }

        private static void ScheduleCheckerDisconnect()
        {
            if (IsServerCheckEnabled)
            {
                ThreadTool.DelayOnMainThread(1000, ConnectorManager.Connector.DisconnectFromOnlineServer);
            }
        }

        /// <summary>
        /// Starts a cycle only when checks are enabled and none is running. It then reschedules
        /// itself on menuUiManager every ServerCheckIntervalTimeSec whether or not a cycle started,
        /// so the loop keeps going while a check is in progress.
        /// </summary>
        public static void CheckServerAvailability(Managers.UiManager.MenuUiManager menuUiManager)
        {
            if (IsServerCheckEnabled && !IsCheckingServerAvailability)
            {
                IsCheckingServerAvailability = true;
                CurrentCheckStage = ServerCheckStage.Transport;

                string playerId = Utils.PlayerStoringInfoHelper.StoredPlayerId;
                string password = Utils.PlayerStoringInfoHelper.StoredPassword;

                // A server-checker connector falls back to a fixed player id when none is stored.
                if (string.IsNullOrWhiteSpace(playerId) && ConnectorManager.Connector.IsServerChecker)
                {
                    playerId = "1012894";
                }

                if (!string.IsNullOrWhiteSpace(playerId))
                {
                    // A server-checker connector may log in without a stored password. Other
                    // clients need one; otherwise the client button action runs instead and no
                    // login is attempted.
                    if (ConnectorManager.Connector.IsServerChecker || !string.IsNullOrWhiteSpace(password))
                    {
                        menuUiManager.TryLogInToGameServer(playerId, password, false, true, false);
                    }
                    else
                    {
                        menuUiManager.ClickOnClientButton();
                    }
                }
                else
                {
                    menuUiManager.ClickOnClientButton();
                }
            }

            Tools.InvokeTool.Invoke(menuUiManager, () => CheckServerAvailability(menuUiManager), Classic.utils.ClassicConstants.ServerCheckIntervalTimeSec);
        }

        public static void AlreadyConnectedPlayer()
        {
            // An already-connected reply during the authentication stage counts as a successful
            // login; in any other stage it is ignored.
            if (CurrentCheckStage == ServerCheckStage.Authentication)
            {
                ServerCheckerAuthenticationSucceeded();
            }
        }
    }
}
