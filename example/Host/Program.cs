// The start: plays the Unity player's part. It registers the scenes with their root managers,
// loads the boot scene, runs the player loop at about 60 frames a second and reads typed
// commands on stdin (show, click, type, key, wait, quit), each run on the main thread between
// two frames. No game logic lives here.
using System;
using System.Linq;
using System.Threading;
using AdvancedInputFieldPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Program
    {
        public const string BootScene = "BootScene";

        /// <summary>What each scene holds: the root types its code finds by field, locator or FindFirstObjectByType.</summary>
        public static void RegisterScenes()
        {
            Player.RegisterScene(BootScene, typeof(Init.Loader));
            Player.RegisterScene("MainMenuScene",
                typeof(Managers.MainMenu.MainMenuManager), typeof(Managers.UiManager.MenuUiManager), typeof(Modal.ModalsManager),
                typeof(UiUtils.CanvasManager), typeof(Managers.SceneTransitionManager), typeof(Managers.ToastManager),
                typeof(Managers.Game.AudioManager), typeof(UiUtils.OverlayMessage), typeof(UiUtils.RightMenuPanel), typeof(UnityEngine.EventSystems.EventSystem));
            Player.RegisterScene("GameScene",
                typeof(Managers.UiManager.GameUiManager), typeof(Managers.Menus.MenusManager), typeof(Modal.ModalsManager),
                typeof(UiUtils.CanvasManager), typeof(Managers.SceneTransitionManager), typeof(Managers.ToastManager),
                typeof(Managers.Game.AudioManager), typeof(UiUtils.OverlayMessage), typeof(UiUtils.RightMenuPanel), typeof(UnityEngine.EventSystems.EventSystem));
        }

        public static int Main(string[] args)
        {
            // The server, each connection and each bot hold a pool thread, as Unity's larger pool allows.
            ThreadPool.SetMinThreads(64, 64);
            RegisterScenes();
            Player.Start(BootScene);
            new Thread(ReadCommands) { IsBackground = true, Name = "stdin" }.Start();
            Player.Run(60);
            return 0;
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                var parts = line.Split(' ', 2);
                if (parts[0] == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(parts.ElementAtOrDefault(1) ?? "1", System.Globalization.CultureInfo.InvariantCulture)));
                    continue;
                }
                using var done = new ManualResetEventSlim();
                Player.Post(() =>
                {
                    try
                    {
                        Execute(parts[0], parts.ElementAtOrDefault(1) ?? "");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                while (!done.Wait(100) && !Player.HasQuit)
                {
                }
            }
            Player.Exit();
        }

        public static void Execute(string command, string argument)
        {
            switch (command)
            {
                case "show":
                    Show();
                    break;
                case "click":
                    Click(argument);
                    break;
                case "type":
                    var split = argument.Split(' ', 2);
                    TypeText(split[0], split.ElementAtOrDefault(1) ?? "");
                    break;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(argument, true));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("? commands: show | click <name|Type.Method> | type <name> <text> | key <KeyCode> | wait <seconds> | quit");
                    break;
            }
        }

        private static GameObject[] Active() => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(t => t.gameObject).ToArray();

        private static void Show()
        {
            foreach (var go in Active())
            {
                string kind = null, text = null;
                if (go.TryGetComponent<Button>(out _)) (kind, text) = ("button", go.GetComponentsInChildren<TMP_Text>().FirstOrDefault()?.text);
                else if (go.TryGetComponent<Toggle>(out var toggle)) (kind, text) = ("toggle " + (toggle.isOn ? "on" : "off"), go.GetComponentsInChildren<TMP_Text>().FirstOrDefault()?.text);
                else if (go.TryGetComponent<AdvancedInputField>(out var field)) (kind, text) = ("input", field.Text);
                else if (go.TryGetComponent<TMP_Text>(out var label) && !string.IsNullOrEmpty(label.text)) (kind, text) = ("text", label.text);
                if (kind != null) Console.WriteLine($"  {go.name} [{kind}] {text}");
            }
        }

        private static void Click(string name)
        {
            var go = Active().LastOrDefault(o => o.name == name);
            if (go != null)
            {
                if (go.TryGetComponent<Button>(out var button))
                {
                    if (button.interactable) button.onClick.Invoke();
                    else Console.WriteLine($"! {name} is not interactable");
                }
                else if (go.TryGetComponent<Toggle>(out var toggle)) toggle.isOn = !toggle.isOn;
                else foreach (var handler in go.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>())
                {
                    handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                }
                return;
            }
            var dot = name.LastIndexOf('.');
            var target = dot < 0 ? null : Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
                .FirstOrDefault(b => b.GetType().Name == name.Substring(0, dot) && b.GetType().GetMethod(name.Substring(dot + 1), Type.EmptyTypes) != null);
            if (target == null)
            {
                Console.WriteLine($"! nothing active named {name}");
                return;
            }
            target.GetType().GetMethod(name.Substring(dot + 1), Type.EmptyTypes).Invoke(target, null);
        }

        private static void TypeText(string name, string text)
        {
            var go = Active().LastOrDefault(o => o.name == name);
            if (go != null && go.TryGetComponent<AdvancedInputField>(out var field)) field.Text = text;
            else Console.WriteLine($"! no input named {name}");
        }
    }
}
