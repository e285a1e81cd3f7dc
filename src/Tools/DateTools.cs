/*
 * Turns dates, day and month numbers into French labels and turns text into DateTime values with
 * the invariant culture, so parsing does not depend on the device's locale. Parsing helpers come
 * in a throwing form (ConvertToDateTime, ParseTchatTimestamp) and in catching forms
 * (GetDateFromString, GetTextualDateString) that turn a failure into null. The relative-day
 * helpers compare only the date part against DateTime.Today, so they follow the local clock.
 * Out-of-range inputs to the lookup switches go through AssertTool.ShouldNotBeCalled and, if that
 * returns, get a fallback value.
 */
using System;
using System.Globalization;
using Utils;

namespace Tools
{
    public static class DateTools
    {
        /// <summary>
        /// Accepts a timestamp with or without milliseconds, because TchatDateFormats holds both
        /// patterns; any other shape makes ParseExact throw FormatException.
        /// </summary>
        public static DateTime ParseTchatTimestamp(string timestamp)
        {
            return DateTime.ParseExact(timestamp, TchatDateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None);
        }

        public static int CurrentYear => DateTime.Now.Year;

        public static string CurrentMonthName => GetMonthName(DateTime.Now.Month);

        [JetBrains.Annotations.UsedImplicitly]
        public static string GameFileNamePattern => "dd_MM_yyyy-HH'h'mm";

        [JetBrains.Annotations.Pure]
        public static string GetDayName(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return "lundi";
                case DayOfWeek.Tuesday:
                    return "mardi";
                case DayOfWeek.Wednesday:
                    return "mercredi";
                case DayOfWeek.Thursday:
                    return "jeudi";
                case DayOfWeek.Friday:
                    return "vendredi";
                case DayOfWeek.Saturday:
                    return "samedi";
                case DayOfWeek.Sunday:
                    return "dimanche";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return "";
            }
        }

        /// <summary>
        /// Numbers days from 1 for Monday to 7 for Sunday, which is not the .NET DayOfWeek
        /// numbering (Sunday is 0), so a plain cast would give the wrong day.
        /// </summary>
        [JetBrains.Annotations.Pure]
        public static DayOfWeek GetDayOfWeekFromInt(int dayNum)
        {
            switch (dayNum)
            {
                case 1:
                    return DayOfWeek.Monday;
                case 2:
                    return DayOfWeek.Tuesday;
                case 3:
                    return DayOfWeek.Wednesday;
                case 4:
                    return DayOfWeek.Thursday;
                case 5:
                    return DayOfWeek.Friday;
                case 6:
                    return DayOfWeek.Saturday;
                case 7:
                    return DayOfWeek.Sunday;
                default:
                    AssertTool.ShouldNotBeCalled();
                    return DayOfWeek.Monday;
            }
        }

        [JetBrains.Annotations.Pure]
        public static string GetMonthName(int monthNumber)
        {
            switch (monthNumber)
            {
                case 1:
                    return "janvier";
                case 2:
                    return "février";
                case 3:
                    return "mars";
                case 4:
                    return "avril";
                case 5:
                    return "mai";
                case 6:
                    return "juin";
                case 7:
                    return "juillet";
                case 8:
                    return "août";
                case 9:
                    return "septembre";
                case 10:
                    return "octobre";
                case 11:
                    return "novembre";
                case 12:
                    return "décembre";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return "";
            }
        }

        /// <summary>
        /// Multiplies in long arithmetic, so 2 days gives 2 * 86,400,000 = 172,800,000 ms with no
        /// int overflow.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly, JetBrains.Annotations.Pure]
        public static long DayToMs(long day)
        {
            return day * 24L * 60L * 60L * 1000L;
        }

        /// <summary>
        /// Logs and swallows every exception from ConvertToDateTime, including a null string or
        /// pattern, and returns null.
        /// </summary>
        [JetBrains.Annotations.Pure]
        public static DateTime? GetDateFromString(string dateString, string pattern)
        {
            try
            {
                return ConvertToDateTime(dateString, pattern);
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
            return null;
        }

        [JetBrains.Annotations.Pure]
        public static DateTime ConvertToDateTime(string dateString, string pattern = SIMPLE_FR_DATE_PATTERN)
        {
            return DateTime.ParseExact(dateString, pattern, CultureInfo.InvariantCulture);
        }

        [JetBrains.Annotations.Pure]
        public static string DateToString(DateTime dateTime, string pattern = "yyyy-MM-dd HH:mm:ss")
        {
            return dateTime.ToString(pattern, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives today, yesterday or tomorrow as a word; any other day falls back to "le " plus the
        /// day in dd/MM/yyyy form.
        /// </summary>
        [JetBrains.Annotations.Pure]
        public static string GetDayText(DateTime dateTime)
        {
            if (dateTime.Date == DateTime.Today) return "aujourd'hui";
            if (dateTime.Date == DateTime.Today.AddDays(-1)) return "hier";
            if (dateTime.Date == DateTime.Today.AddDays(1)) return "demain";
            return "le " + DateToString(dateTime, SIMPLE_FR_DATE_PATTERN);
        }

        /// <summary>
        /// Expects a dd_MM_yyyy string and returns the label paired with a flag. The flag is false
        /// for today or yesterday and true when the label is the original string with underscores
        /// turned into slashes. A tomorrow date also takes the slash form, and text that does not
        /// parse gives null.
        /// </summary>
        [JetBrains.Annotations.Pure]
        public static Utils.Pair<string, bool> GetTextualDateString(string dateString)
        {
            try
            {
                DateTime dateTime = ConvertToDateTime(dateString, "dd_MM_yyyy");
                if (dateTime.Date == DateTime.Today)
                {
                    return new Pair<string, bool>("aujourd'hui", false);
                }

                if (dateTime.Date == DateTime.Today.AddDays(-1))
                {
                    return new Pair<string, bool>("hier", false);
                }

                return new Pair<string, bool>(dateString.Replace('_', '/'), true);
            }
            catch (Exception)
            {
                // uninteresting
            }

            return null;
        }

        public const string SIMPLE_FR_DATE_PATTERN = "dd/MM/yyyy";
        public const string SIMPLE_FR_DATE_TIME_PATTERN = "dd/MM/yyyy à HH'h'mm";
        public const string TCHAT_DATE_TIME_FORMATTING = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Tried by ParseExact in this order; the first pattern takes milliseconds and the second
        /// stops at seconds.
        /// </summary>
        private static readonly string[] TchatDateFormats =
        {
            TCHAT_DATE_TIME_FORMATTING,
            "yyyy-MM-dd HH:mm:ss"
        };
    }
}
