/*
 * On mobile, removes the hover look from UI Buttons by giving each one a highlighted color equal
 * to its normal color. It runs after the first scene loads and again on every later scene load,
 * and ApplyToButtonsIn handles hierarchies created at runtime. On desktop every entry point
 * returns without doing anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Tools;

namespace Tools {
public static class MobileButtonHoverDisabler
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Initialize()
    {
        if (!PlatformTool.IsMobile) {
            return;
        }
        ApplyToAllButtons();

        // Also patch any that come in later (scene loads, etc.)
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ApplyToAllButtons();
    }

    static void ApplyToAllButtons()
    {
        // Includes inactive too
        ApplyToButtons(Object.FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None));
    }

    public static void ApplyToButtonsIn(GameObject root)
    {
        if (!PlatformTool.IsMobile) {
            return;
        }
        ApplyToButtons(root.GetComponentsInChildren<Button>(true));
    }

    static void ApplyToButtons(Button[] buttons)
    {
        foreach (var b in buttons)
        {
            // colors is a ColorBlock struct, so it is copied, changed and assigned back; setting a
            // field on b.colors directly would not compile.
            var cb = b.colors;
            cb.highlightedColor = cb.normalColor; // no “hover” visual
            b.colors = cb;
        }
    }
}
}
