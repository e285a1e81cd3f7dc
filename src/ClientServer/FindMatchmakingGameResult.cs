/*
 * Carries one matchmaking search outcome: an error message, a list of available game settings, or
 * a match to join. Each is set by its own constructor while the others stay null.
 */
using System.Collections.Generic;
using Game;
using ServerBackup;

namespace ClientServer
{
    public class FindMatchmakingGameResult
    {
        public FindMatchmakingGameResult(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public FindMatchmakingGameResult(IEnumerable<GlobalGameSettings> matchmakingGameSettings)
        {
            AvailableGameSettings = matchmakingGameSettings;
        }

        public FindMatchmakingGameResult(RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson> match)
        {
            MatchToJoin = match;
        }

        public string ErrorMessage { get; }
        public IEnumerable<GlobalGameSettings> AvailableGameSettings { get; }
        public RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson> MatchToJoin { get; }

        public bool HasMatchBeenFound => MatchToJoin != null;
        /// <summary>
        /// Also true for the settings-list constructor, because it leaves both the error and the
        /// match null.
        /// </summary>
        public bool HasMatchsListBeenRetrieved => ErrorMessage == null && !HasMatchBeenFound;
    }
}
