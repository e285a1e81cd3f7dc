/*
 * Builds the mobile list of played rounds for one or two players and records the height its
 * content needs. Init clears earlier rows and then replays every round in key order. Scores are
 * summed over all rounds, and each player's time left is tracked as the rounds pass. A row is
 * added only for rounds played by the left or right player that also pass the optional player
 * filter. Once the game has ended, closing rows for the remaining letters are appended.
 * ContentHeight is computed from the row counts rather than read back from the layout.
 */
using System.Linq;
using ClientServer;
using Managers.UiManager;
using UnityEngine;
using UnityEngine.UI;
using Tools;
using Modal;

namespace UiUtils
{
    public class MobileRoadMapRoundsLayout : MonoBehaviour
    {
        public GameObject roadMapRoundLayoutPrefab;
        public GameObject roadMapReliquateRoundLayoutPrefab;
        public VerticalLayoutGroup verticalLayout;

        public float ContentHeight { get; private set; }

        private static ClassicClient CurrentClient => CommonUiManager.CurrentClient;

        public void Init(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer, string playerIdToDisplay, System.Collections.Generic.Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded, bool isDelayedGame)
        {
            ClearLayout();
            InitRows(leftPlayer, rightPlayer, playerIdToDisplay, roundResults, isGameEnded, isDelayedGame);
        }

        private void ClearLayout()
        {
            this.gameObject.ClearChildren();
            ContentHeight = 0;
        }

        private void InitRows(IOnlinePlayer leftPlayer, IOnlinePlayer rightPlayer, string playerIdToDisplay, System.Collections.Generic.Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded, bool isDelayedGame)
        {
            int leftPlayerScore = 0;
            int rightPlayerScore = 0;
            // Time is kept in milliseconds, starting from PlayerTime times 1000. Delayed games
            // start at 0 and stay at 0, because UpdateTimeLeft clamps at zero.
            int leftPlayerTimeLeft = isDelayedGame ? 0 : CurrentClient.TimeSettings.PlayerTime * 1000;
            int rightPlayerTimeLeft = isDelayedGame ? 0 : CurrentClient.TimeSettings.PlayerTime * 1000;
            int displayedRoundCount = 0;
            int reliquatedRoundCount = 0;
            ClassicRoundResult lastRoundResult = null;
            foreach (var roundResult in roundResults.OrderBy(roundResult => roundResult.Key).Select(roundResult => roundResult.Value))
            {
                bool isLeftPlayerRound = roundResult.PlayerId.Equals(leftPlayer.Id);
                bool isRightPlayerRound = rightPlayer is not null && roundResult.PlayerId.Equals(rightPlayer.Id);
                // Scores are added for every round, including rounds that get no row, so a
                // displayed total is the player's running total up to that round.
                leftPlayerScore += roundResult.ComputeScore(leftPlayer.Id, CurrentClient.Settings, isDelayedGame);
                if (rightPlayer is not null)
                {
                    rightPlayerScore += roundResult.ComputeScore(rightPlayer.Id, CurrentClient.Settings, isDelayedGame);
                }

                // A null playerIdToDisplay shows rounds from both players.
                bool isRoundResultForSelectedPlayer = playerIdToDisplay is null || roundResult.PlayerId.Equals(playerIdToDisplay);
                if ((isLeftPlayerRound || isRightPlayerRound) && isRoundResultForSelectedPlayer)
                {
                    int timeLeftMs;
                    if (isLeftPlayerRound)
                    {
                        leftPlayerTimeLeft = UpdateTimeLeft(leftPlayerTimeLeft, roundResult, isDelayedGame);
                        timeLeftMs = leftPlayerTimeLeft;
                    }
                    else
                    {
                        rightPlayerTimeLeft = UpdateTimeLeft(rightPlayerTimeLeft, roundResult, isDelayedGame);
                        timeLeftMs = rightPlayerTimeLeft;
                    }

                    // The previous round is passed only when a different player made it. It is
                    // still tracked across rounds that got no row.
                    ClassicRoundResult previousRoundResultForDrawLine = lastRoundResult != null && !lastRoundResult.PlayerId.Equals(roundResult.PlayerId) ? lastRoundResult : null;
                    // Rows are numbered from 1 in display order, not by the round key.
                    InstantiateRow().Init(displayedRoundCount + 1, isLeftPlayerRound, roundResult, isLeftPlayerRound ? leftPlayerScore : rightPlayerScore, timeLeftMs, previousRoundResultForDrawLine, playerIdToDisplay is not null, isDelayedGame, isGameEnded);
                    displayedRoundCount++;
                }
                lastRoundResult = roundResult;
            }

            if (isGameEnded)
            {
                if (playerIdToDisplay is not null)
                {
                    // When the selected player is not the left player, the closing row is placed
                    // on the right side.
                    bool isLeftPlayerRelicat = playerIdToDisplay.Equals(leftPlayer.Id);
                    InstantiateReliquateRow(playerIdToDisplay, isLeftPlayerRelicat, true);
                    reliquatedRoundCount++;
                }
                else
                {
                    InstantiateReliquateRow(leftPlayer.Id, true, false);
                    reliquatedRoundCount++;
                    if (rightPlayer != null)
                    {
                        InstantiateReliquateRow(rightPlayer.Id, false, false);
                        reliquatedRoundCount++;
                    }
                }
            }

            // For example, with top and bottom padding of 10 each, three round rows, one closing
            // row and spacing of 8, the result is 20 plus three row heights, plus one closing row
            // height, plus 3 × 8. That gives one gap between each pair of items and no negative
            // gap count when the list is empty.
            ContentHeight = verticalLayout.padding.top + verticalLayout.padding.bottom
                        + displayedRoundCount * MobileRoadMapRoundLayout.GetHeight(isDelayedGame)
                        + reliquatedRoundCount * MobileRoadMapRoundLayout.GetReliquateHeight()
                        + Mathf.Max(0, displayedRoundCount + reliquatedRoundCount - 1) * verticalLayout.spacing;
        }

        /// <summary>
        /// Subtracts the round's time and adds 60000 ms when the extra minute was triggered in a
        /// non-delayed game, never going below zero. For example, 120000 - 30000 = 90000, or 150000
        /// with the extra minute.
        /// </summary>
        private static int UpdateTimeLeft(int timeLeftMs, ClassicRoundResult roundResult, bool isDelayedGame)
        {
            return Mathf.Max(0, timeLeftMs - roundResult.TimeMs + ((roundResult.AdditionalMinuteTriggered && !isDelayedGame) ? 60 * 1000 : 0));
        }

        private MobileRoadMapRoundLayout InstantiateRow()
        {
            var row = roadMapRoundLayoutPrefab.InstantiatePrefab<MobileRoadMapRoundLayout>(this.gameObject);
            return row;
        }

        private void InstantiateReliquateRow(string playerId, bool isLeftPlayer, bool isSinglePlayerRoadmap)
        {
            var row = roadMapReliquateRoundLayoutPrefab.InstantiatePrefab<MobileRoadMapRoundLayout>(this.gameObject);
            row.InitAsReliquate(playerId, isLeftPlayer, isSinglePlayerRoadmap);
        }
    }
}
