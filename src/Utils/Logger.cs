/*
 * Wraps Unity's Debug logging and adds a lock-timing diagnostic. When the platform allows lock
 * logging, TryLogLockInfo records each thread's wait, acquisition and release of a named lock in a
 * concurrent table keyed by thread and normalized lock name. On release, a slow wait or hold is
 * logged. After every event, at most one thread per one-second window sweeps the still-open
 * entries and logs those waiting or held too long. Any exception in the diagnostic path is
 * swallowed, so lock tracking cannot throw into the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Platforms;
using Tools;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Utils
{
    public static class Logger
    {
        /// <summary>
        /// Both wait and hold times at or above this many milliseconds are reported.
        /// </summary>
        private const int LockDiagnosticThresholdMs = 500;
        private const int LockDiagnosticSweepIntervalMs = 1000;
        /// <summary>
        /// Stopwatch tick value before which sweeps are skipped. It starts at 0, so the first
        /// tracked event always sweeps.
        /// </summary>
        private static long nextLockDiagnosticSweepTimestamp;

        public static void Log(string text)
        {
            Debug.Log(text);
        }

        public static void LogNetworkMessage(String text)
        {
            Log(text);
        }

        public static void LogError(string error)
        {
            Debug.LogError(error);
        }
        
        public static void LogWarning(string error)
        {
            Debug.LogWarning(error);
        }
        
        public static void LogException(Exception e, string errorMessage = null)
        {
            if (errorMessage != null)
            {
                LogError(errorMessage);
            }

            Debug.LogException(e);
        }

        /// <summary>
        /// Removes one fixed absolute folder prefix from the text, wherever it occurs, so logged
        /// paths read relative to that folder.
        /// </summary>
        public static string CleanPath(string text)
        {
            return text.Replace("D:\\Alex\\Documents\\Dev\\MAUI\\ClassiJeu\\", "");
        }
        
        public static void TryLogLockInfo(string lockValue, bool waitingFor = true)
        {
            // true maps to Waiting and false to Retrieved. Release can only be logged through the
            // LockState overload.
            TryLogLockInfo(lockValue, waitingFor ? LockState.Waiting : LockState.Retrieved);
        }

        public enum LockState
        {
            Waiting,
            Retrieved,
            Release,
            /// <summary>
            /// Acquire and Obtained share Retrieved's value, so they take exactly the Retrieved
            /// branches in every switch.
            /// </summary>
            Acquire = Retrieved,
            Obtained = Retrieved
        }

        public static void TryLogLockInfo(string lockValue, LockState lockState)
        {
            try
            {
                if (PlatformDependant.Get().CanLogLock)
                {
                    TrackLockOperation(lockValue, lockState);
                }
            }
            catch (Exception)
            {
                // Ignore errors
            }
        }

        private static readonly ConcurrentDictionary<string, LockOperationDiagnostic> LockOperations =
            new ConcurrentDictionary<string, LockOperationDiagnostic>();

        private static void WriteVerboseLockLog(string lockValue, LockState lockState)
        {
            // The prefixes are padded to one width so lock names line up in the console and the
            // lock file.
            string lockLogPrefix = lockState switch
            {
                LockState.Waiting => "waiting for ",
                LockState.Retrieved => "retrieved   ",
                LockState.Release => "released    ",
                _ => throw new ArgumentOutOfRangeException(nameof(lockState), lockState, null)
            };

            string lockLogMessage = lockLogPrefix + lockValue;
            System.Console.WriteLine(lockLogMessage);
            FileTool.TryLogIntoLockFile(lockLogMessage);
        }

        private static void TrackLockOperation(string lockValue, LockState lockState)
        {
            long now = Stopwatch.GetTimestamp();
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // The thread id plus normalized name lets a thread's Waiting, Retrieved and Release
            // events find the same entry. For example, "db-17" and "db-42" on thread 5 both key as
            // "5|db".
            string operationKey = $"{threadId}|{NormalizeLockValue(lockValue)}";

            switch (lockState)
            {
                case LockState.Waiting:
                    // A new wait replaces any unreleased entry for the same thread and lock,
                    // dropping the older timing.
                    LockOperations[operationKey] = new LockOperationDiagnostic(lockValue, threadId, now);
                    break;
                case LockState.Retrieved:
                    // A retrieval with no recorded wait is ignored. Only the timestamp of an
                    // existing entry is set.
                    if (LockOperations.TryGetValue(operationKey, out LockOperationDiagnostic retrievedOperation))
                    {
                        retrievedOperation.RetrievedTimestamp = now;
                    }
                    break;
                case LockState.Release:
                    // Only entries that were present are reported, so a release without a wait is
                    // silent.
                    if (LockOperations.TryRemove(operationKey, out LockOperationDiagnostic releasedOperation))
                    {
                        ReportSlowCompletedLockOperation(releasedOperation, now);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lockState), lockState, null);
            }

            MaybeReportSlowOutstandingLockOperations(now);
        }

        /// <summary>
        /// Strips a trailing "-digits" suffix: "cache-12" becomes "cache". "cache", "cache-" and
        /// "cache-1a" are returned unchanged.
        /// </summary>
        private static string NormalizeLockValue(string lockValue)
        {
            int lastDashIndex = lockValue.LastIndexOf('-');
            if (lastDashIndex < 0 || lastDashIndex == lockValue.Length - 1)
            {
                return lockValue;
            }

            for (int index = lastDashIndex + 1; index < lockValue.Length; index++)
            {
                if (!char.IsDigit(lockValue[index]))
                {
                    return lockValue;
                }
            }

            return lockValue.Substring(0, lastDashIndex);
        }

        private static void ReportSlowCompletedLockOperation(LockOperationDiagnostic operation, long now)
        {
            long retrievedTimestamp = operation.RetrievedTimestamp;
            // An entry never retrieved has its wait measured up to the release and its hold
            // counted as 0.
            long waitMs = ElapsedMilliseconds(operation.WaitingTimestamp,
                retrievedTimestamp == 0 ? now : retrievedTimestamp);
            long holdMs = retrievedTimestamp == 0 ? 0 : ElapsedMilliseconds(retrievedTimestamp, now);

            if (waitMs >= LockDiagnosticThresholdMs || holdMs >= LockDiagnosticThresholdMs)
            {
                Log($"LOCK DIAGNOSTIC | state=released | lock={operation.LockValue} | thread={operation.ThreadId} | wait_ms={waitMs} | hold_ms={holdMs}");
            }
        }

        private static void MaybeReportSlowOutstandingLockOperations(long now)
        {
            long previousSweepTimestamp = Volatile.Read(ref nextLockDiagnosticSweepTimestamp);
            if (now < previousSweepTimestamp)
            {
                return;
            }

            // Interval milliseconds are converted to ticks, so the next sweep is scheduled one
            // second of Stopwatch ticks ahead.
            long newNextSweepTimestamp = now + Stopwatch.Frequency * LockDiagnosticSweepIntervalMs / 1000;
            // Only the thread whose compare-exchange succeeds sweeps. Others that read the same
            // old value return without sweeping.
            if (Interlocked.CompareExchange(ref nextLockDiagnosticSweepTimestamp, newNextSweepTimestamp,
                    previousSweepTimestamp) != previousSweepTimestamp)
            {
                return;
            }

            foreach (LockOperationDiagnostic operation in LockOperations.Values)
            {
                // A held lock ages from its retrieval and a waiting one from the start of its
                // wait.
                long ageMs = ElapsedMilliseconds(
                    operation.RetrievedTimestamp == 0 ? operation.WaitingTimestamp : operation.RetrievedTimestamp,
                    now);

                if (ageMs >= LockDiagnosticThresholdMs)
                {
                    long lastReportedTimestamp = Volatile.Read(ref operation.LastReportedTimestamp);
                    // Each entry is logged at most once per second while it stays slow.
                    // LastReportedTimestamp 0 means it hasn't been logged yet.
                    if (lastReportedTimestamp == 0 ||
                        ElapsedMilliseconds(lastReportedTimestamp, now) >= LockDiagnosticSweepIntervalMs)
                    {
                        operation.LastReportedTimestamp = now;
                        string state = operation.RetrievedTimestamp == 0 ? "waiting" : "held";
                        Log($"LOCK DIAGNOSTIC | state={state} | lock={operation.LockValue} | thread={operation.ThreadId} | duration_ms={ageMs}");
                    }
                }
            }
        }

        private static long ElapsedMilliseconds(long startTimestamp, long endTimestamp)
        {
            // Converts ticks to whole milliseconds, truncating. With a Frequency of 10,000,000,
            // 7,500,000 ticks gives 750.
            return (endTimestamp - startTimestamp) * 1000 / Stopwatch.Frequency;
        }

        /// <summary>
        /// Timing for one thread's use of one lock. RetrievedTimestamp and LastReportedTimestamp
        /// are fields so they can be updated in place after insertion, and 0 in either means not
        /// yet set.
        /// </summary>
        private sealed class LockOperationDiagnostic
        {
            public LockOperationDiagnostic(string lockValue, int threadId, long waitingTimestamp)
            {
                LockValue = lockValue;
                ThreadId = threadId;
                WaitingTimestamp = waitingTimestamp;
            }

            public string LockValue { get; }
            public int ThreadId { get; }
            public long WaitingTimestamp { get; }
            public long RetrievedTimestamp;
            public long LastReportedTimestamp;
        }
    }
}
