/*
 * Writes timed start-up entries through Logger as pipe-separated text, with every field read and
 * written under one lock. Begin restarts the clock, resets the notification flag and turns
 * tracking on. Mark and MarkNotificationLaunch log the elapsed time only while tracking is on.
 * Complete stops the clock, logs the total and turns tracking off, so later marks are dropped
 * until Begin runs again.
 */
using System.Diagnostics;

namespace Utils
{
    /// <summary>
    /// Logs the time of each start-up step, from Begin (the loader's Awake) to Complete (the game
    /// screen ready); marks outside that span are ignored.
    /// </summary>
    public static class StartupPerformanceTracker
    {
        private static Stopwatch StartupStopwatch;
        private static bool IsTracking;
        private static bool IsNotificationLaunch;
        /// <summary>
        /// One lock covers the stopwatch and both flags, so an entry never pairs a step with a flag
        /// from a different start.
        /// </summary>
        private static readonly object TrackingLock = new object();

        public static void Begin()
        {
            lock (TrackingLock)
            {
                // StartNew replaces any earlier stopwatch, so a second Begin restarts timing from
                // 0.
                StartupStopwatch = Stopwatch.StartNew();
                IsTracking = true;
                IsNotificationLaunch = false;
                Logger.Log(BuildEntry("begin", 0));
            }
        }

        public static void Mark(string step)
        {
            lock (TrackingLock)
            {
                // The flag also keeps Mark from reading the stopwatch while it is still null,
                // before the first Begin.
                if (IsTracking)
                {
                    Logger.Log(BuildEntry(step, StartupStopwatch.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// The start was opened from a notification; later entries say so.
        /// </summary>
        public static void MarkNotificationLaunch()
        {
            lock (TrackingLock)
            {
                if (IsTracking)
                {
                    // The flag is set before logging, so this entry already shows
                    // notification_launch=True.
                    IsNotificationLaunch = true;
                    Logger.Log(BuildEntry("notification_launch", StartupStopwatch.ElapsedMilliseconds));
                }
            }
        }

        public static void Complete()
        {
            lock (TrackingLock)
            {
                // Complete before Begin, or a second Complete, logs nothing.
                if (!IsTracking)
                {
                    return;
                }

                StartupStopwatch.Stop();
                Logger.Log(BuildEntry("completed", StartupStopwatch.ElapsedMilliseconds));
                IsTracking = false;
            }
        }

        private static string BuildEntry(string step, long elapsedMs)
        {
            // BuildEntry("begin", 0) gives
            // "startup_performance|step=begin|elapsed_ms=0|notification_launch=False"; the flag is
            // read here, so callers hold the lock.
            return $"startup_performance|step={step}|elapsed_ms={elapsedMs}|notification_launch={IsNotificationLaunch}";
        }
    }
}
