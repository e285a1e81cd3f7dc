/*
 * Drives live online matches end to end against the game server. Each test opens an OnlineSession
 * on the shared PlayerFixture and connects scripted clients. Some tests also play one side through
 * the real game screen and menu, invoking their buttons on the main thread through player.OnMain.
 * No step assumes the server has already answered: each one blocks on Wait or WaitUntil for a
 * condition the clients or screen expose, or on WaitTold for a line a client has noted. The
 * Collection attribute keeps xUnit from running these tests in parallel with each other or with
 * other classes of that collection.
 */
using System;
using System.Linq;
using ClientServer;
using Game.Tile;
using Managers.Menus;
using Managers.UiManager;
using Modal;
using UnityEngine;
using Xunit;
using static Game.Tests.OnlineSession;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Live matches through the project's game server on 127.0.0.1.</summary>
    [Collection("Player")]
    public class OnlineMatchTests
    {
        /// <summary>
        /// Shared by the collection. Used here for main-thread calls (OnMain) and for polling
        /// screen and menu state (WaitUntil).
        /// </summary>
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
            // Gives the player on the game screen, the screen itself and the scripted opponent.
            // The spectator passed in ends up following the match, as the next assertion checks.
            var (me, screen, other) = session.StartMatchOnScreen(Settings(), spectator, new ClassicTimeSettings(5, true));
            Assert.True(spectator.IsSpectating);
            // The round both sides should be on. OnScreen and Others compare against it, and every
            // completed move must be followed by exactly one increment, or the next wait runs
            // until it times out.
            int round = 1;
            // My turn on the game screen, once it takes a move: its button, then the dialog's.
            void OnScreen(Func<GameUiManager, UiUtils.ActionButton> button, string dialog = null)
            {
                // The round, the turn, the board's searching-for-word state and an interactable
                // skip button must all hold at once, so the click only happens once the screen is
                // ready for a move.
                Assert.True(player.WaitUntil(() => me.CurrentPlayedRoundNum == round && me.IsMyTurnToPlay && screen.TrainingManager.State == Board.State.SEARCHING_FOR_WORD
                                                   && screen.skipButton.button.interactable));
                player.OnMain(() => button(screen).button.onClick.Invoke());
                if (dialog != null) session.ClickDialog(dialog);
            }
            void Others(Action move)
            {
                // Others increments round only after the move, so the wait and the move refer to
                // the same round.
                Wait(() => other.IsMyTurnToPlay && other.CurrentPlayedRoundNum == round, "round " + round);
                move();
                round++;
            }

            // Whoever starts, I pass through the screen's "Passer"; the other lays a word that I contest, then I exchange three letters.
            if (other.IsMyTurnToPlay) Others(() => other.SkipRound(0));
            OnScreen(gum => gum.skipButton, "Passer le tour");
            // OnScreen does not advance round itself, so each of the screen's moves is followed by
            // an increment here.
            round++;
            Others(() => other.PlayFirstWord(2, asValid: false));
            // Contesting does not end the screen's round, so round is not advanced before the
            // exchange that follows.
            OnScreen(gum => gum.contestButton);
            other.WaitTold("contest result");
            OnScreen(gum => gum.switchLettersButton);
            // Clicks the first three exchange tiles found; the two dialogs that follow are both
            // labelled Échanger.
            player.OnMain(() => Object.FindObjectsByType<SwitchLetterTile>(FindObjectsSortMode.None).Take(3).ToList().ForEach(tile => tile.tileButton.onClick.Invoke()));
            session.ClickDialog("Échanger");
            session.ClickDialog("Échanger");
            // The exchange is confirmed from the opponent's round results for this round, not from
            // the screen.
            Wait(() => other.RoundsResults.TryGetValue(round, out var result) && result.HasLettersBeenSwitched, "the exchange");
            round++;

            // My clock runs out: the screen takes its extra minute, then tells the time out.
            Others(() => other.SkipRound(0));
            // No move is made on the screen after this, so only the clock can end the round. The
            // longer timeouts cover the extra minute and then the time-out itself.
            other.WaitTold("additional minute of " + Camille, 20);
            Wait(() => other.RoundsResults.TryGetValue(round, out var result) && result.HasTimeExpired, "my time out", 90);
            round++;
            // My later rounds pass by themselves and the other may exchange no more, a round later too; six passes in a row end the game.
            for (int pass = 0; pass < 2; pass++)
            {
                Others(() =>
                {
                    // CanSwitchLetters returns the refusal text, and the exact message is asserted
                    // on both iterations.
                    Assert.Equal("Vous ne pouvez plus échanger de lettres car le temps de votre adversaire est écoulé.", other.CanSwitchLetters(other.GameSettings));
                    other.SkipRound(0);
                });
                round++;
            }

            // Both the opponent and the spectator must have seen the end before the scores are
            // compared.
            foreach (var client in new[] { other, spectator }) client.WaitTold("game ended");
            Wait(() => me.IsGameEnded, "the end on the game screen");
            // The screen's scores for both players must equal the opponent's, and then the
            // spectator's, in the same order.
            Assert.Equal(new[] { me.GetScore(Camille), me.GetScore(Hugo) }, new[] { other.GetScore(Camille), other.GetScore(Hugo) });
            Assert.Equal(new[] { me.GetScore(Camille), me.GetScore(Hugo) }, new[] { spectator.GetScore(Camille), spectator.GetScore(Hugo) });
            // The server backed the match up as it went, through to its end (state 2).
            Wait(() => me.MatchId != null && (int)session.RecordedMatch(me.MatchId.Value)["etat"] == 2, "the match recorded as ended");
        }

        [Fact]
        public void WithoutTheWebApiTheMatchStillPlaysAndThePlayersAreToldTheBackupFailed()
        {
            // The base URL points at no web API and the session starts without its own, so the
            // game server's backup calls have nowhere to go.
            System.Environment.SetEnvironmentVariable("GAME_API_BASE_URL", TestEnvironment.NoWebApi);
            try
            {
                using var session = new OnlineSession(player, withWebApi: false);
                var (a, b) = session.StartMatch(Settings());
                // The failed creer_match backup is reported to the players, yet the match goes on,
                // as the rest of the test shows.
                a.WaitTold("backup failed: Problème lors de l'action [creer_match] : Vous ne semblez pas être connecté(e) à Internet.");
                var first = a.IsMyTurnToPlay ? a : b;
                first.SkipRound(1000);
                // One move by whoever starts, then both clients must reach round 2.
                Wait(() => a.CurrentPlayedRoundNum == 2 && b.CurrentPlayedRoundNum == 2, "the next round");
                // With no backup, the match never receives an id.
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
            // The connection is checked both on the app's connector and in the other client's
            // list, so the server has announced the player.
            Wait(() => ConnectorManager.Connector.IsOnlineClientConnected && other.ConnectedPlayers.ContainsKey(Camille), "the menu's connection");

            player.OnMain(() => session.Menu.DisconnectManuallyFromServer());
            Wait(() => !other.ConnectedPlayers.ContainsKey(Camille), "the disconnection");
            // A manual disconnection from the menu also clears the connector's client.
            Assert.Null(ConnectorManager.Connector.OnlineClient);
        }

        [Fact]
        public void TheServerRefusesAnUnknownLicenceASecondConnectionAndAnotherVersion()
        {
            using var session = new OnlineSession(player);
            // A licence the server cannot find. The refusal is checked through the menu's text and
            // the absence of a client.
            session.LogInThroughMenu("9099999");
            Wait(() => session.MenuShows("n'a pas pu être trouvée par le serveur"), "the unknown licence's refusal", 20);
            Assert.Null(ConnectorManager.Connector.OnlineClient);

            // The scripted client takes this id first, so the menu's login with the same id must
            // be refused as already connected.
            session.Connect(Camille);
            session.LogInThroughMenu(Camille);
            Wait(() => ConnectorManager.Connector.OnlineClient == null, "the second connection's refusal");
            Wait(() => session.MenuShows("est déjà connectée au serveur"), "the already-connected dialog");

            // SendRaw goes around the app to send a connection with version 2.7, and the server's
            // reply must be of the wrong-version type.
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

            // A join attempt made before any invitation is refused with the private-room message.
            other.TryJoinRoom(host.GameRoomId, false);
            other.WaitTold("cannot join: Ce match est privé et requiert une invitation pour le rejoindre.");
            host.InvitePlayerToPlay(host.ConnectedPlayers[Hugo]);
            guest.WaitTold("invited by " + Camille);
            guest.AcceptInvitation(guest.ConnectedPlayers[Camille]);
            // The guest must be in the host's room as seen from both sides: its room id and the
            // host's player list.
            Wait(() => guest.GameRoomId == host.GameRoomId && host.GameRoomPlayers.ContainsKey(Hugo), "the invited player in the room");

            host.InvitePlayerToPlay(host.ConnectedPlayers[Ines]);
            other.WaitTold("invited by " + Camille);
            other.DeclineInvitation(Camille);
            // The decline reaches the host as a noted line starting with "declined by ", and the
            // declining player stays in no room.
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

        /// <summary>An item of the game screen's menu once it offers it, confirmed by its dialog's "Proposer".</summary>
        private void Propose(OnlineSession session, GameUiManager screen, ContextMenuItem item)
        {
            // Waits for the menu to show the item, then fires the same click handler on the main
            // thread and confirms the dialog.
            Assert.True(player.WaitUntil(() => ContextMenuItemHelper.IsVisible(screen, item)));
            player.OnMain(() => screen.GetMoreMenuButtonClickEvent(item)());
            session.ClickDialog("Proposer");
        }

        [Fact]
        public void CancelAndAdjournAreAskedThenDeclinedOrAccepted()
        {
            using var session = new OnlineSession(player);
            var (_, screen, other) = session.StartMatchOnScreen(Settings());
            Propose(session, screen, ContextMenuItem.CANCEL_GAME);
            Wait(() => other.Told.Any(told => told.StartsWith("cancel asked by ")), "the cancel request");
            other.DeclineCancelGame();
            // Each declined request must leave the screen out of pause before the next proposal.
            Wait(() => !screen.IsGameInPause, "the game going on");

            Propose(session, screen, ContextMenuItem.ADJOURN_GAME);
            other.WaitTold("adjourn asked by " + Camille);
            other.DeclineAdjournGame();
            Wait(() => !screen.IsGameInPause, "the game going on");
            Propose(session, screen, ContextMenuItem.ADJOURN_GAME);
            // The second request produces the same text as the first, so the wait counts two of
            // them instead of looking for any one.
            Wait(() => other.Told.Count(told => told == "adjourn asked by " + Camille) == 2, "the second adjourn request");
            other.AcceptAdjournGame();
            other.WaitTold("adjourned");
            Wait(() => session.MenuShows("La partie est ajournée"), "the adjourned game");
        }

        [Fact]
        public void AnAcceptedCancelRestartsTheRoomAnAbandonEndsTheGameAndANewOneIsDeclinedThenAccepted()
        {
            using var session = new OnlineSession(player);
            var (me, screen, other) = session.StartMatchOnScreen(Settings());
            Propose(session, screen, ContextMenuItem.CANCEL_GAME);
            Wait(() => other.Told.Any(told => told.StartsWith("cancel asked by ")), "the cancel request");
            other.AcceptCancelGame();
            // An accepted cancel starts a new game in the room. It begins only once the opponent
            // has sent ready and the screen's start modal has been confirmed, shown by a second
            // "game started" line.
            other.WaitTold("new game starting");
            Assert.True(player.WaitUntil(() => ModalsManager.IsGameStartModalDisplayed));
            other.SendReadyToStartGame();
            player.OnMain(() => ModalsManager.GameStartModal.positiveButton.onClick.Invoke());
            Wait(() => other.Told.Count(told => told == "game started") == 2, "the second game");

            other.TryAbandonGame(Hugo, 1000, false);
            Wait(() => me.IsGameEnded, "the end");
            // The opponent's abandon gives the screen's player a win by forfeit.
            Assert.True(me.WonByForfeit(Camille));

            Propose(session, screen, ContextMenuItem.START_NEW_GAME);
            other.WaitTold("new game asked by " + Camille);
            other.DeclineNewGame();
            // A declined new game must close the progress modal before the request is made again.
            Wait(() => !ModalsManager.IsProgressModalDisplayed(), "the declined new game");
            Propose(session, screen, ContextMenuItem.START_NEW_GAME);
            Wait(() => other.Told.Count(told => told == "new game asked by " + Camille) == 2, "the second new game request");
            other.AcceptNewGame();
            Wait(() => other.Told.Count(told => told == "new game starting") == 2, "the new game");
        }

        [Fact]
        public void TheServerRefusesAWordOrAnExchangeWithLettersOutsideTheHand()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            var current = a.IsMyTurnToPlay ? a : b;
            var hand = current.GetCurrentHandLetters(current.PlayerId);
            // Takes the first letter in the list that the hand lacks. If the hand held all of
            // them, First would throw and the test would fail there.
            char missing = "ZYXWVKJQHBG".First(letter => !hand.Contains(letter));
            current.ValidateWord(new Board.NewWord(missing + "A", new Board.SquareMove(7, 7, Board.Direction.HORIZONTAL), 2,
                new System.Collections.Generic.List<int>(), 2, new System.Collections.Generic.List<int>()), 1000);
            // The server names the missing letter in its room error, for the word and then for the
            // exchange.
            current.WaitTold("room error: La main ne contient pas de [" + missing + "].");
            current.SwitchLetters(new[] { missing }, 1000);
            current.WaitTold("room error: La lettre [" + missing + "] ne peut pas être échangée car elle n'est pas dans la main.");
            // Neither refusal uses up the round or passes the turn.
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
            // Inviting a player who is already in a match fails immediately.
            a.WaitTold("invitation failed: La personne invitée est déjà dans un match.");

            a.InvitePlayerToPlay(a.ConnectedPlayers[Ines]);
            other.WaitTold("invited by " + Camille);
            // The inviter leaves the room before the invitation is answered, so accepting it is
            // refused.
            a.LeaveGameRoom();
            Wait(() => a.GameRoomId == null, "the inviter leaving");
            other.AcceptInvitation(other.ConnectedPlayers[Camille]);
            other.WaitTold("cannot accept: La personne qui vous a invité(e) n'est plus dans un match.");
        }
    }
}
