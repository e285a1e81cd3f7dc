/*
 * Connects push messaging to the game: Init subscribes once to token, message and focus events and
 * starts the token fetch. A new token is stored on the shared connector. When the preferences hold
 * both a player id and a device id, the token is also sent to the game server as a
 * NOTIFICATION_TOKEN message, over a fresh TCP socket on a background task. Received messages and
 * regained focus call TryHandleOpenedNotification. TryStoreMatchToOpen records a match to open
 * from notification data and skips a repeat of the last one.
 */
using Classic.utils;
using ClientServer;
using Firebase;
using Firebase.Crashlytics;
using Firebase.Messaging;
using Platforms;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Tools;
using UiUtils;
using UnityEngine;

namespace Utils
{
    public static class FirebaseMessagingManager
    {
        /// <summary>
        /// Guards Init so the handlers are not subscribed twice.
        /// </summary>
        private static bool IsInitialized { get; set; }
        /// <summary>
        /// The playerId:matchId key of the last stored notification, used to skip repeats.
        /// </summary>
        private static string LastHandledNotificationKey { get; set; }

        public static void Init()
        {
            if (IsInitialized)
            {
                return;
            }

            IsInitialized = true;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            Application.focusChanged += OnApplicationFocusChanged;
            // Not awaited; InitToken catches and logs its own exceptions.
            InitToken();
        }

        private static void OnTokenReceived(object sender, TokenReceivedEventArgs e)
        {
            HandleNewToken(e.Token);
        }

        private static void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            TryHandleOpenedNotification();
        }

        private static void OnApplicationFocusChanged(bool hasFocus)
        {
            if (hasFocus)
            {
                TryHandleOpenedNotification();
            }
        }

        private static void HandleNewToken(string newToken)
        {
            if (string.IsNullOrWhiteSpace(newToken))
            {
                return;
            }

            // The token is stored even when it cannot be sent for lack of ids, so InitToken later
            // finds it set and does not fetch again.
            TryStoreToken(newToken);

            GetPrefsPlayerAndDeviceId(out var playerId, out var deviceId);
            if (playerId == null || deviceId == null)
            {
                TryLogError("ConnectAndSendNewTokenMessage ERROR" + (playerId == null ? " | playerId is null" : "") + (deviceId == null ? " | deviceId is null" : ""));
                return;
            }

            // The send can block for up to the 8-second connect wait, so it runs on a thread-pool
            // task rather than on the caller's thread.
            Task.Run(() =>
            {
                ConnectAndSendNewTokenMessage(deviceId, playerId, newToken);
            });
        }

        private static void TryStoreToken(string newToken)
        {
            try
            {
                ConnectorManager.Connector.FirebaseToken = newToken;
            }
            catch (Exception e)
            {
                TryLogError("", e);
            }
        }

        /// <summary>
        /// Reads the last connected player id and the device id (which identifies this install) from the preferences.
        /// </summary>
        private static void GetPrefsPlayerAndDeviceId(out string playerId, out string deviceId)
        {
            try
            {
                // Null is the default for a missing key, and callers test for it.
                playerId = PlayerPrefs.GetString("online_mode_last_connected_player_id_key", null);
                deviceId = PlayerPrefs.GetString("device_id_key", null);
            }
            catch (Exception e)
            {
                TryLogError("", e);
                playerId = null;
                deviceId = null;
            }
        }

        private static void ConnectAndSendNewTokenMessage(string deviceId, string playerId, string newToken)
        {
            // Test player ids go to the test server port; both cases use the connector's default
            // address.
            var testPlayer = TestTool.IsTestPlayerId(playerId);
            var port = testPlayer ? ClassicConstants.TestServerPort : ClassicConstants.DefaultServerPort;

            var ipEndPoint = new IPEndPoint(IPAddress.Parse(ConnectorManager.Connector.DefaultServerIpAddr), port);
            Socket socket = null;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                const int connectTimeoutMs = 8000;
                var asyncResult = socket.BeginConnect(ipEndPoint, null, null);
                // WaitOne returns when the connection completes or after 8 seconds, and Connected
                // then tells which of the two happened.
                asyncResult.AsyncWaitHandle.WaitOne(connectTimeoutMs, true);

                if (socket.Connected)
                {
                    socket.EndConnect(asyncResult);
                    SendNewTokenMessage(socket, deviceId, playerId, newToken);
                }
                else
                {
                    socket.Close();
                    TryLogError("SendNewTokenMessage ERROR | Problem while connecting to server: timeout expired");
                }
            }
            catch (Exception e)
            {
                TryLogError("SendNewTokenMessage ERROR | ", e);
            }
            finally
            {
                // Shutdown and Close run on every path, including after the timeout branch has
                // already closed the socket; their exceptions are ignored.
                try { socket?.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                try { socket?.Close(); } catch (Exception) { }
            }
        }

