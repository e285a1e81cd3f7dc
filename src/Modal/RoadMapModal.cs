/*
 * Shows a per-game sheet of round results, either for both players or for one, inside a scrollable
 * modal. InitAndDisplay stores the players, the player filter and the ranked flag, and then fills
 * the table for the current platform. Later, UpdateRoadMap rebuilds that table and its title from
 * the same stored state, so InitAndDisplay must run first. The title is built from the shared
 * client's end-of-game state: winners, forfeits and Elo changes. GetPlayersResultState is public
 * and static, so other code can also use it to label both players' results.
 */
using ClientServer;
using Managers.UiManager;
using System;
using System.Collections.Generic;
using System.Linq;
using UiUtils;
using UnityEngine;
using Utils;

namespace Modal
{
    public class RoadMapModal : ButtonsModal
    {
        /// <summary>
        /// Only one of the two tables is shown at a time; GlobalTable picks the mobile one on
        /// mobile and the desktop one otherwise.
        /// </summary>
        public RoadMapGlobalTable desktopGlobalTable;
        public RoadMapGlobalTable mobileGlobalTable;
        public const int BaseTextSize = 24;

        private static ClassicClient CurrentClient => CommonUiManager.CurrentClient;
        private RoadMapGlobalTable GlobalTable => Tools.PlatformTool.IsMobile ? mobileGlobalTable : desktopGlobalTable;

        private OnlinePlayer LeftPlayer { get; set; }
        private OnlinePlayer RightPlayer { get; set; }
        private string PlayerIdToDisplay { get; set; }
        public bool IncludeSumup { get; set; }
        private bool IsRanked { get; set; }

        /// <summary>
        /// Returns without showing anything when no client is active. A null playerIdToDisplay
        /// means the combined sheet for both players, so IncludeSumup becomes true.
        /// </summary>
        public void InitAndDisplay(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer, string playerIdToDisplay, Dictionary<int, ClassicRoundResult> roundResults, bool isRanked, bool isGameEnded, bool isDelayedGame)
        {
            if (CurrentClient == null)
            {
                return;
            }

            LeftPlayer = leftPlayer;
            RightPlayer = rightPlayer;
            PlayerIdToDisplay = playerIdToDisplay;
            IncludeSumup = playerIdToDisplay == null;
            IsRanked = isRanked;
            // The layout is built before the base display call so the scroll clamp already knows
            // the table's height when the modal opens.
            InitLayout(roundResults, isGameEnded, isDelayedGame);
            InitAndDisplay(GetTitle(IncludeSumup, LeftPlayer, RightPlayer, PlayerIdToDisplay, IsRanked), null);
        }

        private void InitLayout(Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded, bool isDelayedGame)
        {
            // Both tables are toggled each time, so the hidden one never stays active after a
            // rebuild.
            desktopGlobalTable.gameObject.SetActive(Tools.PlatformTool.IsDesktop);
            mobileGlobalTable.gameObject.SetActive(Tools.PlatformTool.IsMobile);
            GlobalTable.Init(LeftPlayer, RightPlayer, PlayerIdToDisplay, roundResults, IncludeSumup, isGameEnded, isDelayedGame);
            RefreshScrollClamp();
        }

        protected override float GetScrollableContentHeight()
        {
            // Adds a 4-unit margin to the table's own height so the scroll area does not cut off
            // its last row.
            return GlobalTable.GetScrollableContentHeight() + 4;
        }

        /// <summary>
        /// Unlike InitAndDisplay, this closes an already open modal when the client is gone,
        /// because the title and results both depend on it.
        /// </summary>
        public void UpdateRoadMap(Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded, bool isDelayedGame)
        {
            if (CurrentClient == null)
            {
                Dismiss();
                return;
            }

            UpdateTitle();
            InitLayout(roundResults, isGameEnded, isDelayedGame);
        }

        private void UpdateTitle()
        {
            UpdateTitle(GetTitle(IncludeSumup, LeftPlayer, RightPlayer, PlayerIdToDisplay, IsRanked));
        }

        /// <summary>
        /// Tablets always get MID_WIDE and phones always FULL_SCREEN; on other platforms the
        /// two-player sheet gets FULL_SCREEN and a single-player sheet WIDE.
        /// </summary>
        protected override ModalWidth ModalWidth => Tools.PlatformTool.IsTablet ? ModalWidth.MID_WIDE : (Tools.PlatformTool.IsPhone ? ModalWidth.FULL_SCREEN : (IncludeSumup ? ModalWidth.FULL_SCREEN : ModalWidth.WIDE));

