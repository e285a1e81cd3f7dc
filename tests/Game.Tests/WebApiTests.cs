using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Board;
using ClientServer;
using Managers.UiManager;
using Microsoft.Data.Sqlite;
using Modal;
using Newtonsoft.Json;
using Security;
using ServerBackup;
using Tools;
using UnityEngine;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The web API stand-in on a free loopback port, with GAME_API_BASE_URL pointing at it, until disposed.</summary>
    public sealed class WebApiStandIn : IDisposable
    {
        private readonly WebApi.Server server;

        /// <summary>A new stand-in, or one started again on the record an earlier one kept in the folder.</summary>
        public WebApiStandIn(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "webapi-" + Guid.NewGuid().ToString("N"));
            server = new WebApi.Server(Folder);
            // The port is chosen before Start, so the URL set below names the port the server
            // actually listens on.
            var port = TestEnvironment.FreePort();
            server.Start(port);
            Environment.SetEnvironmentVariable("GAME_API_BASE_URL", $"http://127.0.0.1:{port}/");
        }

        /// <summary>Its data folder: state.json, and the files it publishes.</summary>
        public string Folder { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GAME_API_BASE_URL", TestEnvironment.NoWebApi);
            server.Stop();
        }
    }

    /// <summary>
    /// The xUnit collection makes these tests share PlayerFixture with the other "Player" classes
    /// and run one at a time, which matters because they share one player, its dialogs and a
    /// process-wide environment variable.
    /// </summary>
    [Collection("Player")]
    public class WebApiTests : IDisposable
    {
        private readonly PlayerFixture player;
        /// <summary>
        /// Built for each test before the constructor body runs, so GAME_API_BASE_URL already
        /// points here while the constructor waits for the menu.
        /// </summary>
        private readonly WebApiStandIn api = new WebApiStandIn();
        private readonly HashSet<ButtonsModal> earlierDialogs;

        public WebApiTests(PlayerFixture player)
        {
            this.player = player;
            // The menu manager must exist before any test calls it or opens dialogs through it;
            // the constructor fails if it has not appeared within the given limit.
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<MenuUiManager>() != null, 20));
            // Snapshot taken on the main thread, because Unity object lookups must run there.
            earlierDialogs = player.OnMain(() => Object.FindObjectsByType<ButtonsModal>(FindObjectsSortMode.None).ToHashSet());
        }

        /// <summary>
        /// Evaluated again on each read, so it sees dialogs opened after the snapshot; callers run
        /// it on the main thread.
        /// </summary>
        private IEnumerable<ButtonsModal> NewDialogs => Object.FindObjectsByType<ButtonsModal>(FindObjectsSortMode.None).Where(m => !earlierDialogs.Contains(m));

        /// <summary>Closes the dialogs the test opened, and stops the stand-in.</summary>
        public void Dispose()
        {
            // ToList copies the set before Dismiss runs, so dismissing cannot change the sequence
            // being walked.
            player.OnMain(() => NewDialogs.ToList().ForEach(m => m.Dismiss()));
            api.Dispose();
        }

        /// <summary>Waits for a dialog opened by the test whose message holds the text.</summary>
        private bool Shows(string text) => player.WaitUntil(() => NewDialogs.Any(m => m.contentText?.text?.Replace('\u00A0', ' ').Contains(text) == true), 15);

        /// <summary>Records a match as the game server does when one starts (ServerBackupCreateGame).</summary>
        private static CreateMatchResponse RecordMatch(bool ranked, string playerId1, string playerId2)
        {
            var settings = ServerBackupCreateGame.GetMatchSettings("Salon", new ClassicSettings(true, false, true, -10, true, -5, false, ranked, false),
                new ClassicTimeSettings(120, true));
            var pull = BaseLettersPull.GetBase;
            // The first 14 letters of the base pull go to the hands below, so the game's pull
            // starts after them (Skip(14)).
            var game = ServerBackupCreateGame.GetGameSettings(false, GameSettings.DefaultValue, 9, pull, pull.Skip(14));
            var players = new List<PlayerInfoBackupJson>
            {
                PlayerInfoBackupJson.NewInstance(playerId1, "FFFF0000", new string(pull.Take(7).ToArray())),
                PlayerInfoBackupJson.NewInstance(playerId2, "FF0000FF", new string(pull.Skip(7).Take(7).ToArray()))
            };
            // Blocks on Result, so the match is stored before the caller continues.
            return ServerBackupTool.CreateGame(ServerBackupCreateGame.ACTION, JsonConvert.SerializeObject(settings), JsonConvert.SerializeObject(game),
                JsonConvert.SerializeObject(players), ranked, playerId1, playerId2, true).Result;
        }

        [Fact]
        public void VersionCheckOffersOnlyANewerBuild()
        {
            var installer = Path.Combine(api.Folder, "classijeu_macos_2.9_7.pkg");
            File.WriteAllText(installer, "installeur");
            player.OnMain(() => Object.FindFirstObjectByType<MenuUiManager>().CheckForNewAppVersion(true));
            Assert.True(Shows("La version 2.9 (build 7)"));

            // With the installer gone, the same check must report that the player is up to date.
            File.Delete(installer);
            player.OnMain(() => Object.FindFirstObjectByType<MenuUiManager>().CheckForNewAppVersion(true));
            Assert.True(Shows("Vous avez la dernière version de ClassiJeu."));
        }

        [Fact]
        public void LicensedPlayersDatabaseIsReplacedByTheNewerPublishedOne()
        {
            // The success callback counts runs and the failure callback stores the error, or "?"
            // when the error is null, so a failure always stops the wait below.
            var checks = 0;
            string failure = null;
            void Check() => player.OnMain(() => TryAutoUpdateLicenciesDatabaseTask.Execute(() => checks++, error => failure = error ?? "?"));

            // Removes this saved key before the first check.
            PlayerPrefsTool.DeleteKeys(new[] { "last_licencies_db_check_date_key" });
            Check();
            // Waits for either outcome, then fails if the outcome was an error.
            Assert.True(TestEnvironment.WaitUntil(() => checks == 1 || failure != null, 15));
            Assert.Null(failure);
            Assert.NotNull(Managers.MainMenu.MainMenuManager.LastLicenciesDbUpdateStr);

            // The site publishes the list with one more player.
            var published = Path.Combine(api.Folder, "licencies.db");
            // The published copy starts from the player's current file, so the only difference is
            // the row added below.
            File.Copy(FileTool.LicensedPlayersEditableFilePath, published);
            // Pooling=False makes disposal close the SQLite file, so it is released before the
            // second check reads the published copy.
            using (var connection = new SqliteConnection($"Data Source={published};Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "INSERT INTO licencies VALUES('Léa', 'Martin', '9900001', 'MARTIN Léa', 'N', 'S', 'BE', 'Club', 'BEL', 999)";
                command.ExecuteNonQuery();
            }
            Check();
            Assert.True(TestEnvironment.WaitUntil(() => checks == 2 || failure != null, 15));
            Assert.Null(failure);
            // The editable file must now match the published one byte for byte.
            Assert.Equal(File.ReadAllBytes(published), File.ReadAllBytes(FileTool.LicensedPlayersEditableFilePath));
        }

        [Fact]
        public void PastMatchesListHoldsTheMatchesTheServerRecorded()
        {
            // Only the first match includes player 1000002; the second has other players and its
            // result is not checked.
            Assert.Null(RecordMatch(false, "1000001", "1000002").ErrorMessage);
            RecordMatch(false, "1000003", "1000004");

            player.OnMain(() => ServerBackupMatchesListTask.Execute("1000002"));
            // Listing for 1000002 must therefore count exactly one match.
            Assert.True(Shows("1 match"));
        }

        [Fact]
        public void ServerBackupKeepsAMatchThroughItsRoundsToItsRankedEnd()
        {
            var created = RecordMatch(true, "1000001", "1000002");
            Assert.Null(created.ErrorMessage);
            var id = created.MatchId;
            var word = new OnlineWord("CHAT", new SquareMove(7, 7, Direction.HORIZONTAL), 20, new List<int>(), false);
            // Records CHAT played at 7,7 across for 20 points, with "EIR" as the remaining
            // letters.
            Assert.Null(ServerBackupTool.RecordRound("enreg_coup", id, null, 0, 1, word, "", "", "", 15000, "EIR", false, true).Result);
            // The draw adds "ABCD" to the hand, so the stored hand should read "EIR" + "ABCD" =
            // "EIRABCD".
            Assert.Null(ServerBackupTool.NextRound("pioche", id, 1, 0, "ABCD", "XYZ", true).Result);
            Assert.Null(ServerBackupTool.MatchAdjourned(id, true).Result);

            var retrieved = (RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson>)ServerBackupTool
                .GetMatch<MatchSettingsBackupJson, ClassicSettings>(id, false).Result.second;
            Assert.Equal(MatchState.ADJOURNED, retrieved.State);
            Assert.Equal("CHAT", retrieved.GameSettingsBackup.Rounds[1].Word);
            // Checks the hand after the draw, the player index 1 and the round number 2 in one
            // comparison.
            Assert.Equal(new object[] { "EIRABCD", 1, 2 }, new object[] { retrieved.Players[0].HandLetters, retrieved.GameContext.PlayerIndex, retrieved.GameContext.RoundNum });

            // A ranked match must also be accepted at its end.
            Assert.Null(ServerBackupTool.EndGame(id, false, true, "1000001", "1000002", true).Result.ErrorMessage);
        }

        [Fact]
        public void AccountCreationMailsTheIdentifierAgainOnRequest()
        {
            player.OnMain(() => AccountServerTask.RunCreateAccountTask(Civility.MME, "Dupré", "Élise", Country.Belgique, "elise@example.org", "secret1"));
            // The login dialog appearing is the sign that creation succeeded.
            Assert.True(player.WaitUntil(() => NewDialogs.OfType<AccountLoginModal>().Any(), 15));

            player.OnMain(() => AccountServerTask.RunSendVerificationEmailTask("elise@example.org"));
            Assert.True(Shows("Un email vient d'être envoyé à l'adresse"));
            // Creating again with the same address and another password must be refused.
            player.OnMain(() => AccountServerTask.RunCreateAccountTask(Civility.MME, "Dupré", "Élise", Country.Belgique, "elise@example.org", "secret2"));
            Assert.True(Shows("Un compte existe déjà avec cette adresse email."));
        }

        [Fact]
        public void LoggingInNeedsTheRightPasswordAndLoggingOutEndsTheSession()
        {
            player.OnMain(() => AccountServerTask.RunCreateAccountTask(Civility.M, "Durand", "Paul", Country.Belgique, "paul@example.org", "secret1"));
            Assert.True(player.WaitUntil(() => NewDialogs.OfType<AccountLoginModal>().Any(), 15));
            // Held across the steps, so every later check reads the same connector.
            var connector = ConnectorManager.Connector;

            player.OnMain(() => AccountServerTask.RunLogInAsNotLicencieTask("pdurand", "faux", false));
            Assert.True(Shows("Mot de passe incorrect."));
            // A wrong password must leave the player not identified.
            Assert.False(connector.IsNotLicencieIdentified);

            player.OnMain(() => AccountServerTask.RunLogInAsNotLicencieTask("pdurand", "secret1", false));
            Assert.True(player.WaitUntil(() => connector.IsNotLicencieIdentified, 15));
            // A newly created account is identified but not subscribed.
            Assert.False(connector.IsNotLicencieSubscribed);

            player.OnMain(() => AccountServerTask.RunLogOutTask("pdurand", false, false));
            // Logging out must clear both kinds of identification.
            Assert.True(player.WaitUntil(() => !connector.IsLicencieOrNotLicencieIdentified, 15));
        }

        [Fact]
        public void PasswordResetIsMailedToKnownAddressesOnly()
        {
            player.OnMain(() => AccountServerTask.RunCreateAccountTask(Civility.M, "Petit", "Marc", Country.Belgique, "marc@example.org", "secret1"));
            Assert.True(player.WaitUntil(() => NewDialogs.OfType<AccountLoginModal>().Any(), 15));

            // Only the address created above is known, so only this request should report a mailed
            // reset link.
            player.OnMain(() => AccountServerTask.RunReinitPasswordTask("marc@example.org"));
            Assert.True(Shows("ainsi qu'un lien pour réinitialiser votre mot de passe"));

            player.OnMain(() => AccountServerTask.RunReinitPasswordTask("personne@example.org"));
            Assert.True(Shows("Aucun compte n'est associé à cette adresse email."));
        }

        [Fact]
        public void FreeGameCounterComesBackFromTheServerAfterAReinstall()
        {
            // The saved value is put back at the end, so later tests see the counter as it was.
            var counter = SecurityTool.FreeGameToPlayNum;
            // What RunNewFreeGameStartedTask sends once the fourth free game starts.
            Assert.Null(AccountServerTool.NewFreeGameStarted(4).Result.first);
            // A low local value stands for a reinstall; the test expects 5 back from the server
            // after it recorded 4.
            SecurityTool.FreeGameToPlayNum = 1;
            player.OnMain(AccountServerTask.RunGetFreeGamesPlayerNumberTask);
            Assert.True(TestEnvironment.WaitUntil(() => SecurityTool.FreeGameToPlayNum == 5, 15));
            SecurityTool.FreeGameToPlayNum = counter;
        }

        [Fact]
        public void KeysAreNeitherActivatedNorExtendedNorDeactivated()
        {
            // Kept to prove the failed activation leaves the stored token untouched.
            var jwt = FileTool.Get().GetStoredJwt();
            var activated = false;
            player.OnMain(() => ActivateKeyTask.Execute("abcd-efgh-ijkl", key => activated = true));
            Assert.True(Shows("Échec de l'activation de la clé.\nCe serveur n'active, ne prolonge ni ne désactive aucune clé."));
            Assert.False(activated);
            Assert.Equal(jwt, FileTool.Get().GetStoredJwt());

            string extension = null;
            // The error string is the only signal of the outcome, so the wait ends when it is set.
            player.OnMain(() => ExtendActivationKeyTask.Execute("1000001", "jti", (error, isTester) => extension = error));
            Assert.True(TestEnvironment.WaitUntil(() => extension != null, 15));
            Assert.StartsWith("La date d'expiration n'a pas pu être repoussée.", extension);

            // No valid token is stored, so the code refuses before asking the site.
            string license = null, clubCode = null, jti = null;
            var type = -1;
            // The ref arguments start empty; the returned reason is the message the deactivation
            // is expected to show.
            var reason = SecurityTool.Get().CheckProtection(ref license, ref clubCode, ref jti, ref type);
            player.OnMain(DeactivateKeyTask.Execute);
            Assert.True(Shows(reason));
        }
    }
}
