/*
 * Builds a round-by-round roadmap for one or two players, with an optional sum-up table. It uses a
 * single rounds layout on mobile and left and right player tables on desktop. Init stores the
 * players and results, then toggles each part by round count and the optional player filter,
 * showing a placeholder when nothing is shown. GetScrollableContentHeight then derives the content
 * height from the same state, so Init must run first.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class RoadMapGlobalTable : MonoBehaviour
    {
        /// <summary>
        /// Height of every row in these calculations, and the minimum height when there are no
        /// rounds.
        /// </summary>
        private const int RowHeight = 40;

        public VerticalLayoutGroup mobileVerticalLayout;
        public RoadMapPlayerTable desktopLeftPlayerTable;
        public RoadMapPlayerTable desktopRightPlayerTable;
        public RoadMapSumUpTable sumUpTable;
        public MobileRoadMapRoundsLayout mobileRoadMapRoundsLayout;

        public TMPro.TMP_Text noRoundPlayedText;

        /// <summary>
        /// One physical pixel, converted via LayoutTool.
        /// </summary>
        public static float Spacing => LayoutTool.GetPxPerfectValue(1);
        public static float MobileSpacing => 5;

        private OnlinePlayer LeftPlayer { get; set; }
        private OnlinePlayer RightPlayer { get; set; }
        private string PlayerIdToDisplay { get; set; }
        private Dictionary<int, ClassicRoundResult> RoundResults { get; set; }
        private bool IncludeSumup { get; set; }
        private bool IsGameEnded { get; set; }

        private void Awake()
        {
            noRoundPlayedText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
        }

        public void Init(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer, string playerIdToDisplay, Dictionary<int, ClassicRoundResult> roundResults, bool includeSumup, bool isGameEnded, bool isDelayedGame)
        {
            LeftPlayer = leftPlayer;
            RightPlayer = rightPlayer;
            PlayerIdToDisplay = playerIdToDisplay;
            RoundResults = roundResults;
            IncludeSumup = includeSumup;
            IsGameEnded = isGameEnded;

            var hasRounds = RoundsNumber > 0;
            // With a player filter, only that player's rounds decide whether the placeholder
            // appears.
            var hasRoundsToDisplay = playerIdToDisplay == null ? hasRounds : GetRoundsNumber(playerIdToDisplay) > 0;

            sumUpTable.gameObject.SetActive(hasRounds && includeSumup);
            if (PlatformTool.IsMobile)
            {
                mobileRoadMapRoundsLayout.gameObject.SetActive(true);
                mobileRoadMapRoundsLayout.Init(leftPlayer, rightPlayer, playerIdToDisplay, roundResults, isGameEnded, isDelayedGame);
            }
            else
            {
                // Each desktop table appears only when rounds exist and its player passes the
                // filter; the right one also needs a right player.
                desktopLeftPlayerTable.gameObject.SetActive(hasRounds && (playerIdToDisplay == null || leftPlayer.PlayerId == PlayerIdToDisplay));
                desktopRightPlayerTable.gameObject.SetActive(hasRounds && rightPlayer != null && (playerIdToDisplay == null || rightPlayer.PlayerId == PlayerIdToDisplay));
                desktopLeftPlayerTable.Init(leftPlayer, roundResults, includeSumup, isGameEnded, isDelayedGame);
                if (rightPlayer != null)
                {
                    desktopRightPlayerTable.Init(rightPlayer, roundResults, includeSumup, isGameEnded, isDelayedGame);
                }
            }

            if (includeSumup)
            {
                // Initialised whenever requested, even if hidden for lack of rounds.
                sumUpTable.Init(leftPlayer, rightPlayer, roundResults, isGameEnded);
            }
            noRoundPlayedText.gameObject.SetActive(!hasRoundsToDisplay);
        }

        /// <summary>
        /// Uses the larger of the two players' round counts, so a player who played fewer rounds
        /// does not shorten the table.
        /// </summary>
        private int RoundsNumber => Mathf.Max(GetRoundsNumber(LeftPlayer.Id), RightPlayer != null ? GetRoundsNumber(RightPlayer.Id) : 0);

        /// <summary>
        /// An ended game adds one extra row.
        /// </summary>
        private int PlayerRoadmapRowsNumber => RoundsNumber + (IsGameEnded ? 1 : 0);

        public float GetScrollableContentHeight()
        {
            if (!PlatformTool.IsMobile)
            {
                return GetDesktopScrollableContentHeight();
            }
            return GetMobileScrollableContentHeight();
        }

        private float GetDesktopScrollableContentHeight()
        {
            if (RoundsNumber == 0)
            {
                return RowHeight;
            }
            // One more row than the data rows. For example, 3 rounds in an ended game give 4 + 1 =
            // 5 rows, so 5 × 40 + 4 × Spacing.
            var playerRoadmapHeight = GetRowsHeight(PlayerRoadmapRowsNumber + 1, Spacing);
            if (!IncludeSumup)
            {
                return playerRoadmapHeight;
            }
            var sumupHeight = GetRowsHeight(RoadMapSumUpTable.GetRowsNumber(IsGameEnded) + 1, RoadMapSumUpTable.RowsSpacing);
            // The taller of the player table and the sum-up table sets the height.
            return Mathf.Max(playerRoadmapHeight, sumupHeight);
        }

        private float GetMobileScrollableContentHeight()
        {
            if (mobileRoadMapRoundsLayout.ContentHeight == 0)
            {
                // One row is enough for the placeholder text.
                return RowHeight;
            }
            if (!IncludeSumup)
            {
                return mobileRoadMapRoundsLayout.ContentHeight;
            }

            var sumUpHeight = GetRowsHeight(RoadMapSumUpTable.GetRowsNumber(IsGameEnded) + 1, RoadMapSumUpTable.RowsSpacing);

            // Here the sum-up and the rounds are stacked, so their heights and the layout spacing
            // add up.
            return sumUpHeight + mobileVerticalLayout.spacing + mobileRoadMapRoundsLayout.ContentHeight;
        }

        private static float GetRowsHeight(int rowsNumber, float spacing)
        {
            // Max keeps spacing from going negative when there are no rows.
            return rowsNumber * RowHeight + Mathf.Max(0, rowsNumber - 1) * spacing;
        }

        private int GetRoundsNumber(string playerId)
        {
            // Counts the results whose PlayerId matches, scanning all results on each call.
            return RoundResults.Values.Count(roundResult => roundResult.PlayerId.Equals(playerId));
        }
    }
}
