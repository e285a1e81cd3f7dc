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

    // Runner and frame of each pending call, so an entry whose coroutine was stopped is not kept.
    static readonly Dictionary<int, (MonoBehaviour runner, int frame)> PendingOwners = new();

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
        if (RunningByKey.TryGetValue(keyHash, out Coroutine existing) && existing != null
            && PendingOwners.TryGetValue(keyHash, out var owner) && owner.runner != null
            && owner.runner.isActiveAndEnabled && Time.frameCount <= owner.frame + 1) {
            return;
        }

        Coroutine c = runner.StartCoroutine(RunOnceCoroutine(keyHash, action));
        RunningByKey[keyHash] = c;
        PendingOwners[keyHash] = (runner, Time.frameCount);
    }

    static IEnumerator RunOnceCoroutine(int hash, Action action) {
        // IMPORTANT: wait one frame so the HorizontalLayoutGroup / sizes are already correct
        yield return null;

        // Cleared before invoking, so the action may schedule itself again for the frame after.
        RunningByKey.Remove(hash);
        PendingOwners.Remove(hash);
        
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
