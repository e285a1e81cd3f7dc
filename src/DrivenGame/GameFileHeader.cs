/*
 * Holds the header of a game file: dictionary version, vocabulary level, game settings and whether
 * it is a joker game. ToString writes it as two '/'-separated lines, and IsFirstLineValid checks
 * the first of these lines.
 */
using System;
using Game;
using Utils;

namespace DrivenGame {
    public sealed class GameFileHeader {
        // DEPENDENCIE: GameFileHandler et GameModeSelectionMenu doivent être mis à jour en cas de changement du séparateur.
        public const char GAME_MODE_SEPARATOR = '/';

        public VocLevel VocLevel { get; private set; } = VocLevel.ADULT;

        public GameFileHeader(string odsVersion, GameSettings gameSettings, bool isJokerGame, VocLevel vocLevel) {
            OdsVersion = odsVersion;
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            VocLevel = vocLevel;
        }

        public GameFileHeader() { }

        public GameSettings GameSettings { get; private set; }

        public bool IsJokerGame { get; private set; }

        public string OdsVersion { get; private set; }

        public void SetGameSettings(GameSettings gameSettings, bool isJokerGame) {
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
        }

        public void SetVocLevel(VocLevel vocLevel) {
            VocLevel = vocLevel;
        }

        public void SetOdsVersion(string odsVersion) {
            OdsVersion = odsVersion;
        }

        /// <summary>
        /// Valid means the part before the first '/' is two dot-separated integers and the line
        /// holds at most one '/'. "8.0/x" and "8.0" pass, while "8/x", "8.a/x" and "8.0/x/y" fail.
        /// </summary>
        public static bool IsFirstLineValid(string line) {
            var headerParts = line.Split(GAME_MODE_SEPARATOR);
            var odsVersionNumbers = headerParts[0].Split('.');

            int? odsMajorVersion = null, odsMinorVersion = null;
            if (odsVersionNumbers.Length == 2)
                try {
                    odsMajorVersion = int.Parse(odsVersionNumbers[0]);
                    odsMinorVersion = int.Parse(odsVersionNumbers[1]);
                } catch (Exception) { }

            return odsMajorVersion != null && odsMinorVersion != null && headerParts.Length <= 2;
        }

        public static string GetIsJokerGameDisplayName(bool isJokerGame) {
            return isJokerGame ? "Joker" : "Normal";
        }

        /// <summary>
        /// The first line is the version and the level display name, and the second is the settings
        /// display name, "Joker" or "Normal", then the bonus values. With one '/', the first line
        /// matches what IsFirstLineValid accepts.
        /// </summary>
        public override string ToString() {
            var secondLine = GameSettings.GetDisplayName(false, false) + GAME_MODE_SEPARATOR +
                             GetIsJokerGameDisplayName(IsJokerGame);

            return OdsVersion + GAME_MODE_SEPARATOR + VocLevelHelper.GetDisplayName(VocLevel, false) + "\n" +
                   secondLine + GAME_MODE_SEPARATOR +
                   GameSettings.ScrabbleBonusValues.ToFileString(GameSettings.MaxPlayedLettersNumber);
        }
    }
}
