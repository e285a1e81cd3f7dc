using System.Linq;
using ClientServer;
using Xunit;
using static Game.Tests.OnlineSession;

namespace Game.Tests
{
    /// <summary>Live matches through the project's game server on 127.0.0.1.</summary>
    [Collection("Player")]
    public class OnlineMatchTests
    {
        private readonly PlayerFixture player;

        public OnlineMatchTests(PlayerFixture player)
        {
            this.player = player;
        }

        [Fact]
        public void TwoPlayersPlayALiveMatchToItsEndFollowedByASpectator()
        {
            using var session = new OnlineSession(player);
            var spectator = session.Connect(Ines);
            var (a, b) = session.StartMatch(Settings(), spectator);
            Assert.True(spectator.IsSpectating);

            // Whoever starts lays a word the other lets pass; the other's word is contested, then letters are exchanged.
            var first = a.IsMyTurnToPlay ? a : b;
            var second = first == a ? b : a;
            string firstWord = first.PlayFirstWord(2, asValid: true);
            Wait(() => second.IsMyTurnToPlay && second.CurrentPlayedRoundNum == 2, "round 2");
            second.EndContestTime(false);
            second.WaitTold("contest result");
            second.PlayDownThroughCentre(firstWord[0], asValid: false);
            Wait(() => first.IsMyTurnToPlay && first.CurrentPlayedRoundNum == 3, "round 3");
            first.EndContestTime(true);
            first.WaitTold("contest result");
            second.WaitTold("contest result");
            first.SwitchLetters(first.GetCurrentHandLetters(first.PlayerId).GetEnumerableLetters.Take(3).ToList(), 1000);
            Wait(() => second.IsMyTurnToPlay && second.CurrentPlayedRoundNum == 4, "round 4");
            second.TriggerAdditionalMinute();
            first.WaitTold("additional minute of " + second.PlayerId);
            // Six skips in a row end the game.
            for (int round = 4; round <= 9; round++)
            {
                var current = round % 2 == 1 ? first : second;
                Wait(() => current.IsMyTurnToPlay && current.CurrentPlayedRoundNum == round, "round " + round);
                current.SkipRound(1000);
            }

            foreach (var client in new[] { a, b, spectator }) client.WaitTold("game ended");
            Assert.Equal(new[] { a.GetScore(Camille), a.GetScore(Hugo) }, new[] { b.GetScore(Camille), b.GetScore(Hugo) });
            Assert.Equal(new[] { a.GetScore(Camille), a.GetScore(Hugo) }, new[] { spectator.GetScore(Camille), spectator.GetScore(Hugo) });
            // The server backed the match up as it went, through to its end (state 2).
            Wait(() => a.MatchId != null && (int)session.RecordedMatch(a.MatchId.Value)["etat"] == 2, "the match recorded as ended");
        }

        [Fact]
        public void WithoutTheWebApiTheMatchStillPlaysAndThePlayersAreToldTheBackupFailed()
        {
            System.Environment.SetEnvironmentVariable("GAME_API_BASE_URL", TestEnvironment.NoWebApi);
            try
            {
                using var session = new OnlineSession(player, withWebApi: false);
                var (a, b) = session.StartMatch(Settings());
                a.WaitTold("backup failed: Problème lors de l'action [creer_match] : Vous ne semblez pas être connecté(e) à Internet.");
                var first = a.IsMyTurnToPlay ? a : b;
                first.SkipRound(1000);
                Wait(() => a.CurrentPlayedRoundNum == 2 && b.CurrentPlayedRoundNum == 2, "the next round");
                Assert.Null(a.MatchId);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GAME_API_BASE_URL", TestEnvironment.NoWebApi);
            }
        }

        [Fact]
        public void APlayerConnectsFromTheMenuAndDisconnects()
        {
            using var session = new OnlineSession(player);
            var other = session.Connect(Hugo);
            session.LogInThroughMenu(Camille);
            Wait(() => ConnectorManager.Connector.IsOnlineClientConnected && other.ConnectedPlayers.ContainsKey(Camille), "the menu's connection");

            player.OnMain(() => session.Menu.DisconnectManuallyFromServer());
            Wait(() => !other.ConnectedPlayers.ContainsKey(Camille), "the disconnection");
            Assert.Null(ConnectorManager.Connector.OnlineClient);
        }

        [Fact]
        public void TheServerRefusesAnUnknownLicenceASecondConnectionAndAnotherVersion()
        {
            using var session = new OnlineSession(player);
            session.LogInThroughMenu("9099999");
            Wait(() => session.MenuShows("n'a pas pu être trouvée par le serveur"), "the unknown licence's refusal", 20);
            Assert.Null(ConnectorManager.Connector.OnlineClient);

            session.Connect(Camille);
            session.LogInThroughMenu(Camille);
            Wait(() => ConnectorManager.Connector.OnlineClient == null, "the second connection's refusal");
            Wait(() => session.MenuShows("est déjà connectée au serveur"), "the already-connected dialog");

            Assert.Equal(MessageType.WRONG_ONLINE_MODE_VERSION, session.SendRaw(new Message(MessageType.TRY_CONNECT_AS_LICENCIE, Ines,
                new ConnectAsLicenciePayload("2.7", "device", null, false, null, true))).MessageType);
        }

