/*
 * Runs the word tools on the shipped data through the same task and dialog classes the menus use,
 * and checks their answers. Before each test InitializeAsync reloads the word graph, because
 * another test in the shared "Player" collection may have loaded a different one. Dialog tests
 * open a modal through its menu handler on the main thread, type into it, read its text and
 * dismiss it in a finally block. Task tests go through Answer, which passes a callback and waits
 * until the task hands back a non-null result. The last test puts the shipped licensed-players
 * file back, since a web API test may have replaced it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dawg;
using Definitions;
using Managers.MainMenu;
using Modal;
using Tools;
using UnityEngine;
using Utils;
using Xunit;

namespace Game.Tests
{
    /// <summary>The word tools on the shipped data (src/StreamingAssets), through the classes the dialogs use.</summary>
    [Collection("Player")]
    public class WordToolsTests : IAsyncLifetime
    {
        private readonly PlayerFixture player;

        public WordToolsTests(PlayerFixture player) => this.player = player;

        // Another test may have loaded a graph of its own: the start's own load brings the shipped one back.
        public async Task InitializeAsync() => Assert.Null(await WordsList.LoadDawgAsync());

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Strips rich-text tags such as &lt;b&gt; so only visible text is compared; null becomes
        /// "".
        /// </summary>
        private static string Plain(string text) => Regex.Replace(text ?? "", "<[^>]*>", "");

        /// <summary>
        /// Includes inactive children (the true argument), skips empty texts and joins the rest
        /// with single spaces, so a layout's lines compare as one string such as "CHINE NICHE".
        /// </summary>
        private static string Texts(GameObject layout) => string.Join(" ", layout.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => Plain(t.text)).Where(t => t.Length > 0));

        private T Open<T>(Action click) where T : ButtonsModal => player.OnMain(() =>
        {
            click();
            // Last throws if no displayed modal of type T exists, so a click that opens nothing
            // fails the test here.
            return UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Last(m => m.IsDisplayed);
        });

        /// <summary>Runs a word task and waits for the answer it hands back on the main thread.</summary>
        private static T Answer<T>(Action<Action<T>> execute) where T : class
        {
            T result = null;
            // The result is set from the callback, and WaitUntil polls it; a task that answers
            // null is treated as no answer, and the wait fails.
            execute(r => result = r);
            Assert.True(TestEnvironment.WaitUntil(() => result != null));
            return result;
        }

        [Fact]
        public async Task StartLoadsReferenceDataWithoutDictionaryError()
        {
            // The word definitions must be ready before the young-vocabulary file is loaded and
            // the dialogs are checked.
            Assert.True(player.WaitUntil(WordsDefinitions.CanRetrieveAssetsDef, 20));
            Assert.True(await YoungVoc.TryLoadYoungVocFile());
            // A displayed dialog with that title would mean the start hit a dictionary error.
            Assert.DoesNotContain(player.OnMain(() => UnityEngine.Object.FindObjectsByType<ButtonsModal>(FindObjectsSortMode.None)
                .Where(m => m.IsDisplayed).Select(m => m.titleText.text).ToList()), title => title == "Chargement du dictionnaire");
        }

        [Fact]
        public void CheckWordDialogAnswersListedUnlistedAndEmptyEntries()
        {
            Assert.True(player.WaitUntil(() => WordsDefinitions.CanRetrieveAssetsDef(), 20));
            var modal = Open<CheckWordModal>(MainMenuManager.CheckWordButtonClicked);
            try
            {
                // Setting the input text is enough to trigger the lookups, so each result is
                // awaited rather than read at once.
                player.OnMain(() => modal.inputField.Text = "chien");
                Assert.True(player.WaitUntil(() => Plain(modal.definitionText.text).Contains("Animal domestique qui aboie")));
                Assert.Contains("CHIEN, ENNE n.m.", Plain(modal.definitionText.text));
                Assert.True(player.WaitUntil(() => Texts(modal.anagramsLinesLayout) == "CHINE NICHE"));
                // StartsWith is used because the +1 layout may list more lines after the +S line.
                Assert.True(player.WaitUntil(() => Texts(modal.anagramsPlusOneLinesLayout).StartsWith("+S CHIENS")));

                player.OnMain(() => modal.inputField.Text = "CHIENX");
                // An unlisted word is answered at once, so it is read without waiting; its
                // definition text is also hidden.
                Assert.Equal("Mot invalide", player.OnMain(() => Plain(modal.definitionText.text)));
                Assert.False(player.OnMain(() => modal.definitionText.gameObject.activeSelf));

                // An empty entry clears the word and leaves only the placeholder messages.
                player.OnMain(() => modal.inputField.Text = "");
                Assert.Equal("Aucune anagramme", player.OnMain(() => Texts(modal.anagramsLinesLayout)));
                Assert.Equal("Aucun suffixe", player.OnMain(() => Texts(modal.backExtensionsLinesLayout)));
            }
            finally
            {
                // Runs even when an assertion fails, so the modal does not stay open for the next
                // test.
                player.OnMain(modal.Dismiss);
            }
        }

        [Fact]
        public void VerifyWordDialogAnswersValidInvalidAndEmptyWords()
        {
            var modal = Open<VerifyWordModal>(MainMenuManager.VerifyWordButtonClicked);
            // Each verification sets the word and presses Enter twice on the main thread, then
            // reads the bottom message.
            string Verify(string word) => player.OnMain(() =>
            {
                modal.inputField.Text = word;
                modal.KeyPressed(KeyPressedType.Enter);
                modal.KeyPressed(KeyPressedType.Enter);
                return modal.bottomText.text;
            });
            try
            {
                Assert.Equal("Le mot CHANTERONS est VALIDE\n\nLa personne qui a contesté reçoit une pénalité de 5 points", Verify("chanterons"));
                Assert.Equal("Le mot CHIENX est INVALIDE\n\nLa personne contestée reprend le mot qu'elle a posé sur la grille", Verify("CHIENX"));
                // An empty word gives a message other than valid or invalid; only its start is
                // fixed here.
                Assert.StartsWith("La personne dont le mot est contesté", Verify(""));
            }
            finally
            {
                player.OnMain(modal.Dismiss);
            }
        }

        [Fact]
        public void AnagramsMinusOneLetterAndWithAJoker()
        {
            // The answer is keyed by the removed letter: taking S from CHIENS leaves CHIEN, CHINE
            // and NICHE, sorted here because their order is not fixed.
            var minusOne = Answer<Dictionary<char, List<Pair<string, List<int>>>>>(end => new RetrieveAnagramsMinusOneTask().Execute(null, end, "CHIENS"));
            Assert.Equal(new[] { "CHIEN", "CHINE", "NICHE" }, minusOne['S'].Select(p => p.first).OrderBy(w => w));

            // The space stands for a joker; in "CHI N" it sits at index 3, and CHIEN puts E there,
            // so its joker positions are [3].
            var withJoker = Answer<List<Pair<string, List<int>>>>(end => new RetrieveAnagramsTask().Execute(null, end, "CHI N"));
            Assert.Contains(withJoker, p => p.first == "CHIEN" && p.second.SequenceEqual(new[] { 3 }));
        }

        [Fact]
        public void ExtensionsFrontAndBackByAddedLettersNumber()
        {
            // Keyed by how many letters were added: ACHAT adds one letter in front, and nothing
            // else is found.
            var front = Answer<Dictionary<int, List<string>>>(end => new RetrieveExtensionsTask().Execute(null, end, "CHAT", true));
            Assert.Equal(new[] { "ACHAT" }, front[1]);
            Assert.Single(front);
            // Adding letters at the back gives CHATS with 1, CHATTE with 2 and CHATTES with 3.
            var back = Answer<Dictionary<int, List<string>>>(end => new RetrieveExtensionsTask().Execute(null, end, "CHAT", false));
            Assert.Equal(new[] { "CHATS" }, back[1]);
            Assert.Equal(new[] { "CHATTE" }, back[2]);
            Assert.Equal(new[] { "CHATTES" }, back[3]);
        }

        [Fact]
        public async Task DefinitionsShowSensesVerbModelAndNothingForUndefinedWords()
        {
            Assert.True(await WordsDefinitions.LoadAssetsDataAsync());
            // CHANTONS is answered with the senses of its infinitive CHANTER, compared as the
            // exact stored string, markup and indentation included.
            var verb = Answer<string>(end => new RetrieveDefinitionTask().Execute("CHANTONS", (word, definition) => end(definition)));
            Assert.Equal("//•// //CHANTER//\n        //1.// &&v. [cj. aimer]&& Faire entendre avec la voix une suite de sons musicaux."
                         + "\n        //2.// &&v. [cj. aimer]&& Célébrer quelqu'un ou quelque chose dans un poème.", verb);
            Assert.Contains("//PETIT, E// &&adj.&&", Answer<string>(end => new RetrieveDefinitionTask().Execute("PETITES", (word, definition) => end(definition))));
            // A listed word with no definition (its prefix is not in id_lines, or the key file lacks it) shows nothing.
            Assert.Equal("", Answer<string>(end => new RetrieveDefinitionTask().Execute("TABLE", (word, definition) => end(definition))));
            // CHATTE is listed (it comes back as an extension above) yet also yields an empty
            // definition.
            Assert.Equal("", Answer<string>(end => new RetrieveDefinitionTask().Execute("CHATTE", (word, definition) => end(definition))));
        }

        [Fact]
        public async Task YoungVocabularyFiltersWordsByLevel()
        {
            Assert.True(await YoungVoc.TryLoadYoungVocFile());
            // CHANTER is outside the child level but inside the teenager level, so the levels
            // differ on it.
            Assert.True(YoungVoc.IsIncludedInWordLevel("CHAT", VocLevel.CHILD));
            Assert.False(YoungVoc.IsIncludedInWordLevel("CHANTER", VocLevel.CHILD));
            Assert.True(YoungVoc.IsIncludedInWordLevel("CHANTER", VocLevel.TEENAGER));
            Assert.False(YoungVoc.IsIncludedInWordLevel("TABLE", VocLevel.TEENAGER));
            // Only CHATS is a one-letter back extension at the child level, and the teenager level
            // keeps no two-letter back extension.
            Assert.Equal(new[] { "CHATS" }, WordsList.GetPossibleWordsBackExtended("CHAT", 1, 9, VocLevel.CHILD));
            Assert.Empty(WordsList.GetPossibleWordsBackExtended("CHAT", 2, 9, VocLevel.TEENAGER));
        }

        [Fact]
        public async Task LicensedPlayersAreFoundOnlyInSeason()
        {
            // The editable copy only appears once the start has created it.
            Assert.True(player.WaitUntil(() => File.Exists(FileTool.LicensedPlayersEditableFilePath), 20));
            // A test of the database update may have replaced the file: the shipped one is put back, as at first start.
            File.Copy(FileTool.StreamingAssetsDatabaseFilePath, FileTool.LicensedPlayersEditableFilePath, true);
            // Clears the cache so the lookups below read the restored file, not rows read before
            // the copy.
            DatabaseTool.ResetLicensedPlayersCache();
            Assert.Equal("Berthier", DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase("2600001").LastName);
            // The default lookup rejects 2600005, while passing false returns that player.
            Assert.Null(DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase("2600005"));
            Assert.Equal("Dufresne", DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase("2600005", false).LastName);
            Assert.Equal("Wauters", DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase("3700006").LastName);
            Assert.Null(DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase("9999999"));
            // A blank identifier finds no one.
            Assert.Null(DatabaseTool.GetCurrentlyLicensedPlayerFromLicenciesDatabase(" "));
            var list = await DatabaseTool.PreloadLicensedPlayersListAsync();
            // The preloaded list holds five players, ordered by last name.
            Assert.Equal(new[] { "Berthier", "Marchand", "Perrin", "Roussel", "Wauters" }, list.Select(p => p.LastName));
        }
    }
}
