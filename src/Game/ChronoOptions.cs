/*
 * Holds a player's alarm choices for a timed round and serializes them to JSON under snake_case
 * keys. A default can be built from the round's time settings. A static check validates the first
 * alarm time against a round length. Equals and GetHashCode both use all three fields, so two
 * instances with the same values compare equal and hash alike.
 */
using System;
using Newtonsoft.Json;
using Platforms;
using Tools;
namespace Game
{
    [Serializable]
    public class ChronoOptions
    {
        public ChronoOptions(int firstAlarmTime, bool isFirstAlarmEnabled, bool isSecondAlarmEnabled)
        {
            FirstAlarmTime = firstAlarmTime;
            IsFirstAlarmEnabled = isFirstAlarmEnabled;
            IsSecondAlarmEnabled = isSecondAlarmEnabled;
        }
        [JsonProperty("first_alarm_time")]
        public int FirstAlarmTime { get; set; }
        [JsonProperty("is_first_alarm_enabled")]
        public bool IsFirstAlarmEnabled { get; set; }
        [JsonProperty("is_second_alarm_enabled")]
        public bool IsSecondAlarmEnabled { get; set; }
        public static ChronoOptions BuildDefaultFromTimeSettings(TimeSettings timeSettings)
        {
            // The first alarm rings AlertTimeFromEnd before the end of the round, e.g. Time 180
            // and AlertTimeFromEnd 30 give 150. Both alarms start enabled.
            return new ChronoOptions(timeSettings.Time - timeSettings.AlertTimeFromEnd,
                true,
                true);
        }

        public static bool IsFirstAlarmTimeValid(int firstAlarmTime, int roundTime)
        {
            // The check is strict and keeps a margin of more than 3. With roundTime 120, the value
            // 116 passes and 117 fails.
            return firstAlarmTime < roundTime - 3;
        }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            var that = (ChronoOptions)o;
            if (FirstAlarmTime != that.FirstAlarmTime) return false;
            if (IsFirstAlarmEnabled != that.IsFirstAlarmEnabled) return false;
            if (IsSecondAlarmEnabled != that.IsSecondAlarmEnabled) return false;
            return true;
        }

        public override int GetHashCode()
        {
            var result = FirstAlarmTime.GetHashCode();
            // Folds each field in with a multiplier of 31, so equal field values always give equal
            // hashes, as Equals requires.
            result = 31 * result + IsFirstAlarmEnabled.GetHashCode();
            result = 31 * result + IsSecondAlarmEnabled.GetHashCode();
            return result;
        }
    }
}