        [Fact]
        public void APrivateRoomIsJoinedByTheInvitedPlayerWhileAnotherDeclines()
        {
            using var session = new OnlineSession(player);
            var host = session.Connect(Camille);
            var guest = session.Connect(Hugo);
            var other = session.Connect(Ines);
            // The connected players dialog lists them from the server's updates.
            host.SubscribeToRoomPlayerInfosListUpdate();
            Wait(() => host.RoomPlayerInfos != null && new[] { Hugo, Ines }.All(id => host.RoomPlayerInfos.Any(info => info.Player.Id == id)), "the connected players");
            host.AskCreateRoom(null, host.GameSettings, host.IsJokerGame, host.TimeSettings, host.ChronoOptions, host.OdsNum,
                new Game.ClassicSettings(false, false, false, 0, true, -5, false, false, false), new IOnlinePlayer[0]);
            Wait(() => host.GameRoomId != null, "the private room");

            other.TryJoinRoom(host.GameRoomId, false);
            other.WaitTold("cannot join: Ce match est privé et requiert une invitation pour le rejoindre.");
            host.InvitePlayerToPlay(host.ConnectedPlayers[Hugo]);
            guest.WaitTold("invited by " + Camille);
            guest.AcceptInvitation(guest.ConnectedPlayers[Camille]);
            Wait(() => guest.GameRoomId == host.GameRoomId && host.GameRoomPlayers.ContainsKey(Hugo), "the invited player in the room");

            host.InvitePlayerToPlay(host.ConnectedPlayers[Ines]);
            other.WaitTold("invited by " + Camille);
            other.DeclineInvitation(Camille);
            Wait(() => host.Told.Any(told => told.StartsWith("declined by ")), "the declined invitation");
            Assert.Null(other.GameRoomId);
        }

        [Fact]
        public void PlayersChatInTheRoomAndOneLeavesIt()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            a.TryBroadcastTchatMessage("Bonne partie");
            Wait(() => b.TchatMessages.Any(message => message.Message == "Bonne partie" && message.Sender.Id == Camille), "the chat message");

            b.LeaveGameRoom();
            Wait(() => b.GameRoomId == null && !a.GameRoomPlayers.ContainsKey(Hugo), "the player leaving the room");
        }

        [Fact]
        public void CancelAndAdjournAreAskedThenDeclinedOrAccepted()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            a.AskCancelGameFromTheGameScreen();
            Wait(() => b.Told.Any(told => told.StartsWith("cancel asked by ")), "the cancel request");
            b.DeclineCancelGame();
            a.WaitTold("cancel declined by " + Hugo);

            a.AskAdjournGame();
            b.WaitTold("adjourn asked by " + Camille);
            b.DeclineAdjournGame();
            a.WaitTold("adjourn declined by " + Hugo);
            a.AskAdjournGame();
            Wait(() => b.Told.Count(told => told == "adjourn asked by " + Camille) == 2, "the second adjourn request");
            b.AcceptAdjournGame();
            a.WaitTold("adjourned");
            b.WaitTold("adjourned");
        }

        [Fact]
        public void AnAcceptedCancelRestartsTheRoomAnAbandonEndsTheGameAndANewOneIsDeclinedThenAccepted()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            a.AskCancelGameFromTheGameScreen();
            Wait(() => b.Told.Any(told => told.StartsWith("cancel asked by ")), "the cancel request");
            b.AcceptCancelGame();
            a.WaitTold("new game starting");
            b.WaitTold("new game starting");
            a.SendReadyToStartGame();
            b.SendReadyToStartGame();
            Wait(() => a.Told.Count(told => told == "game started") == 2, "the second game");

            b.TryAbandonGame(Hugo, 1000, false);
            a.WaitTold("game ended");
            Assert.True(a.WonByForfeit(Camille));

            a.RequestStartNewGame();
            b.WaitTold("new game asked by " + Camille);
            b.DeclineNewGame();
            a.WaitTold("new game declined by " + Hugo);
            a.RequestStartNewGame();
            Wait(() => b.Told.Count(told => told == "new game asked by " + Camille) == 2, "the second new game request");
            b.AcceptNewGame();
            Wait(() => a.Told.Count(told => told == "new game starting") == 2, "the new game");
        }

        [Fact]
        public void TheServerRefusesAWordOrAnExchangeWithLettersOutsideTheHand()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            var current = a.IsMyTurnToPlay ? a : b;
            var hand = current.GetCurrentHandLetters(current.PlayerId);
            char missing = "ZYXWVKJQHBG".First(letter => !hand.Contains(letter));
            current.ValidateWord(new Board.NewWord(missing + "A", new Board.SquareMove(7, 7, Board.Direction.HORIZONTAL), 2,
                new System.Collections.Generic.List<int>(), 2, new System.Collections.Generic.List<int>()), 1000);
            current.WaitTold("room error: La main ne contient pas de [" + missing + "].");
            current.SwitchLetters(new[] { missing }, 1000);
            current.WaitTold("room error: La lettre [" + missing + "] ne peut pas être échangée car elle n'est pas dans la main.");
            Assert.Equal(1, current.CurrentPlayedRoundNum);
            Assert.True(current.IsMyTurnToPlay);
        }

        [Fact]
        public void AnInvitationToAPlayerInAMatchOrFromAPlayerWhoLeftIsRefused()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            var other = session.Connect(Ines);
            a.InvitePlayerToPlay(a.ConnectedPlayers[Hugo]);
            a.WaitTold("invitation failed: La personne invitée est déjà dans un match.");

            a.InvitePlayerToPlay(a.ConnectedPlayers[Ines]);
            other.WaitTold("invited by " + Camille);
            a.LeaveGameRoom();
            Wait(() => a.GameRoomId == null, "the inviter leaving");
            other.AcceptInvitation(other.ConnectedPlayers[Camille]);
            other.WaitTold("cannot accept: La personne qui vous a invité(e) n'est plus dans un match.");
        }
    }
}
