/*
 * Runs one room's asynchronous backup callbacks one at a time, in the order they were queued, by
 * chaining each one onto the previous pending task. QueueLock guards the shared state. Once the
 * handler is stopped, new callbacks are refused. Once a failure is recorded, new callbacks are
 * refused and queued callbacks that have not started return early. Failures are recorded only in
 * stop-on-failure mode. MustRetainRoom tells the owner to keep the room while work is pending or a
 * failure is stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace ServerBackup
{
    public class ServerBackupHandler
    {
        private string failureMessage;

        public ServerBackupHandler(string roomId, bool stopOnFailure = false, object failureSyncRoot = null)
        {
            RoomId = roomId;
            StopOnFailure = stopOnFailure;
            // Passing a shared object makes several handlers record failures under one lock;
            // without it, each handler gets a private lock.
            FailureSyncRoot = failureSyncRoot ?? new object();
        }

        private string RoomId { get; }
        private object QueueLock { get; } = new object();
        private Task PendingCallbacks { get; set; } = Task.CompletedTask;
        private bool StopOnFailure { get; }
        private object FailureSyncRoot { get; }
        private bool IsStopped { get; set; }

        public string FailureMessage
        {
            get
            {
                lock (QueueLock)
                {
                    return failureMessage;
                }
            }
        }

        public bool MustRetainRoom
        {
            get
            {
                lock (QueueLock)
                {
                    return !PendingCallbacks.IsCompleted || failureMessage != null;
                }
            }
        }

        public Task GetPendingCallbacks()
        {
            lock (QueueLock)
            {
                return PendingCallbacks;
            }
        }

        public void AddCallbackToQueue(Func<Task> callback)
        {
            if (callback == null)
            {
                return;
            }

            lock (QueueLock)
            {
                if (IsStopped || failureMessage != null)
                {
                    return;
                }

                // ContinueWith runs whether the previous task succeeded or faulted. Unwrap makes
                // the chain wait for the whole async callback, not just its start.
                // TaskScheduler.Default runs each step on the thread pool.
                PendingCallbacks = PendingCallbacks.ContinueWith(_ => ExecuteCallback(callback), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
            }
        }

        public void CancelCallbacksExecution()
        {
            StopCallbacksExecution();
        }

        /// <summary>
        /// IsStopped only blocks new callbacks. The returned task still completes after the
        /// callbacks already chained, so a caller can await them.
        /// </summary>
        public Task StopCallbacksExecution()
        {
            lock (QueueLock)
            {
                IsStopped = true;
                return PendingCallbacks;
            }
        }

        private async Task ExecuteCallback(Func<Task> callback)
        {
            lock (QueueLock)
            {
                // When an earlier callback has recorded a failure, this one is skipped, so
                // stop-on-failure halts the rest of the chain.
                if (failureMessage != null)
                {
                    return;
                }
            }

            // Exceptions from the callback are caught here, so a failing callback does not fault
            // the chained task that later callbacks continue from.
            try
            {
                await callback().ConfigureAwait(false);
            }
            catch (OperationCanceledException error)
            {
                RecordFailure(error);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception error)
            {
                RecordFailure(error);
                Logger.LogError($"CLASSIC ERROR | Problem while executing backup callback for room {RoomId}: {error}");
            }
        }

        private void RecordFailure(Exception error)
        {
            // Without stop-on-failure, nothing is stored: other exceptions are only logged, and
            // the queue keeps running.
            if (!StopOnFailure)
            {
                return;
            }

            // FailureSyncRoot is taken before QueueLock; any code that takes both must use this
            // order to avoid a deadlock.
            lock (FailureSyncRoot)
            {
                lock (QueueLock)
                {
                    failureMessage = error.Message;
                }
            }
        }
    }
}
