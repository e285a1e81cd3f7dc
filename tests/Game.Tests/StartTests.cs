using System;
using System.IO;
using System.Linq;
using Managers.MainMenu;
using Managers.UiManager;
using Modal;
using UiUtils;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The start as the Host runs it: boot scene, Init.Loader, MainMenuScene and MainMenuManager.Start.</summary>
    [Collection("Player")]
    public class StartTests
    {
        private readonly PlayerFixture player;

        public StartTests(PlayerFixture player) => this.player = player;

        private T Find<T>() where T : Object => player.OnMain(() => Object.FindObjectsByType<T>(FindObjectsSortMode.None).LastOrDefault());

        private string[] Texts() => player.OnMain(() => Object.FindObjectsByType<TMPro.TMP_Text>(FindObjectsSortMode.None).Select(t => t.text).ToArray());

        [Fact]
        public void StartShowsTheMenuAndTheActivationDialogThenTheTrial()
        {
            player.OnMain(() => Tools.SecurityTool.IsFreePlayer = false);
            player.BackToMenu();
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<ActivationKeyModal>() != null, 30), "the activation dialog never showed");
            var modal = Find<ActivationKeyModal>();
            Assert.Equal("Aucune clé n'est activée. Veuillez saisir votre clé d'activation.", player.OnMain(() => modal.contentText.text));
            Assert.NotNull(Find<MainMenuManager>());

            player.OnMain(() =>
            {
                modal.keyArea1InputField.Text = "ABCD";
                modal.positiveButton.onClick.Invoke();
            });
            Assert.Contains("La clé d'activation doit avoir 16 caractères", Texts());

            player.OnMain(() => Find<MenuUiManager>().PlayFreelyButtonClicked());
            Assert.True(player.OnMain(() => Tools.SecurityTool.IsFreePlayer));
            Assert.Contains(Texts(), t => t != null && t.StartsWith("Vous pouvez maintenant jouer") && t.Contains("10 parties gratuites"));
        }

        [Fact]
        public void AboutDialogButtonsOpenTheirPages()
        {
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<MainMenuManager>() != null, 30));
            player.OnMain(() => Find<MainMenuManager>().AboutButtonClicked());
            var about = Find<AboutModal>();
            Assert.NotNull(about);
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                player.OnMain(() =>
                {
                    about.WebsiteButtonClicked();
                    about.MailButtonClicked();
                });
            }
            finally
            {
                Console.SetOut(previous);
            }
            Assert.Contains("OpenURL: https://www.renneto.example/logiciels.php", output.ToString());
            Assert.Contains("OpenURL: mailto:duplitop@renneto.example", output.ToString());
        }

        [Fact]
        public void QuittingAsksFirst()
        {
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<MenuUiManager>() != null, 30));
            player.OnMain(Application.Quit);
            Assert.False(Player.HasQuit);
            Assert.True(player.WaitUntil(() => Object.FindObjectsByType<TMPro.TMP_Text>(FindObjectsSortMode.None).Any(t => t.text != null && t.text.StartsWith("Voulez-vous quitter"))), string.Join("|", Texts()));
        }
    }
}
