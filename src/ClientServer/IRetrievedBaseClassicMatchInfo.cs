/*
 * Read-only view of a match retrieved from backup: its state, game context, players, dates, scores
 * and settings.
 */
using System;
using System.Collections.Generic;
using Game;
using ServerBackup;
using Tools;

namespace ClientServer
{
    public interface IRetrievedBaseClassicMatchInfo
    {
        int MatchId { get; }
        MatchState State { get; }
        GameContextBackupJson GameContext { get; }
        List<PlayerInfoInBackupJson> Players { get; }
        DateTime? AdjournmentDate { get; }
        DateTime StartDate { get; }
        List<int> Scores { get; }
        bool IsRanked { get; }
        GlobalGameSettings GlobalGameSettings { get; }
        string ForfeitPlayerId { get; }
        string PlayerIdAskingForCancel { get; }

        /// <summary>
        /// Default interface method that matches the same way as the room search: lowercased text,
        /// diacritics removed through TextTool, and a substring test on the first name or a
        /// non-null last name. Null player entries are skipped, and an empty search string matches
        /// any remaining player.
        /// </summary>
        public bool ContainsPlayer(string searchString)
        {
            foreach (var player in Players) {
                if (player != null) {
                    if (TextTool.RemoveDiacritics(player.FirstName.ToLower())
                            .Contains(TextTool.RemoveDiacritics(searchString.ToLower())) ||
                        player.LastName != null && TextTool.RemoveDiacritics(player.LastName.ToLower())
                            .Contains(TextTool.RemoveDiacritics(searchString.ToLower())))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