        private static string GetTitle(bool includeSumup, IOnlinePlayer leftPlayer, IOnlinePlayer rightPlayer, string playerIdToDisplay, bool isRanked)
        {
            var playersResultState = GetPlayersResultState(leftPlayer, rightPlayer);
            if (includeSumup)
            {
                return "Feuille de match";
            }
            // For a single-player sheet, the displayed player is matched against the left player's
            // id; any other id falls to the right player.
            bool isLeftPlayer = leftPlayer.Id == playerIdToDisplay;
            string playerName = isLeftPlayer ? leftPlayer.TruncatedName : rightPlayer.TruncatedName;
            GameResultPlayerState playerResultState = isLeftPlayer ? playersResultState.first : playersResultState.second;
            
            // The result suffix is added only once the game has ended. For example, a right player
            // who lost gets DEFAULT, which the switch renders as "défaite", followed by the rank
            // and Elo part when the game is ranked.
            return "Feuille de route de " + playerName + (CurrentClient.IsGameEnded ? GetPlayerStateTitleText(playerResultState) : "") + GetPlayerEloTitleText(isLeftPlayer ? leftPlayer : rightPlayer, isRanked);
        }

        public static Pair<GameResultPlayerState, GameResultPlayerState> GetPlayersResultState(IOnlinePlayer leftPlayer, IOnlinePlayer rightPlayer)
        {
            var client = CurrentClient;
            if (client == null)
            {
                // Without a client, neither player can be labelled, so both get DEFAULT.
                return new(GameResultPlayerState.DEFAULT, GameResultPlayerState.DEFAULT);
            }

            List<string> winnerPlayersIds = client.IsGameEnded ? client.GetWinnerPlayersIds() : null;
            // A single winner makes that player WIN; otherwise a forfeit gives FORFEIT; otherwise
            // several winners give DRAW. For example, winners [left id] gives left WIN, and an
            // unfinished game (null list) gives DEFAULT unless the player forfeited.
            var leftPlayerResultState = winnerPlayersIds != null && winnerPlayersIds.Count == 1 && winnerPlayersIds.Contains(leftPlayer.Id) ? GameResultPlayerState.WIN : (client.IsForfeit(leftPlayer.Id) ? GameResultPlayerState.FORFEIT : (winnerPlayersIds != null && winnerPlayersIds.Count > 1 ? GameResultPlayerState.DRAW : GameResultPlayerState.DEFAULT));
            // Same order as for the left player, with every check also guarded against a missing
            // right player, which then ends as DEFAULT. The draw test here needs exactly two
            // winners.
            var rightPlayerResultState = rightPlayer != null && winnerPlayersIds != null && winnerPlayersIds.Count == 1 && winnerPlayersIds.Contains(rightPlayer.Id) ? GameResultPlayerState.WIN : (rightPlayer != null && client.IsForfeit(rightPlayer.Id) ? GameResultPlayerState.FORFEIT : (winnerPlayersIds != null && rightPlayer != null && winnerPlayersIds.Count == 2 ? GameResultPlayerState.DRAW : GameResultPlayerState.DEFAULT));
            return new(leftPlayerResultState, rightPlayerResultState);
        }

        private static string GetPlayerStateTitleText(GameResultPlayerState resultPlayerState) =>
            " (" + resultPlayerState switch
            {
                GameResultPlayerState.DRAW => "match nul",
                GameResultPlayerState.WIN => "victoire",
                GameResultPlayerState.FORFEIT => "abandon",
                _ => "défaite"
            } + ")";
        
        private static string GetPlayerEloTitleText(IOnlinePlayer player, bool isRanked)
        {
            if (!isRanked)
            {
                return "";
            }
            // A player with no entry in PlayersEloEvol gets no change text, only the rank.
            int? eloEvol = CurrentClient.PlayersEloEvol.ContainsKey(player.Id) ? CurrentClient.PlayersEloEvol[player.Id] : (int?)null;
            // The sign is written explicitly, so 12 becomes "+12", -7 becomes "-7", and 0 becomes
            // "+0".
            string eloEvolText = eloEvol.HasValue ? (eloEvol.Value >= 0 ? "+" : "-") + Mathf.Abs(eloEvol.Value).ToString() : "";
            return " | " + player.RankStr + (string.IsNullOrWhiteSpace(eloEvolText) ? "" : " (" + eloEvolText + ")");
        }
    }
}
