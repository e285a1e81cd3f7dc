using System;
using Tools;

namespace Utils
{
    public static class TimeUtils
    {
        /// <summary>
        /// Wall-clock time in milliseconds since 1970-01-01 UTC, so stored values survive restarts.
        /// </summary>
        public static long NowMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Clock text of a player's time, e.g. 83 000 ms gives "01:23"; a negative time keeps its
        /// sign.
        /// </summary>
        public static string GetDisplayTimeFromMs(long timeMs)
        {
            return TimeTool.FormatMsToHourMinSec(timeMs);
        }
    }
}
