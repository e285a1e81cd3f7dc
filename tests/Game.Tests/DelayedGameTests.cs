/*
 * Tests delayed games, matchmaking, forced forfeits, the server's cleaning tasks, the ranking
 * dialog, the retrieval of adjourned matches, opening from a notification, chat read state and the
 * server check. Each test runs against a game server that it starts through OnlineSession and that
 * `using` disposes at the test's end. Bare DgClient instances stand in for remote players, while
 * LogInThroughMenu connects the menu's own client so that the scene's dialogs and screens react.
 * Invite, StartDg and Open build on each other: the opponent check must pass before the room is
 * created, and acceptance must reach IN_PROGRESS before a game is opened. Waits poll with a
 * timeout and fail through TimeoutException or Assert.True, so a stalled step fails the test
 * instead of hanging it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ClientServer;
using Game;
using Managers.MainMenu;
using Managers.Menus;
using Managers.UiManager;
using Modal;
using Platforms;
using ServerBackup;
using Tools;
using UiUtils;
using Utils;
using Xunit;
using static Game.Tests.OnlineSession;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Delayed games, ranking, chat, retrieved matches and the server checker, through the game server on 127.0.0.1.</summary>
    [Collection("Player")]
    public class DelayedGameTests
    {
        /// <summary>
        /// Shared by every test of the "Player" collection, which xUnit never runs in parallel with
        /// that collection's other tests. Calls that act on the scene go through its OnMain, and
        /// its WaitUntil polls the scene.
        /// </summary>
        private readonly PlayerFixture player;

        /// <summary>
        /// xUnit injects the collection's fixture here.
        /// </summary>
        public DelayedGameTests(PlayerFixture player)
        {
            this.player = player;
        }

        /// <summary>What the menu does from the players list: checks the opponent, then creates the game against them.</summary>
        private static ClassicDgSimpleInfo Invite(DgClient inviter, ClassicClient invited)
        {
            // The room below lists ChosenOpponent as its only player, so the wait on its id must
            // pass before the game is created.
            inviter.ChooseDelayedGameOpponent(invited.PlayerId);
            Wait(() => inviter.ChosenOpponent?.Id == invited.PlayerId, "the opponent check");
            // Counted before creating, so the later wait detects a new invitation rather than one
            // an earlier call left.
            int known = invited.DelayedGamesInfo.Count;
            // Kept so the wait recognises the new room by an id different from the one held
            // before.
            string room = inviter.GameRoomId;
            inviter.AskCreateRoom(null, inviter.GameSettings, inviter.IsJokerGame, null, null, inviter.OdsNum,
                new ClassicDgSettings(true, false, false), new IOnlinePlayer[] { inviter.ChosenOpponent }, 0, true);
            // The game screen opens on the new room and its "Jouer" starts the game.
            Wait(() => inviter.GameRoomId != null && inviter.GameRoomId != room, "the delayed game's room");
            inviter.SendReadyToStartGame();
            // The invited side sees the game only after the ready message has been sent, not on
            // room creation alone.
            Wait(() => invited.DelayedGamesInfo.Count > known, "the invitation");
            // Takes the last entry still waiting for acceptance. Last throws
            // InvalidOperationException when no entry matches.
            return invited.DelayedGamesInfo.Values.Last(dg => dg.State == MatchState.WAIT_FOR_OPPONENT_ACCEPT);
        }

        /// <summary>A delayed game the invited player accepted, and its id.</summary>
        private static int StartDg(DgClient inviter, ClassicClient invited)
        {
            // Builds on Invite: the invited player accepts, and the game counts as started once
            // the inviter sees IN_PROGRESS.
            int id = Invite(inviter, invited).MatchId;
            invited.AcceptDgInvitation(id, inviter.PlayerId);
            Wait(() => inviter.StateOf(id) == MatchState.IN_PROGRESS, "the accepted game");
            return id;
        }

        /// <summary>Opens the delayed game as its row in the menu does, and waits for its board.</summary>
        private static void Open(DgClient client, int id)
        {
            // The wait below needs a room id different from the current one, which never appears
            // for the room the client already holds, so this return avoids a timeout.
            if (client.MatchId == id && client.GameRoomId != null)
            {
                return; // already on its screen, as its creator
            }

            string room = client.GameRoomId;
            client.JoinBackupGame(id, true);
            Wait(() => client.MatchId == id && client.GameRoomId != null && client.GameRoomId != room && client.IsGameInProgress, "the opened game");
        }

        /// <summary>The menu's own client, connected as the menu connects once the activation and password checks have passed.</summary>
        private static ClassicClient LogInThroughMenu(OnlineSession session, string playerId)
        {
            // OnlineSession.LogInThroughMenu sends the connection request without waiting, so the
            // wait on IsConnectedAsPlayer happens here.
            var client = session.LogInThroughMenu(playerId);
            Wait(() => client.IsConnectedAsPlayer, "the menu's connection of " + playerId);
            return client;
        }

        /// <summary>The game screen the menu's client opened, left through its menu's "leave the room" and back to the main menu.</summary>
        private void LeaveGameScreen()
        {
            // The game screen may still be loading, so its manager is awaited before its menu
            // callback is used.
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<GameUiManager>() != null));
            // GetMoreMenuButtonClickEvent returns the button's handler, which is called at once on
            // the main thread.
            player.OnMain(() => Object.FindFirstObjectByType<GameUiManager>().GetMoreMenuButtonClickEvent(ContextMenuItem.LEAVE_ROOM)());
            // The main menu's manager reappearing marks the return to the menu scene.
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<MenuUiManager>() != null));
        }

        /// <summary>The ranking dialog's title and rows, null while it is closed.</summary>
        private string RankingShown() => player.OnMain(() => ModalsManager.PlayersRankingModal is { } modal
            ? modal.titleText.text + ": " + string.Join(", ", modal.content.GetComponentsInChildren<PlayerRankingRow>().Select(r => r.rankText.text + " " + r.playerText.text))
            : null);

        [Fact]
        public void EachPlayerPlaysARoundAndTheGameSurvivesBothReconnecting()
        {
            // Camille invites, so she holds the first move; Hugo plays the second round.
            using var session = new OnlineSession(player);
            var a = DgClient.Connect(session, Camille);
            var b = DgClient.Connect(session, Hugo);
            int id = StartDg(a, b);
            Open(a, id);
            Assert.True(a.IsMyTurnToPlay);
            // Lays the first two non-joker letters from the centre square and submits them with no
            // word marked invalid, so the move scores.
            a.PlayFirstWord(2, asValid: true);
            Wait(() => b.DelayedGamesInfo[id].IsMyTurn(Hugo), "the opponent's turn");
            Open(b, id);
            b.SkipRound(0);
            // One word by Camille (round 1) and one skip by Hugo (round 2) make the current round
            // 3.
            Wait(() => a.CurrentPlayedRoundNum == 3 && a.DelayedGamesInfo[id].IsMyTurn(Camille), "the first player's turn again");
            var scores = a.DelayedGamesInfo[id].Scores;
            // The first word scored, so the scores cannot both still be zero.
            Assert.NotEqual(new[] { 0, 0 }, scores);

            a = DgClient.Reconnect(session, a, b);
            b = DgClient.Reconnect(session, b, a);
            // After reconnecting, the games lists arrive again from the server; the checks below
            // read them only once both contain the game.
            Wait(() => a.DelayedGamesInfo.ContainsKey(id) && b.DelayedGamesInfo.ContainsKey(id), "the games in progress");
            // Hugo's copy is compared with Camille's scores from before the reconnection, so both
            // sides and the server must agree.
            Assert.Equal(scores, b.DelayedGamesInfo[id].Scores);
            Open(b, id);
            Open(a, id);
            // Reopening restores the round reached before the reconnection, not round 1.
            Assert.Equal(3, a.CurrentPlayedRoundNum);
            Assert.Equal(a.GetScore(Camille), b.GetScore(Camille));
            Assert.True(a.IsMyTurnToPlay);
            a.DisconnectFromServer();
            b.DisconnectFromServer();
        }

        [Fact]
        public void ADelayedGameAgainstAChosenOpponentIsAcceptedAndAnotherDeclined()
        {
            using var session = new OnlineSession(player);
            var b = DgClient.Connect(session, Hugo);
            var a = DgClient.Connect(session, Camille);
            // The search text matches a single player, Hugo Marchand, as the ranking test's
            // expected names show.
            a.SendPlayersListRequest("Marc");
            Wait(() => a.FoundPlayers != null, "the players list");
            Assert.Equal(Hugo, Assert.Single(a.FoundPlayers).Identifier);

            var accepted = Invite(a, b);
            b.WaitTold("dg invitation from " + Camille);
            b.AcceptDgInvitation(accepted.MatchId, Camille);
            a.WaitTold("dg accepted");
            Wait(() => a.StateOf(accepted.MatchId) == MatchState.IN_PROGRESS, "the game in progress");
            // The web API's record is read directly, so the server's backup is checked as well as
            // the clients' view.
            Assert.Equal(0, DgClient.RecordedState(session, accepted.MatchId));

            var declined = Invite(a, b);
            b.DeclineDgInvitation(declined.MatchId, Camille);
            a.WaitTold("dg declined");
            // A declined game leaves the inviter's list entirely instead of staying there with
            // another state.
            Assert.False(a.DelayedGamesInfo.ContainsKey(declined.MatchId));
            Assert.Equal(3, DgClient.RecordedState(session, declined.MatchId));
            a.DisconnectFromServer();
            b.DisconnectFromServer();
        }

        [Fact]
        public void TheOpponentCheckRefusesOneselfAnExpiredLicenceAndAPlayerNotSeenLately()
        {
            using var session = new OnlineSession(player);
            var a = DgClient.Connect(session, Camille);
            // Each pair is an opponent id and the exact refusal text expected from the server.
            foreach (var (opponent, refusal) in new[]
                     {
                         (Camille, "Vous ne pouvez pas jouer contre vous-même."),
                         ("2600005", "La personne n'a pas pu être trouvée dans la base de données"),
                         ("3700006", "La personne choisie ne s'est pas connectée sur ClassiJeu depuis 45 jours, elle ne peut donc pas être choisie comme adversaire.")
                     })
            {
                a.ChooseDelayedGameOpponent(opponent);
                // Each refusal is awaited before the next check is sent, so the messages are
                // matched in order.
                a.WaitTold("opponent refused: " + refusal);
            }
            // No check passed, so no opponent was ever kept.
            Assert.Null(a.ChosenOpponent);
            a.DisconnectFromServer();
        }

        [Fact]
        public void MatchmakingFindsNoGameThenTheRankedGameItsCreatorSetIsFoundAndJoined()
        {
            using var session = new OnlineSession(player);
            // The menu's client is needed here because the matchmaking dialogs are driven through
            // the scene.
            var a = LogInThroughMenu(session, Camille);
            var b = DgClient.Connect(session, Hugo);
            // "Parties en différé", "Choix automatique", "Trouver un match": none, so the menu offers to create one's own game.
            player.OnMain(session.Menu.TryShowPlayDgModal);
            session.ClickDialog("Choix automatique");
            session.ClickDialog("Trouver un match");
            Wait(() => session.MenuShows("Aucune partie correspondant à ces paramètres"), "no matchmaking game");
            session.ClickDialog("Créer le match");
            // Up to 20 seconds, because the scene change to the game screen takes longer than a
            // message round trip.
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<GameUiManager>() != null && ModalsManager.IsGameStartModalDisplayed && a.GameRoomId != null, 20));

            // On the game's start dialog its creator turns "Partie classée" on (off first when the stored choice had it on), then "Jouer".
            var ranked = player.OnMain(() => ModalsManager.GameStartModal.rankedGamePickerLayout.PickerButton);
            if (player.OnMain(() => ranked.IsOverallChecked)) player.OnMain(() => ranked.button.onClick.Invoke());
            player.OnMain(() => ranked.button.onClick.Invoke());
            player.OnMain(() => ModalsManager.GameStartModal.positiveButton.onClick.Invoke());
            // Until someone joins, the game is listed against the placeholder opponent
            // "virtual_mm".
            Wait(() => DgClient.Dg(a, "virtual_mm", MatchState.WAIT_FOR_OPPONENT) != null, "the game waiting for an opponent");

            var search = new MatchmakingGameSettings(new ClassicDgSettings(a.Settings.CanConsultDictionary, true, true), null, false, 9);
            // The first search returns the list of matching game types rather than a game.
            b.TryFindMatchmakingGame(MatchmakingGameType.ORIGINAL, search);
            Wait(() => b.MatchmakingGames != null, "the list of game types");
            // The search is repeated with the only type listed; Assert.Single fails if the server
            // offers none or several.
            b.TryFindMatchmakingGame(MatchmakingGameType.ORIGINAL, Assert.Single(b.MatchmakingGames));
            b.WaitTold("matchmaking game found");
            var game = DgClient.Dg(b, Camille, MatchState.IN_PROGRESS);
            b.JoinBackupGame(game.MatchId, true);
            // Equal room ids show that Hugo entered the room Camille created.
            Wait(() => b.GameRoomId == a.GameRoomId, "joining the game");
            Wait(() => DgClient.Dg(a, Hugo, MatchState.IN_PROGRESS) != null, "the opponent found");

            // The ranking lists players only, not the placeholder the game waited with.
            LeaveGameScreen();
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().RankingButtonClicked());
            Wait(() => RankingShown() != null, "the ranking");
            // The placeholder's id must not appear among the ranking's rows.
            Assert.DoesNotContain("virtual_mm", RankingShown());
            b.DisconnectFromServer();
        }

        [Fact]
        public void AWeekWithoutAMoveLetsTheOpponentForceTheForfeitAndTheGameIsListedAsEnded()
        {
            using var session = new OnlineSession(player);
            var a = DgClient.Connect(session, Camille);
            // Hugo uses the menu's client because the forfeit is triggered from his row in the
            // menu.
            var b = LogInThroughMenu(session, Hugo);
            int id = StartDg(a, b);
            // Accepting left Hugo on the game screen; the delayed-games panel with the row is only
            // on the main menu.
            LeaveGameScreen();
            // Eight days, more than the week named by the test; disposed at the test's end.
            using var api = DgClient.WebApiLater(session, TimeSpan.FromDays(8));
            // What DgChronicTasksManager runs each hour.
            ServerBackupCleanMatchsTask.Execute(session.Server, DgCleaningType.CAN_FORCE_ABANDON);
            // Camille, who holds the first move and has not played, is notified but cannot force
            // the forfeit herself.
            a.WaitTold("can force forfeit in " + id);
            Assert.False(a.DelayedGamesInfo[id].CanMakeOpponentAbandon(Camille));
            // A player outside the game cannot force it, here on the player who waits; the list request after it is answered once it has been handled.
            var ines = DgClient.Connect(session, Ines);
            ines.MakeOpponentAbandonGame(id, Hugo, 1);
            ines.SendPlayersListRequest("a");
            Wait(() => ines.FoundPlayers != null, "the list of players");
            // The game's row in the menu's delayed-games panel offers the forfeit to the player who waits.
            DelayedGameButton row = null;
            // The row is taken only once its forfeit layout is active. The lambda assigns it, so
            // the click below uses the same row.
            Assert.True(player.WaitUntil(() => (row = Object.FindObjectsByType<DelayedGameButton>(UnityEngine.FindObjectsSortMode.None)
                .FirstOrDefault(r => r.forceAbandonButtonLayout.activeSelf)) != null));
            player.OnMain(() => row.forceAbandonButton.onClick.Invoke());
            Wait(() => DgClient.RecordedState(session, id) == 2, "the forfeit recorded");

            // The menu's client disconnects so that Hugo can log in again and receive a fresh
            // games list.
            player.OnMain(() => ConnectorManager.Connector.DisconnectFromOnlineServer());
            // Camille's client seeing Hugo leave shows the server handled the disconnection before
            // the new login.
            Wait(() => !a.ConnectedPlayers.ContainsKey(Hugo), "the disconnection");
            b = LogInThroughMenu(session, Hugo);
            Wait(() => b.DelayedGamesInfo.ContainsKey(id), "the list of games");
            Assert.Equal(MatchState.ENDED, b.DelayedGamesInfo[id].State);
            // The forced forfeit counts as a win for the player who waited.
            Assert.Equal(GameResultType.WON, b.DelayedGamesInfo[id].GetGameResult(Hugo));
            a.DisconnectFromServer();
        }

        [Fact]
        public void TheChronicTasksCancelAnUnansweredInvitationAndRemindThePlayerToPlay()
        {
            using var session = new OnlineSession(player);
            var a = DgClient.Connect(session, Camille);
            var b = DgClient.Connect(session, Hugo);
            int played = StartDg(a, b);
            int unanswered = Invite(a, b).MatchId;
            // Three days are enough for a reminder but, as the next steps show, not for cancelling
            // the unanswered invitation.
            using var api = DgClient.WebApiLater(session, TimeSpan.FromDays(3));
            ServerBackupCleanMatchsTask.Execute(session.Server, DgCleaningType.REMIND_TO_PLAY);
            a.WaitTold("reminded of " + played);
            // The reminder shows on Hugo's copy of the game as its state.
            Assert.Equal(MatchState.REMIND_TO_PLAY, b.DelayedGamesInfo[played].State);
            ServerBackupCleanMatchsTask.Execute(session.Server, DgCleaningType.NO_OPPONENT_ANSWER);
            // A two-second wait that must time out: within three days no cancellation is sent.
            Assert.Throws<TimeoutException>(() => a.WaitTold("dg canceled " + unanswered, 2));
            // Disposed here instead of at the method's end, so it does not stay in use alongside
            // the five-day one.
            api.Dispose();

            using var weekLater = DgClient.WebApiLater(session, TimeSpan.FromDays(5));
            ServerBackupCleanMatchsTask.Execute(session.Server, DgCleaningType.NO_OPPONENT_ANSWER);
            // Both the inviter and the invited player are told the invitation was cancelled.
            a.WaitTold("dg canceled " + unanswered);
            b.WaitTold("dg canceled " + unanswered);
            Assert.Equal(MatchState.CANCELED, a.DelayedGamesInfo[unanswered].State);
            a.DisconnectFromServer();
            b.DisconnectFromServer();
        }

        [Fact]
        public void TheRankingShowsTheRatingsARankedMatchChanged()
        {
            using var session = new OnlineSession(player);
            // Camille creates the room and Hugo joins it; after the match, the ranking is read
            // from the menu.
            var (a, b) = session.StartMatch(new ClassicSettings(true, false, false, 0, false, 0, false, true, false));
            // Hugo abandons, so Camille wins, and the ratings change accordingly.
            b.TryAbandonGame(Hugo, 1000, false);
            a.WaitTold("game ended");
            a.DisconnectFromServer();
            // Camille's login through the menu waits until Hugo's client has seen the bare client
            // leave.
            Wait(() => !b.ConnectedPlayers.ContainsKey(Camille), "the disconnection");
            LogInThroughMenu(session, Camille);
            // The menu's "Classement", its switch to the top of the ranking, and Escape to close it.
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().RankingButtonClicked());
            Wait(() => RankingShown() != null, "the ranking");
            // The player's own ranking: Camille first and Hugo second and last, with nothing after
            // his name.
            Assert.Matches("^Votre classement: 1 .*Camille Berthier.*, 2 Hugo Marchand$", RankingShown());
            player.OnMain(() => ModalsManager.PlayersRankingModal.positiveButton.onClick.Invoke());
            // RankingShown is null while the dialog is closed, and Regex.IsMatch throws on null
            // input, hence the empty string.
            Wait(() => Regex.IsMatch(RankingShown() ?? "", "^Haut du classement: 1 .*Camille Berthier"), "the top players");
            player.OnMain(() => UnityEngine.Input.PressKey(UnityEngine.KeyCode.Escape));
            Wait(() => RankingShown() == null, "the ranking closed");
        }

        [Fact]
        public void TheMenuRefusesAnEleventhDelayedGameInProgress()
        {
            using var session = new OnlineSession(player);
            var hugo = DgClient.Connect(session, Hugo);
            var camille = LogInThroughMenu(session, Camille);
            // Nine invitations that Camille has not answered; the next check shows they count as
            // games in progress.
            for (int game = 1; game <= 9; game++) Invite(hugo, camille);
            player.OnMain(session.Menu.TryShowPlayDgModal);
            // MenuShows dismisses the dialog it finds, so the next call opens it from a closed
            // state.
            Assert.True(session.MenuShows("Choisissez si vous voulez jouer contre quelqu'un en particulier"));

            Invite(hugo, camille);
            player.OnMain(session.Menu.TryShowPlayDgModal);
            // With a tenth game, opening the dialog brings the refusal that names 10 games in
            // progress.
            Assert.True(session.MenuShows("Vous ne pouvez pas débuter une nouvelle partie en différé car vous avez déjà 10 parties en cours."));
            hugo.DisconnectFromServer();
        }

        [Fact]
        public void APlayerRejoinsALiveMatchAfterReconnectingAndTheAdjournedMatchIsRetrievedFromTheList()
        {
            using var session = new OnlineSession(player);
            var (a, b) = session.StartMatch(Settings());
            string room = a.GameRoomId;
            (a.IsMyTurnToPlay ? a : b).SkipRound(1000);
            Wait(() => a.CurrentPlayedRoundNum == 2 && b.CurrentPlayedRoundNum == 2, "round 2");

            var camille = DgClient.Reconnect(session, a, b);
            // After reconnecting, the server points the player to the live match's room.
            Assert.Equal(room, camille.LiveMatchRoomId);
            camille.TryJoinRoom(room, false);
            Wait(() => camille.GameRoomId == room && camille.CurrentPlayedRoundNum == 2, "the match rejoined");
            // The server adjourns the match when its last player leaves.
            int id = camille.MatchId.Value;
            camille.LeaveGameRoom();
            // Hugo leaves only after his client sees Camille gone, so he is the last player to
            // leave.
            Wait(() => b.PersistentGamePlayersInfos[Camille].HasLeftRoom, "the first player gone");
            b.LeaveGameRoom();
            Wait(() => DgClient.RecordedState(session, id) == 1, "the adjourned match recorded");

            // The menu's list of one's matches, then the match picked from it.
            player.OnMain(() => ServerBackupMatchesListTask.Execute(Camille));
            // The dialog shows one match, and MenuShows dismisses it.
            Wait(() => session.MenuShows("1 match"), "the list of matches");
            camille.JoinBackupGame(id, false);
            Wait(() => camille.MatchId == id && camille.CurrentPlayedRoundNum == 2, "the retrieved match");
            b.JoinBackupGame(id, false);
            Wait(() => b.GameRoomId == camille.GameRoomId, "the opponent back in the match");
            // Once both players are back, the web API records the match as resumed.
            Wait(() => DgClient.RecordedState(session, id) == 0, "the match resumed");
            camille.DisconnectFromServer();
        }

        [Fact]
        public void TheMatchANotificationCarriesIsOpenedAtTheConnection()
        {
            using var session = new OnlineSession(player);
            var hugo = DgClient.Connect(session, Hugo);
            var camille = DgClient.Connect(session, Camille);
            int id = StartDg(hugo, camille);
            // Camille disconnects so that the next login is the one that consumes the
            // notification.
            camille.DisconnectFromServer();
            Wait(() => !hugo.ConnectedPlayers.ContainsKey(Camille), "the disconnection");

            // What FirebaseMessagingManager keeps of a tapped notification (Firebase is off in this build).
            PlatformDependant.Get().MatchIdNotificationInfo = new Pair<string, int>(Camille, id);
            var client = LogInThroughMenu(session, Camille);
            // The connection alone opens the notification's match; the test makes no menu clicks.
            Wait(() => client.MatchId == id && client.IsGameInProgress, "the match of the notification");
            // The information is emptied once used, so a later connection does not reopen the
            // match.
            Assert.Null(PlatformDependant.Get().MatchIdNotificationInfo);
            LeaveGameScreen();
        }

        [Fact]
        public void AReadChatStaysReadAcrossReconnectionsAndAnUnreadOneUnread()
        {
            // Removes the device's stored read marks, so runs before this test do not mark the
            // chat read.
            PlayerPrefsTool.DeleteKeys(new[] { "match_tchat_read_key" });
            using var session = new OnlineSession(player);
            var camille = DgClient.Connect(session, Camille);
            var hugo = LogInThroughMenu(session, Hugo);
            // Accepting an invitation opens the game; the opponent joins and writes, and the chat is shown.
            int read = StartDg(camille, hugo);
            // Hugo's menu client opens the game screen on accepting, and the chat button below is
            // on that screen.
            Wait(() => hugo.MatchId == read && player.OnMain(() => Object.FindFirstObjectByType<GameUiManager>() != null), "the game screen");
            Open(camille, read);
            camille.TryBroadcastTchatMessage("Bonne partie");
            Wait(() => hugo.TchatMessages.Any(message => message.Message == "Bonne partie"), "the message");
            // Opening the chat marks it read, and the server stores that mark for Hugo and this
            // game.
            player.OnMain(() => Object.FindFirstObjectByType<GameUiManager>().TchatButtonClicked());
            Wait(() => DgClient.ServerRead(Hugo, read) != null, "the read kept by the server");
            LeaveGameScreen();

            int unread = StartDg(camille, hugo);
            Wait(() => hugo.MatchId == unread, "the second game");
            // Hugo leaves before the message arrives, so the second game's chat is never shown to
            // him.
            LeaveGameScreen();
            Open(camille, unread);
            camille.TryBroadcastTchatMessage("À toi de jouer");
            Wait(() => hugo.HasUnreadTchat(hugo.DelayedGamesInfo[unread], Hugo), "the unread message");

            // Back on a device that keeps no read of its own.
            player.OnMain(() => ConnectorManager.Connector.DisconnectFromOnlineServer());
            Wait(() => !camille.ConnectedPlayers.ContainsKey(Hugo), "the disconnection");
            // With the device's marks gone again, only the server's record can keep the first chat
            // read.
            PlayerPrefsTool.DeleteKeys(new[] { "match_tchat_read_key" });
            hugo = LogInThroughMenu(session, Hugo);
            Wait(() => hugo.DelayedGamesInfo.ContainsKey(unread) && hugo.HasUnreadTchat(hugo.DelayedGamesInfo[unread], Hugo), "the unread message after reconnecting");
            // The first chat stays read after reconnecting, through the mark the server kept.
            Assert.False(hugo.HasUnreadTchat(hugo.DelayedGamesInfo[read], Hugo));
        }

        [Fact]
        public void TheServerCheckInTheClientBuildStopsAtTheWebsitePasswordCheckWithoutAnActivationKey()
        {
            // Starts the server through the menu's server dialog on the default port.
            using var session = new OnlineSession(player, throughServerButton: true);
            ServerCheckerManager.IsServerCheckEnabled = true;
            // A stored login makes the check go on to the password step, where the refusal is
            // expected.
            PlayerStoringInfoHelper.TryStorePlayerLogin(Camille, "secret");
            try
            {
                player.OnMain(() => ServerCheckerManager.CheckServerAvailability(Object.FindFirstObjectByType<MenuUiManager>()));
                Wait(() => session.MenuShows("Le jeton est invalide"), "the refused login");
                // The refused login leaves the connector without a client.
                Assert.Null(ConnectorManager.Connector.OnlineClient);
            }
            finally
            {
                // Both settings are restored even if the test fails, since the collection's later
                // tests share the same player.
                ServerCheckerManager.IsServerCheckEnabled = false;
                PlayerStoringInfoHelper.ResetLoginInfo();
            }
        }
    }
}
