// The start: plays the Unity player's part. It registers the scenes with their root managers,
// loads the boot scene, runs the player loop at about 60 frames a second and reads typed
// commands on stdin (show, click, type, key, wait, quit), each run on the main thread between
// two frames. While a dialog is displayed, click and type reach only what is inside the topmost
// one, as on the screen. No game logic lives here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AdvancedInputFieldPlugin;
using Modal;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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
                    Console.WriteLine("? commands: show | click <name[#k]|Type.Method[#k]> | type <name[#k]> <text> | key <KeyCode> | wait <seconds> | quit");
                    break;
            }
        }

        private static GameObject[] Active() => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(t => t.gameObject).ToArray();

        /// <summary>The topmost dialog, found as ModalsManager.KeyPressed finds it: the progress dialog, else the newest displayed one.</summary>
        private static BaseModal TopDialog()
        {
            if (ModalsManager.IsProgressModalDisplayed() && ModalsManager.ProgressModal.isActiveAndEnabled) return ModalsManager.ProgressModal;
            var modals = (List<ButtonsModal>)typeof(ModalsManager).GetProperty("InstantiatedModals", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return modals?.LastOrDefault(m => m.IsDisplayed && m.isActiveAndEnabled);
        }

        /// <summary>What a displayed dialog covers is out of reach: the answer, or null when the object is within reach.</summary>
        private static string Covered(Component target)
        {
            var top = TopDialog();
            if (top == null || target.transform.IsChildOf(top.transform)) return null;
            var title = top is ButtonsModal buttons ? buttons.titleText?.text : ((ProgressModal)top).titleText?.text;
            return $"! covered by {top.GetType().Name}: " + (string.IsNullOrEmpty(title) ? (top as ButtonsModal)?.contentText?.text : title);
        }

        /// <summary>`name` is the last active object of that name, `name#k` the k-th in show's order.</summary>
        private static T Pick<T>(T[] candidates, string name, Func<T, string> nameOf)
        {
            var hash = name.LastIndexOf('#');
            if (hash < 0) return candidates.LastOrDefault(c => nameOf(c) == name);
            return candidates.Where(c => nameOf(c) == name.Substring(0, hash)).ElementAtOrDefault(int.Parse(name.Substring(hash + 1)) - 1);
        }

        private static void Show()
        {
            var active = Active();
            var counts = active.GroupBy(o => o.name).ToDictionary(g => g.Key, g => g.Count());
            var ranks = new Dictionary<string, int>();
            foreach (var go in active)
            {
                ranks[go.name] = ranks.GetValueOrDefault(go.name) + 1;
                string kind = null, text = null;
                if (go.TryGetComponent<Button>(out var button)) (kind, text) = ("button" + (go.GetComponentInParent<CustomPickerButton>() is { } picker && picker.button == button ? (picker.IsChecked ? " on" : " off") : ""),
                    go.GetComponentsInChildren<TMP_Text>().FirstOrDefault()?.text);
                else if (go.TryGetComponent<Toggle>(out var toggle)) (kind, text) = ("toggle " + (toggle.isOn ? "on" : "off"), go.GetComponentsInChildren<TMP_Text>().FirstOrDefault()?.text);
                else if (go.TryGetComponent<AdvancedInputField>(out var field)) (kind, text) = ("input", field.Text);
                else if (go.TryGetComponent<TMP_Dropdown>(out var dropdown)) (kind, text) = ("dropdown", string.Join(" | ", dropdown.options.Select(o => o.text)));
                else if (go.TryGetComponent<TMP_Text>(out var label) && !string.IsNullOrEmpty(label.text)) (kind, text) = ("text", label.text);
                if (kind != null) Console.WriteLine($"  {go.name}{(counts[go.name] > 1 ? "#" + ranks[go.name] : "")} [{kind}] {text}");
            }
        }

        /// <summary>A click as a mouse sends it through the EventSystem: pointer down, pointer up, click (a Button's or Toggle's own action).</summary>
        private static void Click(string name)
        {
            var go = Pick(Active(), name, o => o.name);
            if (go != null)
            {
                var covered = Covered(go.transform);
                if (covered != null)
                {
                    Console.WriteLine(covered);
                    return;
                }
                EndEditElsewhere(go);
                if (go.TryGetComponent<Selectable>(out var selectable) && !selectable.interactable) Console.WriteLine($"! {name} is not interactable");
                var pointer = new PointerEventData(EventSystem.current);
                foreach (var handler in go.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(pointer);
                foreach (var handler in go.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(pointer);
                foreach (var handler in go.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(pointer);
                return;
            }
            var dot = name.LastIndexOf('.');
            var method = name.Split('#')[0].Substring(dot + 1);
            var target = dot < 0 ? null : Pick(Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
                .Where(b => b.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes) != null).ToArray(),
                name.Substring(0, dot) + name.Substring(dot + 1 + method.Length), b => b.GetType().Name);
            if (target == null)
            {
                Console.WriteLine($"! nothing active named {name}");
                return;
            }
            var refused = name == "MenuUiManager.PlayFreelyButtonClicked" && TopDialog() is ActivationKeyModal ? null : Covered(target);
            if (refused != null) Console.WriteLine(refused);
            else
            {
                EndEditElsewhere(target.gameObject);
                target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes).Invoke(target, null);
            }
        }

        /// <summary>A click elsewhere than the input field being typed in ends its edit first, as a focus loss.</summary>
        private static void EndEditElsewhere(GameObject clicked)
        {
            foreach (var field in Object.FindObjectsByType<AdvancedInputField>(FindObjectsSortMode.None).Where(f => f.Selected && f.gameObject != clicked))
                field.ManualDeselect(EndEditReason.USER_DESELECT);
        }

        /// <summary>Types into an input field and leaves it, as a person does, or picks a dropdown's option by its text.</summary>
        private static void TypeText(string name, string text)
        {
            var go = Pick(Active(), name, o => o.name);
            var covered = go == null ? null : Covered(go.transform);
            if (covered != null) Console.WriteLine(covered);
            else if (go != null && go.TryGetComponent<AdvancedInputField>(out var field))
            {
                field.Select();
                field.Text = text;
                field.ManualDeselect(EndEditReason.USER_DESELECT);
            }
            else if (go != null && go.TryGetComponent<TMP_Dropdown>(out var dropdown) && dropdown.options.Any(o => o.text == text)) dropdown.value = dropdown.options.FindIndex(o => o.text == text);
            else Console.WriteLine($"! no input or option named {name} {text}");
        }
    }
}
