/*
 * Displays an Elo ranking list in a modal. It switches between the top of the ranking and the
 * asker's own neighbourhood. Each show or refresh stores the view mode, the asker id and the row
 * count, then rebuilds rows from a prefab. The positive button always names the other view and
 * asks MainMenuManager to fetch it. The scroll height is computed from the row count.
 */
using System;
using System.Collections.Generic;
using ClientServer;
using Managers.MainMenu;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class PlayersRankingModal : AskModal
    {
        public GameObject rowPrefab;
        public GameObject content;
        public ScrollRect scrollRect;

        public PlayerRankingRow titleRankingRow;

        private bool IsTopRanking { get; set; }
        private string AskerPlayerId { get; set; }
        private Dictionary<string, ClassicOnlinePlayer> Players { get; set; }
        private int ItemsNumber { get; set; }

        public void InitAndDisplay(IReadOnlyDictionary<string, ClassicOnlinePlayer> players, List<PlayerRank> playerRanks, bool isTopRanking, string askerPlayerId)
        {
            Init(players, playerRanks, isTopRanking, askerPlayerId);
            // The title names the current view and the button names the opposite one, which
            // SwitchPlayersRanking then requests.
            InitAndDisplay(GetTitle(isTopRanking), null, GetTitle(!isTopRanking), SwitchPlayersRanking, displayCrossToQuit: true);
        }

        /// <summary>
        /// Refreshes an already displayed modal with new data, updating the title and button text
        /// that the first display set.
        /// </summary>
        public void UpdateListView(IReadOnlyDictionary<string, ClassicOnlinePlayer> players, List<PlayerRank> playerRanks, bool isTopRanking, string askerPlayerId)
        {
            Init(players, playerRanks, isTopRanking, askerPlayerId);

            UpdateTitle(isTopRanking);
            UpdateButtonText(isTopRanking);
        }

        private void Init(IReadOnlyDictionary<string, ClassicOnlinePlayer> players, IReadOnlyList<PlayerRank> playerRanks, bool isTopRanking, string askerPlayerId)
        {
            // ItemsNumber must be set before UpdateListView, because RefreshScrollClamp there
            // relies on GetScrollableContentHeight, which reads it.
            ItemsNumber = playerRanks.Count;
            IsTopRanking = isTopRanking;
            AskerPlayerId = askerPlayerId;
            InitTitleRow();
            UpdateListView(players, playerRanks);
        }

        private void InitTitleRow()
        {
            titleRankingRow.InitAsTitle();
        }

        private static string GetTitle(bool isTopRanking)
        {
            return isTopRanking ? "Haut du classement" : "Votre classement";
        }

        private void UpdateTitle(bool isTopRanking)
        {
            var title = GetTitle(isTopRanking);
            UpdateTitle(title);
        }

        private void UpdateButtonText(bool isTopRanking)
        {
            var text = GetTitle(!isTopRanking);
            positiveButtonText.text = text;
        }

        private void SwitchPlayersRanking()
        {
            MainMenuManager.TryRetrieveRanking(!IsTopRanking);
        }

        private void UpdateListView(IReadOnlyDictionary<string, ClassicOnlinePlayer> players, IReadOnlyList<PlayerRank> playerRanks)
        {
            ClearContent();

            for (var index = 0; index < playerRanks.Count; index++)
            {
                var playerRank = playerRanks[index];
                // A rank is shown only on the first row of a tie. Ranks 1, 2, 2, 4 display as 1,
                // 2, blank, 4.
                var shouldDisplayRank = index == 0 || playerRanks[index - 1].Rank != playerRank.Rank;
                // Marks the asker's own row so it can be highlighted.
                var isAsker = playerRank.PlayerId.Equals(AskerPlayerId);
                var playerLabel = GetPlayerLabel(players, playerRank);
                var rankingItem = new PlayerRankingItem(playerLabel, shouldDisplayRank ? playerRank.Rank : null, playerRank.Elo, isAsker);
                InstantiateTool.InstantiatePrefab<PlayerRankingRow>(rowPrefab, content)
                    .Init(rankingItem);
            }

            RefreshScrollClamp();
            LayoutTool.ScrollToTop(scrollRect);
        }

        private void ClearContent()
        {
            foreach (Transform child in content.transform)
            {
                // Destroy is deferred to the end of the frame, so old rows still exist while new
                // ones are added. The height uses ItemsNumber rather than the child count.
                Destroy(child.gameObject);
            }
        }

        private static string GetPlayerLabel(IReadOnlyDictionary<string, ClassicOnlinePlayer> players, PlayerRank playerRank)
        {
            // Label fallback order: known player's complete name, then a bot name with " (robot)",
            // then the raw id in parentheses.
            if (players.TryGetValue(playerRank.PlayerId, out var player))
            {
                return player.CompleteName;
            }
            if (OnlineBotHelper.IsBot(playerRank.PlayerId))
            {
                return OnlineBotHelper.GetBotName(playerRank.PlayerId) + " (robot)";
            }
            return "(" + playerRank.PlayerId + ")";
        }

        protected override float GetOutsideScrollClampHeight()
        {
            return base.GetOutsideScrollClampHeight()
                   + 2f
                   + 40f;
        }

        protected override float GetScrollableContentHeight()
        {
            // Rows are 40 high with 5 between them; for example, 10 items give 400 + 45 = 445.
            return ItemsNumber * 40 + (ItemsNumber - 1) * 5;
        }
    }
}
