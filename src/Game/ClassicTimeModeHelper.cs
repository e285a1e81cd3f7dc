/*
 * Maps each ClassicTimeMode value to a storage key, a French display name and a clock duration in
 * seconds, and lists the enum values. GetFromKey turns a key back into a value by running every
 * value through the private GetKey and comparing the results. ClassicTimeSettings uses
 * GetTimeSeconds both to build settings from a mode and to work out which mode a given time
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    [Obsolete("ClassicTimeMode is deprecated, use ClassicTimeSettings instead.")]
    public static class ClassicTimeModeHelper
    {
        /// <summary>
        /// Copies the enum values into a list and returns them as an array, so each call gets a
        /// fresh snapshot in enum order.
        /// </summary>
        public static IEnumerable<ClassicTimeMode> AllValues()
        {
            List<ClassicTimeMode> res = new List<ClassicTimeMode>();
            foreach (ClassicTimeMode value in Enum.GetValues(typeof(ClassicTimeMode)))
            {
                res.Add(value);
            }

            return res.ToArray();
        }

        /// <summary>
        /// A null or unknown key yields STANDARD rather than failing. Example: "fast_time_mode"
        /// returns FAST, and "xyz" returns STANDARD.
        /// </summary>
        public static ClassicTimeMode GetFromKey(string timeModeKey)
        {
            if (timeModeKey != null)
                foreach (ClassicTimeMode value in Enum.GetValues(typeof(ClassicTimeMode)))
                    if (GetKey(value).Equals(timeModeKey))
                        return value;
            return ClassicTimeMode.STANDARD;
        }

        /// <summary>
        /// Every enum value needs a case here, because GetFromKey calls this for each value and
        /// then calls Equals on the result.
        /// </summary>
        private static string GetKey(ClassicTimeMode timeMode)
        {
            switch (timeMode)
            {
                case ClassicTimeMode.STANDARD:
                    return "standard_time_mode";
                case ClassicTimeMode.OFFICIAL:
                    return "official_time_mode";
                case ClassicTimeMode.FAST:
                    return "fast_time_mode";
                case ClassicTimeMode.NO_CHRONO:
                    return "no_chrono_mode";
            }

            Tools.AssertTool.ShouldNotBeCalled();
            return null;
        }

        public static string GetDisplayName(ClassicTimeMode timeMode)
        {
            switch (timeMode)
            {
                case ClassicTimeMode.STANDARD:
                    return "Standard";
                case ClassicTimeMode.OFFICIAL:
                    return "Officiel";
                case ClassicTimeMode.FAST:
                    return "Rapide";
                case ClassicTimeMode.NO_CHRONO:
                    return "Libre";
            }

            Tools.AssertTool.ShouldNotBeCalled();
            return null;
        }
        
        /// <summary>
        /// NO_CHRONO maps to 0. ClassicTimeSettings does not use that 0 to recognise NO_CHRONO: it
        /// checks the chrono flag instead.
        /// </summary>
        public static int GetTimeSeconds(ClassicTimeMode timeMode)
        {
            switch (timeMode)
            {
                case ClassicTimeMode.STANDARD:
                    return 1200;
                // 20 min
                case ClassicTimeMode.OFFICIAL:
                    return 720;
                // 12 min
                case ClassicTimeMode.FAST:
                    return 420; // 7 min
                case ClassicTimeMode.NO_CHRONO:
                    return 0;
                default:
                    Tools.AssertTool.NotImplemented();
                    return 0;
            }
        }

        /// <summary>
        /// Keeps enum order. Example: GetValuesWithout(NO_CHRONO) returns the other three values,
        /// and a call with no arguments returns all of them.
        /// </summary>
        public static ClassicTimeMode[] GetValuesWithout(params ClassicTimeMode[] valuesToExclude)
        {
            List<ClassicTimeMode> res = new List<ClassicTimeMode>();
            foreach (ClassicTimeMode value in Enum.GetValues(typeof(ClassicTimeMode)))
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
