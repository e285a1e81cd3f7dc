using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ClientServer;
using Game;
using Managers.MainMenu;
using Managers.UiManager;
using Modal;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The project's game server on 127.0.0.1 inside the test's player, and the clients that reach
    /// it; Dispose disconnects the clients and destroys the server.
    /// </summary>
    public sealed class OnlineSession : IDisposable
    {
        public const string Camille = "2600001", Hugo = "2600002", Ines = "2600003";

        private readonly List<TestClient> clients = new List<TestClient>();

        /// <summary>The web API the server backs matches up to; null when a test has the backup address lead nowhere.</summary>
        public WebApiStandIn Api { get; }

        public PlayerFixture Player { get; }
        public MenuUiManager Menu { get; }
        public int Port { get; }
        private static ClassicConnector Connector => ConnectorManager.Connector;

        /// <summary>
        /// Starts the server on a free port as the menu's server dialog does (ClassicConnector.InitServer), or through
        /// that dialog itself on the default port.
        /// </summary>
        public OnlineSession(PlayerFixture player, bool throughServerButton = false, bool withWebApi = true)
        {
            Player = player;
            Api = withWebApi ? new WebApiStandIn() : null;
            // The server holds a pool thread per connection and per bot; a desktop has more cores than this machine.
            ThreadPool.SetMinThreads(256, 256);
            Environment.SetEnvironmentVariable("GAME_SERVER_IP", "127.0.0.1");
            if (!player.WaitUntil(() => Object.FindFirstObjectByType<MenuUiManager>() != null, 5))
            {
                // A test before this one left the game screen open: back to the menu scene.
                player.OnMain(() => UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainMenuScene"));
                if (!player.WaitUntil(() => Object.FindFirstObjectByType<MenuUiManager>() != null, 20)) throw new TimeoutException("No main menu.");
            }
            Menu = player.OnMain(() => Object.FindFirstObjectByType<MenuUiManager>());
            if (throughServerButton)
            {
                Port = Connector.DefaultServerPort;
                player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().ServerButtonClicked());
                ClickDialog("Créer le serveur");
            }
            else
            {
                Port = TestEnvironment.FreePort();
                player.OnMain(() => Connector.InitServer(Menu, Port, true, true, false));
            }
            if (!player.WaitUntil(() => Connector.IsOnlineServerConnected, 20)) throw new TimeoutException("The server did not start.");
            // The server listens from a pool thread of its own, a moment after it reports itself started.
            Wait(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(endPoint => endPoint.Port == Port), "the server listening");
        }

        public ClassicServer Server => Connector.OnlineServer;

        /// <summary>A client as ClassicConnector.InitClient builds one, asking to connect as the given player.</summary>
        public TestClient Connect(string playerId) => Connect(new TestClient(playerId));

        public T Connect<T>(T client) where T : TestClient
        {
            lock (clients) clients.Add(client);
            client.Init(Connector.DefaultServerIpAddr, Port);
            client.SendTryConnectAsPlayer();
            Wait(() => client.IsConnectedAsPlayer, "connection of " + client.PlayerId);
            return client;
        }

        /// <summary>What the menu's server login does once the activation and password checks have passed.</summary>
        public ClassicClient LogInThroughMenu(string playerId)
        {
            // The menu of the moment: a game screen left since the session began brings a new one.
            var menu = Player.OnMain(() => Object.FindFirstObjectByType<MenuUiManager>());
            // A passed activation check ends the trial (MainMenuManager's protection check), whatever an earlier test left.
            MenuUiManager.SetNotFreePlayerAnymore();
            if (!Connector.InitClient(menu, Connector.DefaultServerIpAddr, Port, playerId)) throw new InvalidOperationException("No connection.");
            Connector.OnlineClient.SendTryConnectAsPlayer(null, null, false);
            return Connector.OnlineClient;
        }

        /// <summary>
        /// A match in a room the bare client Hugo creates with the given settings (and clock) and the menu's client joins as
        /// Camille, from the connected players dialog, then starts from the game screen the program opens; a spectator joins first.
        /// </summary>
        public (ClassicClient, GameUiManager, TestClient) StartMatchOnScreen(ClassicSettings settings, TestClient spectator = null, ClassicTimeSettings clock = null)
        {
            var other = Connect(Hugo);
            other.AskCreateRoom(null, other.GameSettings, other.IsJokerGame, clock ?? other.TimeSettings, other.ChronoOptions, other.OdsNum, settings, new IOnlinePlayer[0]);
            Wait(() => other.GameRoomId != null, "room creation");
            spectator?.TryJoinRoom(other.GameRoomId, true);
            var me = LogInThroughMenu(Camille);
            Wait(() => me.IsConnectedAsPlayer && (spectator == null || spectator.GameRoomId != null), "the menu's connection");
            Player.OnMain(() => CommonUiManager.TryJoinMatch(other.GameRoomId, false));
            if (!Player.WaitUntil(() => ModalsManager.IsGameStartModalDisplayed && Object.FindFirstObjectByType<GameUiManager>() != null, 20)) throw new TimeoutException("No game screen.");
            other.SendReadyToStartGame();
            Player.OnMain(() => ModalsManager.GameStartModal.positiveButton.onClick.Invoke());
            Wait(() => me.CurrentPlayedRoundNum == 1 && other.CurrentPlayedRoundNum == 1, "start of the game");
            return (me, Player.OnMain(() => Object.FindFirstObjectByType<GameUiManager>()), other);
        }

        /// <summary>Two connected players in a room created by the first with the given settings, the second joined and both ready.</summary>
        public (TestClient, TestClient) StartMatch(ClassicSettings settings, TestClient spectator = null)
        {
            var a = Connect(Camille);
            var b = Connect(Hugo);
            a.AskCreateRoom(null, a.GameSettings, a.IsJokerGame, a.TimeSettings, a.ChronoOptions, a.OdsNum, settings, new IOnlinePlayer[0]);
            Wait(() => a.GameRoomId != null, "room creation");
            // The second player picks the room from the list the join dialog shows.
            b.SubscribeToRoomsListUpdate();
            Wait(() => b.RoomsList != null && b.RoomsList.Any(room => room.Id == a.GameRoomId), "the rooms list");
            b.TryJoinRoom(a.GameRoomId, false);
            spectator?.TryJoinRoom(a.GameRoomId, true);
            Wait(() => b.GameRoomId != null && (spectator == null || spectator.GameRoomId != null), "joining the room");
            a.SendReadyToStartGame();
            b.SendReadyToStartGame();
            Wait(() => a.CurrentPlayedRoundNum == 1 && b.CurrentPlayedRoundNum == 1, "start of the game");
            return (a, b);
        }

        public static ClassicSettings Settings(bool manualContest = true, bool additionalMinute = true) =>
            new ClassicSettings(true, false, additionalMinute, ClassicSettings.DEFAULT_ADDITIONAL_MINUTE_PENALTY, manualContest,
                ClassicSettings.DEFAULT_CONTEST_PENALTY_POINTS, false, false, false);

        public static void Wait(Func<bool> condition, string what, double seconds = 10)
        {
            if (!TestEnvironment.WaitUntil(condition, seconds)) throw new TimeoutException("Waited in vain for " + what + ".");
        }

        /// <summary>One framed message on a socket of its own, as an older client would send it, and the server's answer.</summary>
        public Message SendRaw(Message message)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000 };
            socket.Connect(IPAddress.Loopback, Port);
            socket.Send(Encoding.UTF8.GetBytes(MessagesHandler.MessageStartTag + MessageJson.GetJson(message) + MessagesHandler.MessageEndTag));
            var received = new StringBuilder();
            var buffer = new byte[8192];
            while (!received.ToString().Contains(MessagesHandler.MessageEndTag))
            {
                int count = socket.Receive(buffer);
                if (count <= 0) throw new InvalidOperationException("The server closed the connection.");
                received.Append(Encoding.UTF8.GetString(buffer, 0, count));
            }
            string text = received.ToString();
            int start = text.IndexOf(MessagesHandler.MessageStartTag) + MessagesHandler.MessageStartTag.Length;
            return MessageJson.From(text.Substring(start, text.IndexOf(MessagesHandler.MessageEndTag) - start), new ClassicPayloadHelper());
        }

        /// <summary>Clicks the button of the open dialog that bears the label.</summary>
        public void ClickDialog(string label)
        {
            static Button Find(string text) => Object.FindObjectsByType<ButtonsModal>(UnityEngine.FindObjectsSortMode.None).Where(modal => modal.IsDisplayed)
                .Select(modal => modal.positiveButtonText?.text == text ? modal.positiveButton : modal.negativeButtonText?.text == text ? modal.negativeButton : null)
                .LastOrDefault(button => button != null);
            if (!Player.WaitUntil(() => Find(label) != null)) throw new TimeoutException("No dialog button " + label + ".");
            Player.OnMain(() => Find(label).onClick.Invoke());
        }

        /// <summary>Whether a dialog shows the text; a dialog found is closed, as the player would.</summary>
        public bool MenuShows(string text) => Player.OnMain(() =>
        {
            var label = Object.FindObjectsByType<TMP_Text>(UnityEngine.FindObjectsSortMode.None)
                .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.text != null && t.text.Contains(text));
            label?.GetComponentInParent<BaseModal>()?.Dismiss();
            return label != null;
        });

        public void Dispose()
        {
            lock (clients)
            {
                foreach (var client in clients) client.DisconnectFromServer();
            }
            Player.OnMain(() =>
            {
                Connector.DisconnectFromOnlineServer();
                Connector.DestroyOnlineServer();
            });
            Connector.ServerShutdownCompletion.Wait(TimeSpan.FromSeconds(10));
            Api?.Dispose();
        }

        /// <summary>The match as the web API recorded it.</summary>
        public JObject RecordedMatch(int matchId) => (JObject)JObject.Parse(File.ReadAllText(Path.Combine(Api.Folder, "state.json")))["matchs"][matchId.ToString()];
    }

    /// <summary>
    /// A ClassicClient whose screen hooks do what the game screen does between rounds and note
    /// what the player is told.
    /// </summary>
    public class TestClient : ClassicClient
    {
        public ConcurrentQueue<string> Told { get; } = new ConcurrentQueue<string>();

        public TestClient(string playerId) : base(null, playerId, false)
        {
        }

        public bool WasTold(string what) => Told.Contains(what);

        public void WaitTold(string what, double seconds = 10) => OnlineSession.Wait(() => WasTold(what), PlayerId + " told " + what, seconds);

        protected void Tell(string what) => Told.Enqueue(what);

        /// <summary>The first letters of the hand that are not jokers, laid across the centre: the first move of a game.</summary>
        public string PlayFirstWord(int length, bool asValid)
        {
            var letters = new string(GetCurrentHandLetters(PlayerId).GetEnumerableLetters.Where(c => c != ' ').Take(length).ToArray());
            var start = new Board.SquareMove(7, 7, Board.Direction.HORIZONTAL);
            int points = Tools.PointTools.ComputeFirstWordRoundPoints(letters, new List<int>(), start, GameSettings);
            ValidateWord(new Board.NewWord(letters, start, points, new List<int>(), letters.Length, new List<int>()), 1000,
                asValid ? new List<string>() : new List<string> { letters });
            return letters;
        }

        public List<GameRoomTransfer> RoomsList { get; private set; }
        public List<RoomPlayerInfo> RoomPlayerInfos { get; private set; }

        protected override void RoomsListMessageReceivedUiUpdate(List<GameRoomTransfer> roomsList) => RoomsList = roomsList;
        protected override void RoomPlayerInfosMessageReceivedUiUpdate(List<RoomPlayerInfo> roomPlayerInfos) => RoomPlayerInfos = roomPlayerInfos;
        protected override void StartGameMessageReceivedUiUpdate() => Tell("game started");
        protected override void BackupGameErrorMessageReceivedUiUpdate(string errorMessage) => Tell("backup failed: " + errorMessage);
        protected override void ServerUpdateMessageReceivedUiUpdate(int timeDelayMs) => Tell("server update in " + timeDelayMs + " ms");
        protected override void NewGameStartingUiUpdate() => Tell("new game starting");

        protected override void RoundEndedMessageReceivedUiUpdate(int currentRoundNum)
        {
            Tell("round " + currentRoundNum + " ended");
            SetUiReadyForNextRound();
        }

        protected override void GameEndedMessageReceivedUiUpdate(bool? wasMyTurnToPlay, int currentPlayedRoundNum) => Tell("game ended");
        protected override void ContestResultMessageReceivedUiUpdate() => Tell("contest result");
        protected override void AdditionalMinuteInfoMessageReceivedUiUpdate(string playerId) => Tell("additional minute of " + playerId);
        protected override void InvitationReceivedMessageReceivedUiUpdate(OnlinePlayer player) => Tell("invited by " + player.Id);
        protected override void InvitationDeclinedMessageReceivedUiUpdate(string invitedPlayerName) => Tell("declined by " + invitedPlayerName);
        protected override void AskNewGameMessageReceivedUiUpdate(string playerId) => Tell("new game asked by " + playerId);
        protected override void AskCancelGameMessageReceivedUiUpdate(string opponentName) => Tell("cancel asked by " + opponentName);
        protected override void AskAdjournGameMessageReceivedUiUpdate(string playerId) => Tell("adjourn asked by " + playerId);
        protected override void AdjournGameMessageReceivedUiUpdate() => Tell("adjourned");
        protected override void InvitationFailedMessageReceivedUiUpdate(string invitedPlayerName, string errorMessage) => Tell("invitation failed: " + errorMessage);
        protected override void InvitationCantBeAcceptedMessageReceivedUiUpdate(string inviterPlayerName, string errorMessage) => Tell("cannot accept: " + errorMessage);
        protected override void RoomCantBeJoinedMessageReceivedUiUpdate(string errorMessage) => Tell("cannot join: " + errorMessage);
        protected override void RoomErrorMessageReceivedUiUpdate(string errorMessage) => Tell("room error: " + errorMessage);
    }
}
