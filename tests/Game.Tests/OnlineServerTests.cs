/*
 * These tests drive the menu-made game server end to end. Each test opens an OnlineSession, which
 * starts the server on a free port or through the server button's dialog. The test connects test
 * clients, calls menu handlers on the player's main thread through player.OnMain, then polls with
 * Wait until the clients see the change. The tests share the "Player" collection fixture, so
 * toggles and files they change are restored or deleted before the next test. Disposing the
 * session disconnects the clients and destroys the server.
 */
using System;
using System.IO;
using System.Net.Sockets;
using ClientServer;
using Managers.MainMenu;
using Managers.UiManager;
using Modal;
using Xunit;
using static Game.Tests.OnlineSession;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The game server as its menu creates, runs and administers it.</summary>
    [Collection("Player")]
    public class OnlineServerTests
    {
        /// <summary>
        /// Shared with the collection; runs code on the player's main thread (OnMain) and polls it
        /// (WaitUntil).
        /// </summary>
        private readonly PlayerFixture player;

        public OnlineServerTests(PlayerFixture player)
        {
            this.player = player;
        }

        [Fact]
        public void TheServerButtonCreatesTheServerOnItsPortAndDestroysIt()
        {
            using var session = new OnlineSession(player, throughServerButton: true);
            // The server button uses the connector's default port, which this test expects to be
            // 1245; the other tests take a free port.
            Assert.Equal(1245, session.Port);
            // The started server's progress dialog "Création du serveur" is gone.
            Assert.False(player.OnMain(() => ModalsManager.IsProgressModalDisplayed()));
            session.Connect(Camille);

            // With a server running, the same button opens a dialog that offers to destroy it.
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().ServerButtonClicked());
            session.ClickDialog("Détruire le serveur");
            Assert.Null(ConnectorManager.Connector.OnlineServer);
            // Polled, not asserted, so a listener that closes a moment after the connector drops
            // its server still passes.
            Wait(() => !CanConnect(1245), "the closed port");
        }

        [Fact]
        public void TheWhitelistAdmitsOnlyTheListedLicences()
        {
            string whitelist = Path.Combine(Utils.BasePaths.AppDirectoryPath, "whitelist.txt");
            Directory.CreateDirectory(Utils.BasePaths.AppDirectoryPath);
            File.WriteAllText(whitelist, "// Serveur réservé aux testeurs\n" + Camille + " # Camille\n");
            using var session = new OnlineSession(player);
            try
            {
                // The finally block clicks the toggle again, so the whitelist ends as it started.
                player.OnMain(MenuUiManager.WhitelistToggleClicked);
                session.Connect(Camille);
                session.LogInThroughMenu(Hugo);
                Wait(() => session.MenuShows("Serveur réservé aux testeurs"), "the whitelist refusal");
                Assert.Null(ConnectorManager.Connector.OnlineClient);
            }
            finally
            {
                player.OnMain(MenuUiManager.WhitelistToggleClicked);
                File.Delete(whitelist);
            }
        }

        [Fact]
        public void MatchesAndRankedMatchesAreSwitchedOffAndOnForConnectedPlayers()
        {
            using var session = new OnlineSession(player);
            var client = session.Connect(Camille);
            // Matches go off first. Ranked matches are then switched off while matches are off, so
            // turning matches back on shows ranked off. The last click turns ranked matches back
            // on.
            player.OnMain(() => session.Menu.MatchToggleClicked());
            Wait(() => !client.IsMatchEnabled, "matches off");
            player.OnMain(MenuUiManager.RankedMatchToggleClicked);
            player.OnMain(() => session.Menu.MatchToggleClicked());
            Wait(() => client.IsMatchEnabled && !client.IsRankedMatchEnabled, "matches on, ranked matches off");
            player.OnMain(MenuUiManager.RankedMatchToggleClicked);
            Wait(() => client.IsRankedMatchEnabled, "ranked matches on");
        }

        [Fact]
        public void MaintenanceStartsFromTheDialogAndStops()
        {
            // A maintenance file left by the scheduling test would change this run, so its absence
            // is checked first.
            Assert.False(File.Exists(ClassicServer.GetServerMaintenanceTextFilePath), "maintenance.txt is left from another test");
            using var session = new OnlineSession(player);
            var client = session.Connect(Camille);
            SwitchMaintenance(session, true);
            session.ClickDialog("Démarrer");
            Wait(() => client.IsRennetoServerInMaintenance, "the maintenance");

            SwitchMaintenance(session, false);
            session.ClickDialog("Arrêter");
            Wait(() => !client.IsRennetoServerInMaintenance, "the end of the maintenance");
        }

        [Fact]
        public void MaintenanceScheduledInMaintenanceTxtStartsAndEndsOnTime()
        {
            var start = DateTime.Now.AddSeconds(2);
            Directory.CreateDirectory(Path.GetDirectoryName(ClassicServer.GetServerMaintenanceTextFilePath));
            // Day-first start and end, two seconds apart. For example, at 10:00:00 the file holds
            // 10:00:02 and 10:00:04.
            File.WriteAllLines(ClassicServer.GetServerMaintenanceTextFilePath, new[] { start.ToString("dd/MM/yyyy HH:mm:ss"), start.AddSeconds(2).ToString("dd/MM/yyyy HH:mm:ss") });
            using var session = new OnlineSession(player);
            var client = session.Connect(Camille);
            SwitchMaintenance(session, true);
            // Deleted after the toggle handler has run, before the dialog is confirmed, so the
            // other maintenance test finds no file.
            File.Delete(ClassicServer.GetServerMaintenanceTextFilePath);
            session.ClickDialog("Programmer");
            // Each wait allows 10 seconds, enough for the 2-second delay and the 2-second window.
            Wait(() => client.IsRennetoServerInMaintenance, "the scheduled maintenance");
            Wait(() => !client.IsRennetoServerInMaintenance, "the scheduled end");
        }

        [Fact]
        public void TheUpdateProcedureWarnsTheConnectedPlayers()
        {
            using var session = new OnlineSession(player);
            var client = session.Connect(Camille);
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().ServerUpdateProcedureButtonClicked());
            session.ClickDialog("Déclencher");
            // 1800000 ms is the 30 minutes' notice the clients are told.
            client.WaitTold("server update in 1800000 ms");
            Assert.True(session.MenuShows("La procédure de mise à jour du serveur a déjà été lancée."));
        }

        /// <summary>The maintenance toggle as a click leaves it: flipped, then its handler.</summary>
        private void SwitchMaintenance(OnlineSession session, bool on) => player.OnMain(() =>
        {
            // Setting the state without notifying fires no listener, so the handler below runs
            // once and reads the new state.
            session.Menu.enableRennetoServerMaintenanceToggle.SetIsOnWithoutNotify(on);
            session.Menu.RennetoServerMaintenanceToggleClicked();
        });

        private static bool CanConnect(int port)
        {
            try
            {
                // A completed TCP connect means the port still listens; a SocketException, caught
                // below, means it is closed.
                using var client = new TcpClient("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
