/*
 * Holds a match read back from the backup service: dates, state, id, optional game context,
 * players, match settings, game settings and scores. All of these are fixed at construction. The
 * generic base derives the ranking, the global game settings, the forfeiting player and the player
 * asking for cancellation from those values. The classic subclass adds a tournament id, while the
 * DG subclass only fixes the settings types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Game;
using JetBrains.Annotations;
using Tools;

namespace ServerBackup
{
    /// <summary>
    /// The type parameters are constrained to the game-settings JSON, match-settings JSON and
    /// classic-settings hierarchies, tying the match settings type to its settings class.
    /// </summary>
    public abstract class RetrievedBaseClassicMatchInfo<Gsb, Msb, Cs> : IRetrievedBaseClassicMatchInfo
        where Gsb : GameSettingsInBackupJson where Msb : MatchBaseSettingsBackupJson<Cs> where Cs : ClassicBaseSettings
    {
        public RetrievedBaseClassicMatchInfo(DateTime startDate, [CanBeNull] DateTime? endDate, MatchState state,
                                             int matchId, DateTime? adjournmentDate,
                                             [CanBeNull] GameContextBackupJson gameContext,
                                             List<PlayerInfoInBackupJson> players, Msb matchSettings,
                                             Gsb gameSettingsBackup, List<int> scores)
        {
            StartDate = startDate;
            EndDate = endDate;
            State = state;
            MatchId = matchId;
            AdjournmentDate = adjournmentDate;
            GameContext = gameContext;
            Players = players;
            MatchSettings = matchSettings;
            GameSettingsBackup = gameSettingsBackup;
            Scores = scores;
        }

        public List<int> Scores { get; }

        public bool IsRanked => MatchSettings.IsRanked;

        /// <summary>
        /// Builds a new GlobalGameSettings object on every read.
        /// </summary>
        public GlobalGameSettings GlobalGameSettings => new GlobalGameSettings(GameSettingsBackup);

        /// <summary>
        /// Returns the first player, in list order, with a positive forfeit round, or null if there
        /// is none. For example, forfeit rounds [0, 7] give the second player's id.
        /// </summary>
        public string ForfeitPlayerId => Players.Where(player => player.ForfeitRoundNum > 0)
                                                .Select(player => player.Id)
                                                .FirstOrDefault();

        /// <summary>
        /// Null when there is no context or the index is -1 or lower; otherwise the index must lie
        /// within Players. For example, index 1 gives Players[1].Id.
        /// </summary>
        public string PlayerIdAskingForCancel => GameContext == null || GameContext.PlayerAskingForCancelIndex <= -1
                                                     ? null
                                                     : Players[GameContext.PlayerAskingForCancelIndex].Id;

        public DateTime StartDate { get; }

        [CanBeNull]
        public DateTime? EndDate { get; }

        public MatchState State { get; }

        public int MatchId { get; }

        [CanBeNull]
        public DateTime? AdjournmentDate { get; }

        [CanBeNull]
        public GameContextBackupJson GameContext { get; }

        public List<PlayerInfoInBackupJson> Players { get; }

        public Msb MatchSettings { get; }

        public Gsb GameSettingsBackup { get; }
    }

    public class RetrievedClassicMatchInfo<Gsb> : RetrievedBaseClassicMatchInfo<Gsb, MatchSettingsBackupJson,
        ClassicSettings>, IRetrievedClassicMatchInfo where Gsb : GameSettingsInBackupJson
    {
        /// <summary>
        /// Scores defaults to null when the argument is omitted.
        /// </summary>
        public RetrievedClassicMatchInfo(DateTime startDate, [CanBeNull] DateTime? endDate, MatchState state,
                                         int matchId, int? tournamentId, DateTime? adjournmentDate,
                                         [CanBeNull] GameContextBackupJson gameContext,
                                         List<PlayerInfoInBackupJson> players, MatchSettingsBackupJson matchSettings,
                                         Gsb gameSettingsBackup, List<int> scores = null) : base(startDate, endDate,
            state, matchId, adjournmentDate, gameContext, players, matchSettings, gameSettingsBackup, scores) =>
            TournamentId = tournamentId;

        public int? TournamentId { get; }
    }

    public class RetrievedDgClassicMatchInfo<Gsb> : RetrievedBaseClassicMatchInfo<Gsb, MatchDgSettingsBackupJson,
                                                ClassicDgSettings>, IRetrievedDgClassicMatchInfo
        where Gsb : GameSettingsInBackupJson
    {
        /// <summary>
        /// Adds nothing to the base except fixing the settings to the DG types and leaving out a
        /// tournament id.
        /// </summary>
        public RetrievedDgClassicMatchInfo(DateTime startDate, [CanBeNull] DateTime? endDate, MatchState state,
                                           int matchId, DateTime? adjournmentDate,
                                           [CanBeNull] GameContextBackupJson gameContext,
                                           List<PlayerInfoInBackupJson> players, MatchDgSettingsBackupJson matchSettings,
                                           Gsb gameSettingsBackup, List<int> scores = null) : base(startDate, endDate,
            state, matchId, adjournmentDate, gameContext, players, matchSettings, gameSettingsBackup, scores)
        {
        }
    }
}
