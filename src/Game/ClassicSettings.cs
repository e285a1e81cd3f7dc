/*
 * Holds the full option set for a classic room on top of the base room flags: an additional minute
 * with a penalty, a contest mode with a penalty, dictionary use, ranked play and instant play.
 * Every option is fixed at construction. Three static properties build presets. One reads stored
 * preferences. A training preset reads the same keys but forces contest off, the contest penalty
 * to zero and ranked to false. An online-bot preset fixes everything except instant play.
 * GetContestTimeMs gives the length of the contest window.
 */
using System;
using Newtonsoft.Json;
using Tools;
using UnityEngine;

namespace Game
{
    [Serializable]
    public class ClassicSettings : ClassicBaseSettings
    {

        /// <summary>
        /// This negative value is the fallback contest penalty when no stored value exists.
        /// </summary>
        [JsonIgnore]
        public const int DEFAULT_CONTEST_PENALTY_POINTS = -5;

        /// <summary>
        /// This is the fallback additional-minute penalty when no stored value exists.
        /// </summary>
        [JsonIgnore]
        public const int DEFAULT_ADDITIONAL_MINUTE_PENALTY = -10;

        public ClassicSettings(bool isRoomPublic, bool playInTeam, bool isAdditionalMinuteEnabled,
            int additionalMinutePenaltyPoints, bool isContestManual, int contestPenaltyPoints, bool canConsultDictionary, bool isRanked, bool instantPlay) :
            base(isRoomPublic, playInTeam, canConsultDictionary, isRanked)
        {
            IsAdditionalMinuteEnabled = isAdditionalMinuteEnabled;
            AdditionalMinutePenaltyPoints = additionalMinutePenaltyPoints;
            IsContestManual = isContestManual;
            ContestPenaltyPoints = contestPenaltyPoints;
            InstantPlay = instantPlay;
        }

        [JsonProperty("additional_minute")]
        public bool IsAdditionalMinuteEnabled { get; }

        [JsonProperty("additional_minute_penalty")]
        public int AdditionalMinutePenaltyPoints { get; }

        [JsonProperty("manual_contest")]
        public bool IsContestManual { get; }

        [JsonProperty("contest_penalty")]
        public int ContestPenaltyPoints { get; }

        [JsonProperty("instant_play")]
        public bool InstantPlay { get; }

        [JsonIgnore]
        public static ClassicSettings StoredClassicSettings
        {
            get
            {
                // All nine values are read in one batch. An int is true only if it equals 1.
                // Missing keys make the room public and the contest manual, and every other flag
                // false. The penalties fall back to -10 and -5.
                return PlayerPrefsTool.ReadBatch(() =>
                {
                    var storedIsRoomPublic = PlayerPrefs.GetInt("stored_is_room_public_key", 1) == 1;
                    var storedPlayInTeam = PlayerPrefs.GetInt("stored_play_in_team_key", 0) == 1;
                    var storedIsAdditionalMinuteEnabled =
                        PlayerPrefs.GetInt("stored_classic_settings_additional_minute_enabled_key", 0) == 1;
                    var storedAdditionalMinutePenaltyPoints =
                        PlayerPrefs.GetInt("stored_classic_settings_additional_minute_penalty_points_key", DEFAULT_ADDITIONAL_MINUTE_PENALTY);
                    var storedContestIsManual =
                        PlayerPrefs.GetInt("stored_classic_settings_is_contest_manual_key", 1) == 1;
                    var storedContestPenaltyPoints =
                        PlayerPrefs.GetInt("stored_classic_settings_contest_penalty_points_key", DEFAULT_CONTEST_PENALTY_POINTS);
                    var storedCanConsultDictionary =
                        PlayerPrefs.GetInt("stored_classic_settings_can_consult_dictionary_key", 0) == 1;
                    var storedIsRanked =
                        PlayerPrefs.GetInt("stored_classic_settings_is_ranked_key", 0) == 1;
                    var storedInstantPlay =
                        PlayerPrefs.GetInt("stored_classic_settings_instant_play_key", 0) == 1;
                    return new ClassicSettings(storedIsRoomPublic, storedPlayInTeam,
                        storedIsAdditionalMinuteEnabled, storedAdditionalMinutePenaltyPoints,
                        storedContestIsManual, storedContestPenaltyPoints,
                        storedCanConsultDictionary,
                        storedIsRanked, storedInstantPlay);
                });
                
            }
        }

        [JsonIgnore]
        public static ClassicSettings StoredTrainingClassicSettings
        {
            get
            {
                return PlayerPrefsTool.ReadBatch(() =>
                {
                    // Uses the same keys as StoredClassicSettings, so a stored preference affects
                    // both presets, except for the fields forced below.
                    var storedIsRoomPublic = PlayerPrefs.GetInt("stored_is_room_public_key", 1) == 1;
                    var storedPlayInTeam = PlayerPrefs.GetInt("stored_play_in_team_key", 0) == 1;
                    var storedIsAdditionalMinuteEnabled =
                        PlayerPrefs.GetInt("stored_classic_settings_additional_minute_enabled_key", 0) == 1;
                    var storedAdditionalMinutePenaltyPoints =
                        PlayerPrefs.GetInt("stored_classic_settings_additional_minute_penalty_points_key", DEFAULT_ADDITIONAL_MINUTE_PENALTY);
                    // Training never uses manual contest, so its penalty is zero, and training is
                    // never ranked.
                    var storedContestIsManual =
                        false;
                    var storedContestPenaltyPoints =
                        0;
                    var storedCanConsultDictionary =
                        PlayerPrefs.GetInt("stored_classic_settings_can_consult_dictionary_key", 0) == 1;
                    var storedIsRanked =
                        false;
                    var storedInstantPlay =
                        PlayerPrefs.GetInt("stored_classic_settings_instant_play_key", 0) == 1;
                    return new ClassicSettings(storedIsRoomPublic, storedPlayInTeam,
                        storedIsAdditionalMinuteEnabled, storedAdditionalMinutePenaltyPoints,
                        storedContestIsManual, storedContestPenaltyPoints,
                        storedCanConsultDictionary,
                        storedIsRanked, storedInstantPlay);
                });
                
            }
        }

        [JsonIgnore]
        public static ClassicSettings StoredOnlineBotClassicSettings
        {
            get
            {
                // The bot preset is public, solo and ranked, with no extra minute, no contest and
                // no dictionary.
                const bool storedIsRoomPublic = true;
                const bool storedPlayInTeam = false;

                const bool storedIsAdditionalMinuteEnabled =
                   false;
                const int storedAdditionalMinutePenaltyPoints =
                    0;
                const bool storedContestIsManual =
              false;
                const int storedContestPenaltyPoints =
                  0;
                const bool storedCanConsultDictionary =
                  false;
                const bool storedIsRanked =
                  true;
                // Instant play is the only value taken from storage here, under the same key as
                // the other presets.
                var storedInstantPlay =
                    PlayerPrefsTool.GetBool("stored_classic_settings_instant_play_key", false);
                return new ClassicSettings(storedIsRoomPublic, storedPlayInTeam,
                        storedIsAdditionalMinuteEnabled, storedAdditionalMinutePenaltyPoints,
                        storedContestIsManual, storedContestPenaltyPoints,
                        storedCanConsultDictionary,
                        storedIsRanked, storedInstantPlay);

            }
        }

        public static int GetContestTimeMs(bool shortTime)
        {
            // Gives 15000 ms for the short window, otherwise 30000 ms.
            return
                shortTime
                 ? 15000
                : 30000;
        }
    }
}
