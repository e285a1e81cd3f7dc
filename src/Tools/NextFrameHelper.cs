using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tools {
public static class NextFrameHelper
{
    /// <summary>
    /// Keyed by hash code, so two distinct keys with the same hash share one pending slot.
    /// </summary>
    static readonly Dictionary<int, Coroutine> RunningByKey = new();

    public static void RunOnce(MonoBehaviour runner, object key, Action action) {
        if (runner == null || key == null) {
            return;
        }

        // A coroutine cannot start on an inactive runner, so the call is dropped instead.
        if(!runner.isActiveAndEnabled) {
            return; // Evite l'assert n°92719 → We are only allowed to access Transform while fixing up RectTransform
        }

        int keyHash = key.GetHashCode();
        // While a call for this key is pending, further calls are ignored until the next frame
        // runs it.
        if (RunningByKey.TryGetValue(keyHash, out Coroutine existing) && existing != null) {
            return;
        }

        Coroutine c = runner.StartCoroutine(RunOnceCoroutine(keyHash, action));
        RunningByKey[keyHash] = c;
    }

    static IEnumerator RunOnceCoroutine(int hash, Action action) {
        // IMPORTANT: wait one frame so the HorizontalLayoutGroup / sizes are already correct
        yield return null;

        // Cleared before invoking, so the action may schedule itself again for the frame after.
        RunningByKey.Remove(hash);
        
        try
        {
            action?.Invoke();
        }
        catch (Exception e)
        {
            // Exceptions are logged so a failing action does not stop the coroutine silently.
            Debug.LogException(e);
        }
    }
}
}
