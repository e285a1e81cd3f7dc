/*
 * Classic settings for a mode that adds a matchmaking flag and defaults to a private, solo room. A
 * static property rebuilds the settings from stored player preferences.
 */
using System;
using Newtonsoft.Json;
using Tools;
using UnityEngine;

namespace Game
{
    [Serializable]
    public class ClassicDgSettings : ClassicBaseSettings
    {

        private const bool DEFAULT_IS_ROOM_PUBLIC = false;
        private const bool DEFAULT_PLAY_IN_TEAM = false; 

        public ClassicDgSettings(bool canConsultDictionary, bool isRanked, bool isMatchmaking, bool isRoomPublic = DEFAULT_IS_ROOM_PUBLIC, bool playInTeam = DEFAULT_PLAY_IN_TEAM) : base(isRoomPublic, playInTeam, canConsultDictionary, isRanked)
        {
            IsMatchmaking = isMatchmaking;
        }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft serializes it under its property name.
        /// </summary>
        public bool IsMatchmaking { get; set; }

        [JsonIgnore]
        public static ClassicDgSettings StoredDgClassicSettings
        {
            get
            {
                // Both flags are read in one batch. A missing key reads as 0, i.e. false.
                // Matchmaking is forced to false and the room defaults apply.
                return PlayerPrefsTool.ReadBatch(() =>
                {
                    var storedCanConsultDictionary =
                        PlayerPrefs.GetInt("stored_classic_dg_settings_can_consult_dictionary_key", 0) == 1;
                    var storedIsRanked =
                        PlayerPrefs.GetInt("stored_classic_dg_settings_is_ranked_key", 0) == 1;
                    return new ClassicDgSettings(storedCanConsultDictionary,
                        storedIsRanked, false, DEFAULT_IS_ROOM_PUBLIC, DEFAULT_PLAY_IN_TEAM);
                });
            }
        }
    }
}
