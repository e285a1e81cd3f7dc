using System;
using System.Collections.Generic;
using UnityEngine;

namespace UiUtils
{
    // Small utility to perform actions at the beginning of next frame
    // Useful for perfoming UI layout operations in resource constrained mobile systems
    // such as Android Go or budget Xiaomi smartphones
    internal sealed class NextFrameRunner : MonoBehaviour
    {
        /// <summary>
        /// Static queue shared by all callers; actions run in the order they were queued.
        /// </summary>
        private static readonly Queue<Action> Actions = new Queue<Action>();

        private static NextFrameRunner Instance { get; set; }

        public static void RunNextFrame(Action action)
        {
            EnsureInstance();
            Actions.Enqueue(action);
        }

        private static void EnsureInstance()
        {
            if (Instance != null)
            {
                return;
            }

            GameObject go = new GameObject("[NextFrameRunner]");
            // Hidden and not saved, and kept across scene loads, so a single runner serves the
            // whole session.
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<NextFrameRunner>();
        }

        private void LateUpdate()
        {
            // Actions queued while draining are left in the queue for the next frame.
            int count = Actions.Count;
            while (count-- > 0)
            {
                Action a = Actions.Dequeue();
                try
                {
                    a?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