        private static void SendNewTokenMessage(Socket socket, string deviceId, string playerId, string newToken)
        {
            var notificationTokenMessage = new Message(MessageType.NOTIFICATION_TOKEN, playerId, new NotificationTokenPayload(deviceId, newToken));

            try
            {
                var notificationTokenMessageJson = MessageJson.GetJson(notificationTokenMessage);

                // The JSON is framed between the handler's start and end tags and sent as UTF-8 in
                // a single Send call.
                var notificationTokenMessageBytes = Encoding.UTF8.GetBytes(MessagesHandler.MessageStartTag + notificationTokenMessageJson + MessagesHandler.MessageEndTag);
                var length = socket.Send(notificationTokenMessageBytes);
                if (length == 0)
                {
                    TryLogError("SendNewTokenMessage ERROR | No bytes sent");
                }
            }
            catch (Exception e)
            {
                TryLogError("SendNewTokenMessage ERROR", e);
            }
        }

        /// <summary>
        /// Logs the message only if it is not blank, and the exception only if one is given. If
        /// logging throws, a second attempt logs the message and the new exception.
        /// </summary>
        private static void TryLogError(string message, Exception e = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    Logger.LogError(message);
                }

                if (e != null)
                {
                    Logger.LogException(e);
                }
            }
            catch (Exception ex)
            {
                // if error in previous one
                Logger.LogError(message);
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fetches a token only when the connector has none, then returns the stored one. A
        /// FirebaseException is logged as a warning and reported to Crashlytics, other exceptions
        /// are just logged, and both cases return null.
        /// </summary>
        private static async Task<string> InitToken()
        {
            try
            {
                if (ConnectorManager.Connector.FirebaseToken == null)
                {
                    HandleNewToken(await FirebaseMessaging.GetTokenAsync());
                }

                return ConnectorManager.Connector.FirebaseToken;
            }
            catch (FirebaseException e)
            {
                // The game stays usable without notifications.
                Logger.LogWarning("FCM token unavailable; push notifications may be unavailable for this session. " + e);
                Crashlytics.LogException(e);
                return null;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return null;
            }
        }

        public static void TryHandleOpenedNotification()
        {
        }

        private static void TryStoreMatchToOpen(string typeKey, string matchIdValue)
        {
            // Unknown types, invitations and non-numeric match ids are ignored.
            var type = DgNotificationTypeHelper.GetFromKey(typeKey);
            if (type == null || (type == DgNotificationType.INVITATION) || !int.TryParse(matchIdValue, out var matchId))
            {
                Logger.Log("Ignoring notification with invalid or non-openable match data.");
                return;
            }

            GetPrefsPlayerAndDeviceId(out var playerId, out _);
            if (string.IsNullOrWhiteSpace(playerId))
            {
                Logger.Log("Ignoring notification because no previously connected player was found.");
                return;
            }

            // Example: player abc and match 42 give the key abc:42. A later message or focus event
            // carrying the same notification produces the same key and stops here.
            var notificationKey = playerId + ":" + matchId;
            if (notificationKey.Equals(LastHandledNotificationKey))
            {
                return;
            }

            LastHandledNotificationKey = notificationKey;
            // Stored for platform code whether or not a client is currently connected.
            PlatformDependant.Get().MatchIdNotificationInfo = new Pair<string, int>(playerId, matchId);
            StartupPerformanceTracker.MarkNotificationLaunch();

            Logger.Log("Stored notification match " + matchId + ".");

            // App already running with a connected client: join the match immediately.
            var connector = ConnectorManager.Connector;
            var client = connector?.OnlineClient;
            // The join is queued on the UI dispatcher only when both the client and its transport
            // are connected.
            if (connector?.IsOnlineClientConnected == true && connector.IsOnlineClientTransportConnected && client != null)
            {
                UiDispatcher.Enqueue(client.TryJoinMatchFromNotification);
            }
        }
    }
}
