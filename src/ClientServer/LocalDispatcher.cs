/*
 * Runs queued actions one at a time, in order, on a single background task fed by a
 * BlockingCollection. Start creates the queue, token source and task under a lock. Add snapshots
 * the queue under the same lock and enqueues outside it. Stop closes the queue, cancels the token
 * and clears the fields, so a later Start builds fresh ones.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace ClientServer
{
    public class LocalDispatcher
    {
        private object SyncLock { get; } = new object();
        private BlockingCollection<Action> LocalDispatchQueue { get; set; }
        private CancellationTokenSource LocalDispatchCts { get; set; }
        private Task LocalDispatchTask { get; set; }

        public void StartLocalDispatch() {
            CancellationToken localDispatchToken;
            lock (SyncLock)
            {
                // A second Start while running does nothing; the existing queue and task stay in
                // place.
                if (LocalDispatchTask != null) {
                    return;
                }

                LocalDispatchQueue = new BlockingCollection<Action>();
                LocalDispatchCts = new CancellationTokenSource();
                localDispatchToken = LocalDispatchCts.Token;
                LocalDispatchTask = Task.Run(() => {
                    try {
                        // Blocks until an action arrives. Once the token is cancelled this throws
                        // OperationCanceledException, so actions still queued at Stop may never
                        // run.
                        foreach (var action in LocalDispatchQueue.GetConsumingEnumerable(localDispatchToken)) {
                            try {
                                // An exception from one action is logged and the loop moves on to
                                // the next.
                                action?.Invoke();
                            }
                            catch (Exception e) {
                                Logger.LogError("CLASSIC ERROR | Local dispatch action crashed: " + e);
                            }
                        }
                    } catch (ThreadAbortException) {
                    } catch (OperationCanceledException) {
                    } catch (ObjectDisposedException) {
                    } catch (Exception e) {
                        Logger.LogError("CLASSIC ERROR | Local dispatch crashed: " + e);
                    }
                }, CancellationToken.None);
            }
        }

        public void StopLocalDispatch() => StopLocalDispatchAndWait(0);

        public bool StopLocalDispatchAndWait(int timeoutMs)
        {
            CancellationTokenSource ctsToDispose = null;
            BlockingCollection<Action> queueToDispose = null;

            Task taskSnapshot;
            lock (SyncLock)
            {
                if (LocalDispatchTask == null) {
                    return true;
                }

                taskSnapshot = LocalDispatchTask;
                queueToDispose = LocalDispatchQueue;
                ctsToDispose = LocalDispatchCts;

                // CompleteAdding makes later TryAdd calls on this queue fail. Errors are swallowed
                // so the fields below are still cleared.
                try { queueToDispose?.CompleteAdding(); } catch { /* ignore */ }
                try { ctsToDispose?.Cancel(); } catch { /* ignore */ }

                // With the fields cleared the dispatcher counts as stopped, so later Stop calls
                // return true at once and Start can build a new worker.
                LocalDispatchTask = null;
                LocalDispatchQueue = null;
                LocalDispatchCts = null;
            }

            // On attend la fin réelle, avec timeout si demandé
            var completed = taskSnapshot.IsCompleted;
            try {
                // With timeoutMs 0, as in StopLocalDispatch, there is no wait and the result is
                // true only if the task had already finished. If Wait throws, completion is read
                // from the task instead.
                if (!completed && timeoutMs > 0)
                    completed = taskSnapshot.Wait(timeoutMs);
            }
            catch {
                completed = taskSnapshot.IsCompleted;
            }

            if (!completed)
            {
                // The worker is still running, so disposal is deferred to a continuation on its
                // completion and the loop never sees disposed objects; the caller gets false.
                _ = taskSnapshot.ContinueWith(_ => {
                    DisposeStoppedWorkerResources(ctsToDispose, queueToDispose);
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                return false;
            }

            DisposeStoppedWorkerResources(ctsToDispose, queueToDispose);

            return true;
        }

        private static void DisposeStoppedWorkerResources(CancellationTokenSource ctsToDispose,
            BlockingCollection<Action> queueToDispose) {
            try { ctsToDispose?.Dispose(); } catch { /* ignore */ }
            try { queueToDispose?.Dispose(); } catch { /* ignore */ }
        }

        /**
         * @return True if the action has been added to the local queue, false if the action
         * couldn't be added to the local queue (because the local dispatch has been stopped)
         */
        public bool Add(Action action)
        {
            if (action == null) {
                return false;
            }

            BlockingCollection<Action> queue;
            lock (SyncLock) {
                queue = LocalDispatchQueue;
            }
            // This check runs outside the lock, so the queue may be completed or disposed before
            // TryAdd; the catch turns those exceptions into false.
            if (queue == null || queue.IsAddingCompleted) {
                return false;
            }

            try {
                return queue.TryAdd(action);
            } catch {
                return false;
            }
        }
    }
}
