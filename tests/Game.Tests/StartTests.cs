using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start as a person runs it: the Host from the boot scene to MainMenuManager.Start, driven by typed commands.</summary>
    public class StartTests
    {
        private static (int exitCode, string output) RunHost(params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.Environment["GAME_DATA_DIR"] = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            using var host = Process.Start(info);
            var output = host.StandardOutput.ReadToEndAsync();
            foreach (var command in commands) host.StandardInput.WriteLine(command);
            if (!host.WaitForExit(60000))
            {
                host.Kill(true);
                return (-1, output.Result);
            }
            return (host.ExitCode, output.Result);
        }

        [Fact]
        public void StartShowsTheMenuAndTheActivationDialogAndAnswersItsButtons()
        {
            var (exitCode, output) = RunHost("wait 4", "show",
                "type keyArea1InputField ABCD", "click positiveButton", "show",
                "click MenuUiManager.PlayFreelyButtonClicked", "show",
                "click MainMenuManager.AboutButtonClicked", "click AboutModal.WebsiteButtonClicked", "click AboutModal.MailButtonClicked",
                "quit", "wait 1", "show", "click positiveButton", "wait 2");

            Assert.Contains("Protection KO [error = Aucune clé n'est activée.", output);
            Assert.Contains("contentText [text] Aucune clé n'est activée. Veuillez saisir votre clé d'activation.", output);
            Assert.Contains("La clé d'activation doit avoir 16 caractères", output);
            Assert.Contains("titleText [text] Tester gratuitement", output);
            Assert.Contains("OpenURL: https://www.renneto.example/logiciels.php", output);
            Assert.Contains("OpenURL: mailto:duplitop@renneto.example", output);
            Assert.Contains("contentText [text] Voulez-vous quitter", output);
            Assert.Equal(0, exitCode);
        }
    }
}
