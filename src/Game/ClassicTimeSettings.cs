/*
 * Holds the clock settings for a classic game: one total time per player in seconds, plus the
 * chrono flag inherited from TimeSettings. Most display properties go through
 * CorrespondingTimeMode, which matches the settings back to a ClassicTimeMode preset. When no
 * preset matches, they fall back to a formatted time. Equality compares the chrono flag and the
 * time, and IsCustom uses it to test the settings against each preset shown by the picker. Only
 * PlayerTime and the chrono flag are serialized; every other member is computed on each access.
 */
using System;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Game
{
    [Serializable]
    public class ClassicTimeSettings : TimeSettings
    {
        public ClassicTimeSettings(int playerTime, bool isChronoEnabled) : base(isChronoEnabled)
        {
            PlayerTime = playerTime;
        }

        [JsonIgnore]
        public static ClassicTimeSettings DefaultValue => BuildDefault(ClassicTimeMode.STANDARD);

        /// <summary>
        /// Always enables the chrono, even for NO_CHRONO, whereas ConvertFromTimeMode disables it
        /// there. So BuildDefault(NO_CHRONO) gives time 0 with the chrono on.
        /// </summary>
        public static ClassicTimeSettings BuildDefault(ClassicTimeMode timeMode)
        {
            return new ClassicTimeSettings(ClassicTimeModeHelper.GetTimeSeconds(timeMode), true);
        }

        /// <summary>
        /// 600 seconds matches none of the preset times (1200, 720, 420), so CorrespondingTimeMode
        /// is null and the name shows as a formatted time.
        /// </summary>
        public static ClassicTimeSettings BuildCustomDefault()
        {
            return new ClassicTimeSettings(600, true);
        }

        [JsonProperty("player_time")]
        public int PlayerTime { get; }

        [JsonIgnore]
        public override int Time => PlayerTime;

        /// <summary>
        /// Every branch, preset or not, returns DisplayName.
        /// </summary>
        [JsonIgnore]
        public string Abbreviation
        {
            get
            {
                if (CorrespondingTimeMode is ClassicTimeMode timeMode)
                {
                    switch (timeMode)
                    {
                        case ClassicTimeMode.STANDARD:
                            return DisplayName;
                        case ClassicTimeMode.OFFICIAL:
                            return DisplayName;
                        case ClassicTimeMode.FAST:
                            return DisplayName;
                        case ClassicTimeMode.NO_CHRONO:
                            return DisplayName;
                    }

                    Tools.AssertTool.ShouldNotBeCalled();
                    return null;
                }

                return DisplayName;
            }
        }

        /// <summary>
        /// The time comes from OnlineBotHelper for the given bot level, and the chrono is always
        /// on.
        /// </summary>
        public static ClassicTimeSettings BuildBotValue(bool isLocal, int botLevel)
        {
            return new ClassicTimeSettings(ClientServer.OnlineBotHelper.GetBotTime(isLocal, botLevel), true);
        }

        /// <summary>
        /// Presets show their duration as short text, while NO_CHRONO and custom times fall back to
        /// DisplayName.
        /// </summary>
        [JsonIgnore]
        public override string DisplayExplanation
        {
            get
            {
                if (CorrespondingTimeMode is ClassicTimeMode timeMode)
                {
                    switch (timeMode)
                    {
                        case ClassicTimeMode.STANDARD:
                            return "20 min.";
                        case ClassicTimeMode.OFFICIAL:
                            return "12 min.";
                        case ClassicTimeMode.FAST:
                            return "7 min.";
                        case ClassicTimeMode.NO_CHRONO:
                            return DisplayName;
                    }

                    Tools.AssertTool.NotImplemented();
                    return null;
                }

                return DisplayName;
            }
        }

        /// <summary>
        /// Returns false only when these settings equal, by time and chrono flag, a preset listed
        /// in TimeSettingsPickerLayout.DisplayedTimeModeValues. A preset that the picker does not
        /// display therefore counts as custom.
        /// </summary>
        [JsonIgnore]
        public override bool IsCustom
        {
            get
            {
                foreach (ClassicTimeMode timeMode in Modal.TimeSettingsPickerLayout.DisplayedTimeModeValues)
                    if (ConvertFromTimeMode(timeMode).Equals(this))
                        return false;
                return true;
            }
        }

        /// <summary>
        /// Disables the chrono only for NO_CHRONO. Its result has time 0, and the time still
        /// matters for Equals(o), which compares time even when the chrono is off.
        /// </summary>
        public static ClassicTimeSettings ConvertFromTimeMode(ClassicTimeMode timeMode)
        {
            return new ClassicTimeSettings(ClassicTimeModeHelper.GetTimeSeconds(timeMode), !(timeMode == ClassicTimeMode.NO_CHRONO));
        }
        
        /// <summary>
        /// Returns 1 for every preset and for custom times. It returns 0 only for a matched enum
        /// value that has no case here.
        /// </summary>
        [JsonIgnore]
        public override int TimeModeMaxLinesNumber
        {
            get
            {
                if (CorrespondingTimeMode is ClassicTimeMode timeMode)
                {
                    switch (timeMode)
                    {
                        case ClassicTimeMode.STANDARD:
                        case ClassicTimeMode.OFFICIAL:
                        case ClassicTimeMode.FAST:
                        case ClassicTimeMode.NO_CHRONO:
                            return 1;
                    }

                    return 0;
                }

                return 1;
            }
        }
        
        /// <summary>
        /// Walks the values in enum order, and the first match wins. With the chrono off, only
        /// NO_CHRONO can match, whatever PlayerTime is. With the chrono on, NO_CHRONO is skipped
        /// and PlayerTime must equal a preset's seconds exactly. Examples: chrono on with 720 gives
        /// OFFICIAL; chrono on with 600 gives null; chrono on with 0 also gives null, because the
        /// NO_CHRONO entry is skipped.
        /// </summary>
        [JsonIgnore]
        public ClassicTimeMode? CorrespondingTimeMode
        {
            get
            {
                ClassicTimeMode? res = null;
                foreach (ClassicTimeMode timeMode in ClassicTimeModeHelper.AllValues())
                {
                    if (timeMode == ClassicTimeMode.NO_CHRONO)
                    {
                        if (IsChronoEnabled)
                        {
                            continue;
                        }

                        res = ClassicTimeMode.NO_CHRONO;
                        break;
                    }

                    if (IsChronoEnabled && PlayerTime == ClassicTimeModeHelper.GetTimeSeconds(timeMode))
                    {
                        res = timeMode;
                        break;
                    }
                }

                return res;
            }
        }

        [JsonIgnore]
        public override string DisplayName
        {
            get
            {
                if (CorrespondingTimeMode is ClassicTimeMode timeMode)
                {
                    return ClassicTimeModeHelper.GetDisplayName(timeMode);
                }

                // For a custom time, the seconds are converted to milliseconds for
                // FormatMsToMinSec, and a trailing period is appended.
                return Tools.TimeTool.FormatMsToMinSec(PlayerTime * 1000, false, false) + ".";
            }
        }

        /// <summary>
        /// A preset gives its display name and a custom time gives "Autre", each followed by the
        /// seconds in parentheses through HandlePlural. NO_CHRONO has no picker text: it asserts
        /// and returns null.
        /// </summary>
        [JsonIgnore]
        public string PickerDisplayText
        {
            get
            {
                string res;
                if (CorrespondingTimeMode is ClassicTimeMode timeMode)
                {
                    if (timeMode == ClassicTimeMode.NO_CHRONO)
                    {
                        Tools.AssertTool.ShouldNotBeCalled();
                        return null;
                    }
                }
                else
                {
                    res = "Autre";
                    return res + " (" + Tools.TextTool.HandlePlural(PlayerTime, new[] {"seconde"}) + ")";
                }

                res = DisplayName;
                return res + " (" + Tools.TextTool.HandlePlural(PlayerTime, new[] {"seconde"}) + ")";
            }
        }

        /// <summary>
        /// The chrono flags must match. The time is then compared only when the chrono is on or
        /// when the flag asks for it. Example: two settings with the chrono off and times 0 and 600
        /// are equal when the flag is false, and unequal when it is true.
        /// </summary>
        public override bool Equals(object o, bool compareTimeEvenIfChronoDisabled)
        {
            if (this == o) return true;

            if (o == null || GetType() != o.GetType()) return false;

            ClassicTimeSettings that = (ClassicTimeSettings) o;

            if (IsChronoEnabled != that.IsChronoEnabled) return false;
            if (PlayerTime != that.PlayerTime && (IsChronoEnabled || compareTimeEvenIfChronoDisabled)) return false;

            return true;
        }

        /// <summary>
        /// Compares times even when the chrono is off, which keeps this consistent with
        /// GetHashCode, since the hash always includes PlayerTime.
        /// </summary>
        public override bool Equals(object o)
        {
            return Equals(o, true);
        }

        /// <summary>
        /// Combines both fields with a multiplier of 31, so objects equal under Equals(o) hash
        /// equally.
        /// </summary>
        public override int GetHashCode()
        {
            int result = PlayerTime.GetHashCode();
            result = 31 * result + IsChronoEnabled.GetHashCode();
            return result;
        }

        /// <summary>
        /// Thresholds are checked from the largest down. Examples: 720 gives 60, 90 gives 30, 45
        /// gives 10, and 15 or 0 gives 0.
        /// </summary>
        [JsonIgnore]
        public override int AlertTimeFromEnd
        {
            get
            {
                if (Time >= 120)
                {
                    return 60;
                }

                if (Time >= 60)
                {
                    return 30;
                }

                if (Time >= 20)
                {
                    return 10;
                }

                return 0;
            }
        }
    }
}
