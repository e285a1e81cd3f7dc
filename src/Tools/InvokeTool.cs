/*
 * Extension methods that run an action through a coroutine, either right away or after a delay in
 * seconds. A token can stop the action before it runs.
 */
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Tools
{
    public static class InvokeTool
    {
        public static void Invoke(this MonoBehaviour mb, System.Action f,
            CancellationTokenSource token = null)
        {
            mb.StartCoroutine(InvokeRoutine(f, 0f, token));
        }

        public static void Invoke(this MonoBehaviour mb, System.Action f, float delay,
            CancellationTokenSource token = null)
        {
            mb.StartCoroutine(InvokeRoutine(f, delay, token));
        }

        /// <summary>
        /// With no positive delay, the action runs inside the StartCoroutine call itself. The token
        /// is checked once, after the wait, so cancelling later has no effect.
        /// </summary>
        private static IEnumerator InvokeRoutine(System.Action action, float delay, CancellationTokenSource token)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            if (token == null || !token.IsCancellationRequested)
            {
                action();
            }
        }
    }
}
