using System;
using System.Collections.Concurrent;
using Utils;

namespace ClientServer
{
    /// <summary>
    /// UI actions queued from any thread (network, tasks) and run on the main thread, once a frame,
    /// by CommonUiManager.Update through ExecutePending.
    /// </summary>
    public static class UiDispatcher
    {
        private static readonly ConcurrentQueue<Action> PendingActions = new ConcurrentQueue<Action>();

        public static void Enqueue(Action action)
        {
            if (action != null)
            {
                PendingActions.Enqueue(action);
            }
        }

        /// <summary>
        /// Runs the actions queued so far, in order; actions they queue wait for the next frame. A
        /// failing action is logged and does not stop the others.
        /// </summary>
        public static void ExecutePending()
        {
            int count = PendingActions.Count;
            for (int i = 0; i < count && PendingActions.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(UiDispatcher) + " action failed");
                }
            }
        }
    }
}
