/*
 * JSON backup shapes for match settings, using French property keys in the JSON. A generic base
 * holds the dictionary-consultation and ranked flags and makes each subclass rebuild its Classic
 * settings object from its own fields; both subclasses here do so on each access. Matchmaking
 * settings extend the global game settings with delayed-game settings and tighten how two settings
 * objects are judged compatible. A helper gives display names for matchmaking game types.
 */
using System;
using Game;
using Newtonsoft.Json;

namespace ClientServer
{
    [Serializable]
    public abstract class MatchBaseSettingsBackupJson<Cs> where Cs : ClassicBaseSettings
    {
        [JsonIgnore]
        public abstract Cs ClassicSettings { get; }

        [JsonConstructor]
        public MatchBaseSettingsBackupJson(bool canConsultDictionary, bool isRanked)
        {
            CanConsultDictionary = canConsultDictionary;
            IsRanked = isRanked;
        }

        [JsonProperty("consultation_ods")]
        public bool CanConsultDictionary { get; set; }

        [JsonProperty("ELO")]
        public bool IsRanked { get; set; }
    }

    [Serializable]
    public class MatchDgSettingsBackupJson : MatchBaseSettingsBackupJson<ClassicDgSettings>
    {
        /// <summary>
        /// The constructor sets IsDelayedGame to true, having no parameter for it.
        /// </summary>
        [JsonConstructor]
        public MatchDgSettingsBackupJson(bool canConsultDictionary, bool isRanked, bool isMatchmaking) : base(canConsultDictionary, isRanked)
        {
            IsDelayedGame = true;
            IsMatchmaking = isMatchmaking;
        }

        [JsonProperty("matchmaking")]
        public bool IsMatchmaking { get; set; }

        [JsonProperty("differe")]
        public bool IsDelayedGame { get; set; }

        /// <summary>
        /// Built anew on each access; the two trailing arguments are always false.
        /// </summary>
        [JsonIgnore]
        public override ClassicDgSettings ClassicSettings => new(CanConsultDictionary, IsRanked, IsMatchmaking, false, false);
    }

    [Serializable]
    public class MatchmakingGameSettings : GlobalGameSettings
    {
        [JsonConstructor]
        public MatchmakingGameSettings(ClassicDgSettings settings, GameSettings gameSettings, bool isJokerGame, int odsNum) : base(gameSettings, isJokerGame, odsNum)
        {
            Settings = settings;
        }

        /// <summary>
        /// Copies the game settings, joker flag and ODS number out of an existing
        /// GlobalGameSettings.
        /// </summary>
        public MatchmakingGameSettings(ClassicDgSettings settings, GlobalGameSettings gameSettings) : this(settings, gameSettings.GameSettings, gameSettings.IsJokerGame, gameSettings.OdsNum)
        {
        }

        [JsonProperty("dg_settings")]
        public ClassicDgSettings Settings { get; }

        /// <summary>
        /// Matches only when the base comparison passes, the other object has exactly the same
        /// runtime type, and the ranked and dictionary-consultation flags agree. The matchmaking
        /// flag and the other fields of Settings are not compared.
        /// </summary>
        public override bool Corresponds(GlobalGameSettings otherBaseGameSettings)
        {
            if (!base.Corresponds(otherBaseGameSettings))
            {
                return false;
            }

            // This is an exact type check, so a subclass never matches its parent and the cast
            // below cannot fail.
            if (GetType() != otherBaseGameSettings.GetType())
            {
                return false;
            }

            var otherGameSettings = (MatchmakingGameSettings) otherBaseGameSettings;
            if (Settings.IsRanked != otherGameSettings.Settings.IsRanked || Settings.CanConsultDictionary != otherGameSettings.Settings.CanConsultDictionary)
            {
                return false;
            }

            return true;
        }
    }

    public static class MatchmakingGameTypeHelper
    {
        /// <summary>
        /// Maps each of the three game types to its French label; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetDisplayName(MatchmakingGameType gameType)
        {
            return gameType switch
            {
                MatchmakingGameType.NORMAL => "Normale",
                MatchmakingGameType.ORIGINAL => "Originale",
                MatchmakingGameType.INDIFFERENT => "Indifférent",
                _ => throw new ArgumentOutOfRangeException(nameof(gameType), gameType, null)
            };
        }
    }

    [Serializable]
    public class MatchSettingsBackupJson : MatchBaseSettingsBackupJson<ClassicSettings>
    {
        [JsonConstructor]
        public MatchSettingsBackupJson(string roomName, int contestPenaltyPoints, int additionalMinutePenaltyPoints, bool canConsultDictionary, int? time, bool isContestManual, bool isAdditionalMinuteEnabled, bool playInTeam, bool isRoomPrivate, bool isRanked, bool instantPlay, bool isSpecMode) : base(canConsultDictionary, isRanked)
        {
            RoomName = roomName;
            ContestPenaltyPoints = contestPenaltyPoints;
            AdditionalMinutePenaltyPoints = additionalMinutePenaltyPoints;
            Time = time;
            IsContestManual = isContestManual;
            IsAdditionalMinuteEnabled = isAdditionalMinuteEnabled;
            PlayInTeam = playInTeam;
            IsRoomPrivate = isRoomPrivate;
            InstantPlay = instantPlay;
            IsSpecMode  = isSpecMode;
        }

        [JsonProperty("nom")]
        public string RoomName { get; set; }

        [JsonProperty("penalite_conteste")]
        public int ContestPenaltyPoints { get; set; }

        [JsonProperty("penalite_minute")]
        public int AdditionalMinutePenaltyPoints { get; set; }

        [JsonProperty("temps")]
        public int? Time { get; set; }

        /// <summary>
        /// Null when no time is stored; otherwise a ClassicTimeSettings built from Time with true.
        /// </summary>
        [JsonIgnore]
        public ClassicTimeSettings TimeSettings => Time.HasValue ? new ClassicTimeSettings(Time.Value, true) : null;

        [JsonProperty("contestation_manuelle")]
        public bool IsContestManual { get; set; }

        [JsonProperty("minute_additionnelle")]
        public bool IsAdditionalMinuteEnabled { get; set; }

        [JsonProperty("par_equipes")]
        public bool PlayInTeam { get; set; }

        [JsonProperty("prive")]
        public bool IsRoomPrivate { get; set; }

        [JsonProperty("jeu_immediat")]
        public bool InstantPlay { get; set; }

        [JsonProperty("spectateur")]
        public bool IsSpecMode { get; set; }

        /// <summary>
        /// Built anew on each access. The first argument is the negation of IsRoomPrivate, so a
        /// private room yields false there.
        /// </summary>
        [JsonIgnore]
        public override ClassicSettings ClassicSettings => new(!IsRoomPrivate, PlayInTeam, IsAdditionalMinuteEnabled, AdditionalMinutePenaltyPoints,
            IsContestManual, ContestPenaltyPoints, CanConsultDictionary, IsRanked, InstantPlay);
    }
}
