/*
 * Adds dictionary-consultation and ranked flags to the online room settings. Both flags are fixed
 * at construction and serialized under short JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace Game
{
    [Serializable]
    public abstract class ClassicBaseSettings : OnlineGameSettings
    {

        public ClassicBaseSettings(bool isRoomPublic, bool playInTeam, bool canConsultDictionary, bool isRanked) :
            base(isRoomPublic, playInTeam)
        {
            CanConsultDictionary = canConsultDictionary;
            IsRanked = isRanked;
        }

        [JsonProperty("can_consult_dic")] public bool CanConsultDictionary { get; }

        [JsonProperty("ranked")] public bool IsRanked { get; }
    }
}
