/*
 * Serves as the abstract base for clock settings. It stores and serializes only the chrono flag,
 * and declares the computed members each kind must supply: display texts, time, custom test, line
 * count and alert time.
 */
using System;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Game
{
    [Serializable]
    public abstract class TimeSettings
    {
        protected TimeSettings(bool isChronoEnabled)
        {
            IsChronoEnabled = isChronoEnabled;
        }

        [JsonProperty("is_chrono_enabled")]
        public bool IsChronoEnabled { get; set; }
        
        /// <summary>
        /// Subclasses decide whether the time counts when the chrono is off; setting the flag
        /// forces it to be compared anyway.
        /// </summary>
        public abstract bool Equals(object o, bool compareTimeEvenIfChronoDisabled);
        
        [JsonIgnore]
        public abstract string DisplayName { get; }

        [JsonIgnore]
        public abstract int Time { get; }
        [JsonIgnore]
        public abstract string DisplayExplanation { get; }
        
        [JsonIgnore]
        public abstract bool IsCustom { get; }

        [JsonIgnore]
        public abstract int TimeModeMaxLinesNumber { get; }
        
        [JsonIgnore]
        public abstract int AlertTimeFromEnd { get; }
        
    }
}
