/*
 * Builds one player's score sheet as a vertical list of RoadMapPlayerRow instances. Init clears
 * the old rows, then adds a title row. InitRows walks the overall rounds in order and adds a row
 * for each round played by this player, carrying a running score and remaining clock time. It may
 * then add one blank filler row and, once the game has ended, a leftover-letters row.
 */
using ClientServer;
using Managers.UiManager;
using Tools;
using System.Collections.Generic;
using Modal;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class RoadMapPlayerTable : MonoBehaviour
    {
        public VerticalLayoutGroup rowsLayout;
        public GameObject roadMapRowPrefab;
        
        private static ClassicClient CurrentClient => CommonUiManager.CurrentClient;

        public void Init(OnlinePlayer player, Dictionary<int, ClassicRoundResult> roundResults, bool includeSumup, bool isGameEnded, bool isDelayedGame)
        {
            ClearLayout();
            SetSpacing();

            InstantiateRow().InitAsTitle(includeSumup, isDelayedGame);
            InitRows(player, roundResults, includeSumup, isGameEnded, isDelayedGame);
        }

        private void SetSpacing()
        {
            rowsLayout.spacing = RoadMapGlobalTable.Spacing;
        }

        private RoadMapPlayerRow InstantiateRow()
        {
            return InstantiateTool.InstantiatePrefab<RoadMapPlayerRow>(roadMapRowPrefab, rowsLayout.gameObject);
        }

        private void ClearLayout()
        {
            LayoutTool.ClearChildren(rowsLayout.gameObject);
        }

        private void InitRows(IOnlinePlayer player,
            Dictionary<int, ClassicRoundResult> roundResults, bool includeSumUp, bool isGameEnded, bool isDelayedGame)
        {
            var cumul = 0;
            // Delayed games start the clock at 0. Otherwise PlayerTime, in seconds, is converted
            // to milliseconds.
            var totalTimeMs = CurrentClient.IsDelayedGame ? 0 : CurrentClient.TimeSettings.PlayerTime * 1000;
            var additionalMinuteTriggered = false;
            var idx = 0;
            var playerId = player.Id;

            var playerRoundsCount = 0;
            var notPlayerRoundsCount = 0;
            // Keys must run contiguously from 1 to Count; a gap makes the indexer throw.
            for (var roundNum = 1; roundNum <= roundResults.Count; roundNum++)
            {
                var roundResult = roundResults[roundNum];
                if(roundResult.PlayerId.Equals(playerId))
                {
                    cumul += roundResult.ComputeScore(playerId, CurrentClient.Settings, CurrentClient.IsDelayedGame);
                    // Subtracts the round's time, adds 60000 ms when an extra minute was taken,
                    // and floors at 0. Example: 600000 − 45000 + 60000 = 615000.
                    totalTimeMs = Mathf.Max(0, totalTimeMs - roundResult.TimeMs + (roundResult.AdditionalMinuteTriggered ? 60000 : 0));
                    // Once any round took an extra minute, the flag stays set for all later rows.
                    additionalMinuteTriggered |= roundResult.AdditionalMinuteTriggered;
                    InstantiateRow().Init(roundNum, idx, cumul, additionalMinuteTriggered, totalTimeMs, roundResults, roundResult,
                        includeSumUp, isGameEnded, isDelayedGame);
                    idx++;
                    playerRoundsCount++;
                }
                else
                {
                    notPlayerRoundsCount++;
                }
            }

            // Adds a single blank row when this player has played fewer rounds than all other
            // players combined, whatever the size of the gap.
            if (idx < notPlayerRoundsCount)
            {
                InstantiateRow().InitAsEmpty(includeSumUp, isDelayedGame);
            }

            if (isGameEnded)
            {
                InstantiateRow().InitAsLastRow(playerId, includeSumUp, isDelayedGame);
            }
        }
    }
}
