/*
 * Maps each TimeMode value to a storage key, a French display name and a time in seconds, and
 * lists the enum values. GetFromKey turns a key back into a value by running every value through
 * GetKey, falling back to NORMAL for a null or unknown key. GetDefaultAlarmTimeFromStart derives
 * an alarm moment from a round time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    [Obsolete("TimeModeHelper is deprecated, use TimeSettings instead.")]
    public static class TimeModeHelper
    {
        /// <summary>
        /// Returns a fresh array in enum order on each call.
        /// </summary>
        public static IEnumerable<TimeMode> AllValues()
        {
            List<TimeMode> res = new List<TimeMode>();
            foreach (TimeMode value in Enum.GetValues(typeof(TimeMode)))
            {
                res.Add(value);
            }

            return res.ToArray();
        }

        public static TimeMode GetFromKey(string timeModeKey)
        {
            if (timeModeKey != null)
                foreach (TimeMode value in Enum.GetValues(typeof(TimeMode)))
                    if (GetKey(value).Equals(timeModeKey))
                        return value;
            return TimeMode.NORMAL;
        }

        /// <summary>
        /// Each value needs a case, because GetFromKey calls Equals on this result for every value.
        /// FAST's key is "pretty_fast_time_mode", and NO_CHRONO uses the same key as in
        /// ClassicTimeModeHelper.
        /// </summary>
        public static string GetKey(TimeMode timeMode)
        {
            switch (timeMode)
            {
                case TimeMode.NORMAL:
                    return "normal_time_mode";
                case TimeMode.HALF_FAST:
                    return "half_fast_time_mode";
                case TimeMode.FAST:
                    return "pretty_fast_time_mode";
                case TimeMode.BLITZ:
                    return "blitz_time_mode";
                case TimeMode.NO_CHRONO:
                    return "no_chrono_mode";
            }

            Tools.AssertTool.ShouldNotBeCalled();
            return null;
        }

        public static string GetDisplayName(TimeMode timeMode)
        {
            switch (timeMode)
            {
                case TimeMode.NORMAL:
                    return "Normal";
                case TimeMode.HALF_FAST:
                    return "Semi-rapide";
                case TimeMode.FAST:
                    return "Rapide";
                case TimeMode.BLITZ:
                    return "Blitz";
                case TimeMode.NO_CHRONO:
                    return "Libre";
            }

            Tools.AssertTool.ShouldNotBeCalled();
            return null;
        }
        
        /// <summary>
        /// NO_CHRONO maps to 0, and a value with no case asserts and also returns 0.
        /// </summary>
        public static int GetTimeSeconds(TimeMode timeMode)
        {
            switch (timeMode)
            {
                case TimeMode.NORMAL:
                    return 180;
                case TimeMode.HALF_FAST:
                    return 120;
                case TimeMode.FAST:
                    return 90;
                case TimeMode.BLITZ:
                    return 60;
                case TimeMode.NO_CHRONO:
                    return 0;
                default:
                    Tools.AssertTool.NotImplemented();
                    return 0;
            }
        }

        /// <summary>
        /// Subtracts 30 when the time is over 60, subtracts 20 when it is over 40, and otherwise
        /// adds 1. Examples: 180 gives 150; 60 gives 40, since 60 is not over 60; 41 gives 21; 40
        /// gives 41; 0 gives 1.
        /// </summary>
        public static int GetDefaultAlarmTimeFromStart(int roundTime)
        {
            return roundTime - (roundTime > 60 ? 30 : roundTime > 40 ? 20 : -1);
        }

        /// <summary>
        /// Keeps enum order, and a call with no arguments returns every value.
        /// </summary>
        public static TimeMode[] GetValuesWithout(params TimeMode[] valuesToExclude)
        {
            List<TimeMode> res = new List<TimeMode>();
            foreach (TimeMode value in Enum.GetValues(typeof(TimeMode)))
            {
                if (!valuesToExclude.Contains(value))
                {
                    res.Add(value);
                }
            }

            return res.ToArray();
        }
    }
}
