/*
 * Converts millisecond durations into display strings and converts between hours, minutes, seconds
 * and milliseconds as ints. The display formats are clock style, "x min ss s", roadmap MM:SS.d and
 * seconds with tenths. The formatters split the value into whole units by successive truncating
 * divisions and take tenths of a second from the leftover milliseconds. They round only where a
 * flag asks, and carry into the next unit when rounding reaches a full unit.
 */
using System;

namespace Tools
{
    public class TimeTool
    {
        public const int SEC_TO_MS = 1000;
        public const int MIN_TO_MS = 60 * SEC_TO_MS;

        public static string FormatMsToHourMinSec(float valueMs, bool includeDecS = false, bool roundDs = false)
        {
            var valueIsNegative = valueMs < 0;

            var absValueMs = Math.Abs(valueMs);
            
            // Successive truncating divisions split the absolute value. 3,725,450 ms gives hours
            // 1, mins 2, secs 5, ms 450 and ds 4, which formats as "01:02:05.4" with includeDecS.
            // Hours appear only when above zero, and negative input gets a leading "-".
            var hours = (int)(absValueMs / 1000.0 / 60 / 60);
            var mins = (int)((absValueMs - hours * 60 * 60 * 1000) / 1000.0 / 60);
            var secs = (int)((absValueMs - hours * 60 * 60 * 1000 - mins * 60 * 1000) / 1000.0);
            var ms = (int) (absValueMs - hours * 60 * 60 * 1000 - mins * 60 * 1000 - secs * 1000);
            int ds = (int)(ms/100.0);

            // Rounded tenths can reach 10 and then carry upward. At 59,960 ms the tenths round to
            // 10, so secs becomes 60 and rolls over to give "01:00.0".
            if (roundDs)
            {
                ds = (int)Math.Round((ms / 100.0));
                if (ds == 10)
                {
                    ds = 0;
                    secs++;
                    if (secs == 60)
                    {
                        secs = 0;
                        mins++;
                        if (mins == 60)
                        {
                            mins = 0;
                            hours++;
                        }
                    }
                }
            }
            
            return ( valueIsNegative ? "-" : "")+
                   ( hours > 0 ? ( hours < 10 ? "0" : "" ) + hours + ":" : "" ) +
                   ( mins < 10 ? "0" : "" ) + mins + ":" +
                   ( secs < 10 ? "0" : "" ) + secs + ( includeDecS ? "." + ds  : "");
        }
        
        public static string FormatMsToMinSec(float valueMs, bool forceDisplayMinutes = false, bool displayDs = false)
        {
            // Minutes are truncated and the remainder is kept as fractional seconds, so 125,600 ms
            // gives min 2 and sec 5.6.
            var min = (int)(valueMs / 1000.0 / 60);
            var sec = (valueMs - min * 60 * 1000) / 1000.0;
            int dec;
            int ds = 0;
            // With tenths, seconds are truncated and the tenth comes from GetTimeDs, giving "2 min
            // 05.6 s". Without tenths, seconds are rounded, giving "2 min 06 s".
            if (displayDs)
            {
                dec = (int)sec;
                ds = GetTimeDs((int)valueMs);
            }
            else
            {
                dec = (int)Math.Round(sec);
                // Rounding 59.6 s up to 60 carries into minutes, so 59,600 ms shows "1 min 00 s".
                if (dec == 60)
                {
                    dec = 0;
                    min++;
                }
            }
            
            // Minutes are omitted when zero unless forceDisplayMinutes is set; seconds are always
            // padded to two digits.
            return (min > 0 | forceDisplayMinutes ? min + " min " : "") + (dec < 10 ? "0" + dec : dec.ToString()) + (displayDs ? "." + ds : "") + " s";
        }
        
        public static string FormatRoadmapMsToMinSec(float valueMs)
        {
            var min = (int)(valueMs / 1000.0 / 60);
            var sec = (int)((valueMs - min * 60 * 1000) / 1000.0);
            var ds = GetTimeDs((int)valueMs);

            // Fixed MM:SS.d layout, so 65,300 ms gives "01:05.3".
            return (min < 10 ? "0" : "") + min + ":" + (sec < 10 ? "0" + sec : sec.ToString()) + "." + ds;
        }

        private static int GetTimeDs(int totalTimeMs)
        {
            // Truncated tenths digit of the sub-second part: 1,234 ms leaves 234 ms, which gives
            // 2.
            return (int)((totalTimeMs - (int)(totalTimeMs / 1000.0) * 1000) / 100.0);
        }
        
        public static string FormatMsToSecondsAndDs(float valueMs, bool includeByRound = false)
        {
            // Rounds to one decimal and forces '.' as the separator even under a culture that uses
            // ','. 1,530 ms gives "1.5 s", with "/coup" appended when includeByRound is set.
            return (valueMs / 1000f).ToString("0.0").Replace(',', '.') + "\u00A0s" + ( includeByRound ? "/coup" : "");
        }
        
        public static string FormatMsToSeconds(int timeMs)
        {
            // Integer division truncates, so 1,999 ms shows "1 s".
            return timeMs / 1000 + "\u00A0s";
        }

        public static int MinToMs(int minutes)
        {
            // The result fits in an int only up to 35,791 minutes; HourToMs likewise fits only up
            // to 596 hours.
            return SecToMs(MinToSec(minutes));
        }
        
        public static int SecToMin(int seconds)
        {
            // Truncates toward zero, so 119 seconds gives 1 minute.
            return (int) (seconds / 60.0);
        }

        public static int HourToMs(int hours)
        {
            return MinToMs(HourToMin(hours));
        }
        
        public static int HourToMin(int hours)
        {
            return hours * 60;
        }
        
        public static int HourToSec(int hours)
        {
            return MinToSec(HourToMin(hours));
        }
        
        public static int MinToSec(int minutes)
        {
            return minutes * 60;
        }

        public static int SecToMs(int seconds)
        {
            return seconds * 1000;
        }
    }
}
