/*
 * Lets code on any thread run work on Unity's main thread. It captures the main thread's
 * SynchronizationContext once at load, then sends delegates to it (blocking) or posts them
 * (queued). The send and post entry points first check whether the caller is already on that
 * context and, if so, run the delegate in place. The delayed variants wait with Task.Delay and
 * skip the action when their cancellation token has fired.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Tools
{
    public static class ThreadTool
    {
        /// <summary>
        /// Set once by Init and null until then; while it is null, the ?. operator skips the Send
        /// and Post calls below.
        /// </summary>
        private static SynchronizationContext UnityContext { get; set; }

        /// <summary>
        /// Unity calls this at startup on the main thread, so SynchronizationContext.Current at
        /// that point is the main thread's context.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            UnityContext = SynchronizationContext.Current;
        }
        
        public static T GetOnMainThread<T>(Func<T> getter)
        {
            // When already on the main thread, the getter is called directly instead of going
            // through Send.
            if (SynchronizationContext.Current == UnityContext)
            {
                return getter();
            }
            
            T value = default;
            // Send blocks the calling thread until the getter has run on the main thread, so value
            // is set before it is returned. If UnityContext is null, default(T) is returned.
            UnityContext?.Send(_ =>
            {
                value = getter();
            }, null);
            return value;
        }
        
        public static void RunOnMainThreadSynchronously(Action action)
        {
            if (SynchronizationContext.Current == UnityContext)
            {
                action?.Invoke();
                return;
            }
            UnityContext?.Send(_ =>
            {
                action?.Invoke();
            }, null);
        }
        
        public static async void RunOnMainThreadAsynchronously(Action action, int? delayMs = null, CancellationToken cancellationToken = default)
        {
            if (delayMs != null)
            {
                try
                {
                    // A cancelled delay throws OperationCanceledException, which ends the call
                    // without running the action.
                    await Task.Delay((int)delayMs, cancellationToken);
                }
                catch (OperationCanceledException exc)
                {
                    return;
                }
            }

            if (cancellationToken.IsCancellationRequested) return;

            // A call started on the main thread resumes there after the await, so it runs the
            // action directly.
            if (SynchronizationContext.Current == UnityContext)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    action();
                }
                return;
            }
            // Post queues the action without blocking. Cancellation is checked again when the
            // queued callback runs, because the token may fire while it waits.
            UnityContext?.Post(_ =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    action();
                }
            }, null);
        }
        
        public static void DelayOnMainThread(int delayMs, Action action)
        {
            RunOnMainThreadAsynchronously(() =>
            {
                action?.Invoke();
            }, delayMs);
        }
        
        /// <summary>
        /// This does not go through UnityContext: the action runs wherever the await resumes, which
        /// is the caller's context if it had one.
        /// </summary>
        public static async void Delay(int delayMs, Action action, CancellationTokenSource tokenSource = null)
        {
            try
            {
                await Task.Delay(delayMs, tokenSource?.Token ?? CancellationToken.None);
            }
            catch (OperationCanceledException exc)
            {
                return;
            }

            if (tokenSource == null || !tokenSource.IsCancellationRequested)
            {
                action?.Invoke();
            }
        }
    }
}
