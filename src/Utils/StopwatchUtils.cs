using System.Diagnostics;

namespace Utils
{
    /// <summary>
    /// Monotonic milliseconds of this process, for durations and message stamps; never wall-clock
    /// time. A read before Init starts the clock itself.
    /// </summary>
    public static class StopwatchUtils
    {
        private static readonly Stopwatch Stopwatch = new Stopwatch();
        private static readonly object StopwatchLock = new object();

        public static void Init()
        {
            lock (StopwatchLock)
            {
                if (!Stopwatch.IsRunning)
                {
                    Stopwatch.Start();
                }
            }
        }

        public static long CurrentTickTimeMillis()
        {
            if (!Stopwatch.IsRunning)
            {
                Init();
            }

            return Stopwatch.ElapsedMilliseconds;
        }
    }
}
