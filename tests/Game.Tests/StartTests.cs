using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start as a person runs it: the Host from the boot scene to MainMenuManager.Start, driven by typed commands.</summary>
    public class StartTests
    {
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>The Host on the data folder; with a home folder, HOME is that folder and its bin/ comes first on PATH.</summary>
        private static (int exitCode, string output) RunHost(string dataFolder, string home, params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.Environment["GAME_DATA_DIR"] = dataFolder;
            if (home != null)
            {
                info.Environment["HOME"] = home;
                info.Environment["PATH"] = Path.Combine(home, "bin") + ":" + info.Environment["PATH"];
            }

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
        public void WithNoKeyOnlyTheTrialIsReachableAndTheSavedTrialOpensTheMenu()
        {
            // A short key keeps the key dialog up; what it covers, and static methods, are out of the Host's reach, but the trial.
            var data = NewFolder();
            var (exitCode, output) = RunHost(data, null, "wait 4", "show",
                "type keyArea1InputField ABCD", "click positiveButton",
                "click MainMenuManager.TrainingButtonClicked", "click MenuUiManager.SetNotFreePlayerAnymore",
                "click MenuUiManager.PlayFreelyButtonClicked", "show",
                "quit", "wait 1", "click positiveButton", "wait 2");

            Assert.Contains("Protection KO [error = Aucune clé n'est activée.", output);
            Assert.Matches(@"contentText(#\d+)? \[text\] Aucune clé n'est activée. Veuillez saisir votre clé d'activation.", output);
            Assert.Contains("La clé d'activation doit avoir 16 caractères", output);
            Assert.Contains("! covered by ActivationKeyModal: Protection de ClassiJeu", output);
            Assert.Contains("! nothing active named MenuUiManager.SetNotFreePlayerAnymore", output);
            Assert.Matches(@"titleText#\d+ \[text\] Tester gratuitement", output);
            Assert.Equal(0, exitCode);

            // Started again, the saved trial opens the menu without the key dialog (the first click closes
            // "ClassiJeu semble déjà ouvert" when other dotnet processes run).
            (exitCode, output) = RunHost(data, null, "wait 4", "click positiveButton",
                "click MainMenuManager.AboutButtonClicked", "click AboutModal.WebsiteButtonClicked", "click AboutModal.MailButtonClicked",
                "quit", "wait 1", "show", "click positiveButton", "wait 2");

            Assert.DoesNotContain("Protection KO", output);
            Assert.Contains("OpenURL: https://www.renneto.example/logiciels.php", output);
            Assert.Contains("OpenURL: mailto:duplitop@renneto.example", output);
            Assert.Matches(@"contentText(#\d+)? \[text\] Voulez-vous quitter", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void NewVersionIsDownloadedIntoTheHomeDownloadsFolderAndOpened()
        {
            // The version check answers after the key dialog is up, so its dialog comes on top. The installer
            // is opened through the shell, which is xdg-open here: a script that records what it opens.
            var home = NewFolder();
            var opener = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "bin")).FullName, "xdg-open");
            File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" > \"{home}/opened\"\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            using var api = new WebApiStandIn();
            File.WriteAllText(Path.Combine(api.Folder, "classijeu_macos_1.1_7.pkg"), "installer");

            var (exitCode, output) = RunHost(NewFolder(), home, "wait 5", "show", "click positiveButton", "wait 3", "show", "click positiveButton", "wait 2");

            Assert.Contains("La version 1.1 (build 7)", output);
            var installer = Path.Combine(home, "Downloads", "Installeur ClassiJeu v1_1.pkg");
            Assert.Equal("installer", File.ReadAllText(installer));
            Assert.Equal(installer, File.ReadAllText(Path.Combine(home, "opened")).Trim());
            Assert.Equal(0, exitCode);
        }
    }
}
