/*
 * Holds notification channel identifiers and the entry points for notification permission and a
 * paused training-game notification. TryRequestNotificationsPermission shows an explanatory modal
 * whose OK button calls RequestPermission, but only on Android and when the local fcmActive flag
 * is true. Init, RequestPermission and CancelLocalBotGamePausedNotification have empty bodies, and
 * SendLocalBotGamePausedNotification only builds a message string.
 */
using Modal;
using Tools;

namespace Utils
{
    
    public static class NotificationsManager
    {
        private const string BaseNotificationChannelID = "base_channel";
        public const string DelayedGameNotificationChannelID = "delayed_game_channel";
        private const string LocalBotGamePausedNotificationTitle = "ClassiJeu";
        private const int LocalBotGamePausedNotificationId = 1042;
        private const string LocalBotGamePausedNotificationIdentifier = "local_bot_game_paused";

        public static void Init()
        {
        }
        
        public static void TryRequestNotificationsPermission()
        {
            bool fcmActive = false;
            // fcmActive is set to false just above, so this condition is false on every platform
            // as written.
            bool canDisplayNotificationsPermission = PlatformTool.IsAndroid && fcmActive;
            if (canDisplayNotificationsPermission)
            {
                ModalsManager.StaticDisplayAskModal("Notifications", 
                    "Afin que vous puissiez recevoir des notifications lorsque vos adversaires ont joué, vous devez autoriser les notifications sur l'écran suivant.",
                    null, "OK", null, RequestPermission);
            }
        }

        public static void RequestPermission()
        {
        }

        public static void SendLocalBotGamePausedNotification(string botName)
        {
            // Two-line notification body naming the bot, with the second line stating that the
            // game is paused.
            string botInfo = $"Partie d'entraînement\nPartie contre le robot {botName} en pause";
        }

        public static void CancelLocalBotGamePausedNotification()
        {
        }
    }
}
