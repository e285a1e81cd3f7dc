/*
 * Holds the FirebaseApp and the readiness flag that AnalyticsManager and CrashlyticsManager check
 * before sending anything. Init stores the app; MarkReady then switches to ready once and flushes
 * both managers' buffers. UpdateAnalyticsUser picks the current user id and passes it to
 * AnalyticsManager.
 */
using Firebase;
using Managers;
using Platforms;
using Tools;
using UnityEngine;

namespace Firebase
{
    public static class FirebaseManager
    {
        static FirebaseApp FirebaseApp { get; set; }
        public static bool IsInitialized => FirebaseApp != null;
        public static bool IsReady { get; private set; }

        public static void Init(FirebaseApp firebaseApp)
        {
            FirebaseApp = firebaseApp;
        }

        /// <summary>
        /// Does nothing until Init has stored a non-null app, and does nothing after the first
        /// success. IsReady is set before the flushes, so calls made during or after a flush go
        /// straight to Firebase instead of being queued again.
        /// </summary>
        public static void MarkReady()
        {
            if (!IsInitialized || IsReady)
            {
                return;
            }

            IsReady = true;
            AnalyticsManager.FlushPending();
            CrashlyticsManager.FlushPending();
        }

        public static void UpdateAnalyticsUser()
        {
            if (!PlatformDependant.IsFirebaseAvailable)
            {
                return;
            }
            var userId = GetAnalyticsUserId();
            // A null, empty or whitespace id is reported as Anonymous; any other id is reported as
            // Standard.
            var userState = string.IsNullOrWhiteSpace(userId) ? FirebaseUserState.Anonymous : FirebaseUserState.Standard;
            AnalyticsManager.UpdateUser(userId, userState);
        }

        /// <summary>
        /// Order of precedence: the connector's account identifier when the connector is
        /// identified, which may itself be null; otherwise a non-blank license number from
        /// SecurityTool; otherwise null.
        /// </summary>
        private static string GetAnalyticsUserId()
        {
            var connector = ClientServer.ConnectorManager.Connector;
            if (connector != null && connector.IsLicencieOrNotLicencieIdentified)
            {
                return connector.AccountInfo?.Identifier;
            }

            if (!string.IsNullOrWhiteSpace(SecurityTool.CurrentPlayerLicenseNumber))
            {
                return SecurityTool.CurrentPlayerLicenseNumber;
            }

            return null;
        }
    }
}
