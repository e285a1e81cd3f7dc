/*
 * Holds an immutable bundle of game settings, the joker flag and OdsNum, serialized under short
 * keys. It can be built from a server backup record. Corresponds compares two bundles field by
 * field.
 */
using System;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Game
{
    [Serializable]
    public class GlobalGameSettings
    {
        [JsonProperty("settings")] public GameSettings GameSettings { get; }

        [JsonProperty("joker")] public bool IsJokerGame { get; }

        [JsonProperty("ods")] public int OdsNum { get; }

        [Newtonsoft.Json.JsonConstructor]
        public GlobalGameSettings(GameSettings gameSettings, bool isJokerGame, int odsNum)
        {
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
        }

        public GlobalGameSettings(ServerBackup.GameSettingsInBackupJson gameSettingsJson)
            : this(gameSettingsJson.GameSettings, gameSettingsJson.IsJokerGame, gameSettingsJson.OdsNum)
        {
        }

        /// <summary>
        /// Passes true to GameSettings.Equals, so the bonus values are compared up to
        /// MaxPlayedLettersNumber instead of 10, while the joker flag and OdsNum must match
        /// exactly.
        /// </summary>
        public virtual bool Corresponds(GlobalGameSettings otherGameSettings)
        {
            if (!GameSettings.Equals(otherGameSettings.GameSettings, true)) return false;
            if (IsJokerGame != otherGameSettings.IsJokerGame) return false;
            if (OdsNum != otherGameSettings.OdsNum) return false;

            return true;
        }
    }
}
