/*
 * Shows round results as HistoryItemLayout rows, or a "no rounds" text when the list is empty.
 * UpdateRoundResults rebuilds every row. UpdateReplayRoundResults keeps existing rows when the new
 * list starts with the same result instances, and only trims or appends rows. ItemLayouts and
 * DisplayedRoundResults stay index-aligned and equal in length, because every add, remove and
 * clear touches both lists.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Managers.UiManager;
using Tools;
using TMPro;
using UnityEngine;

namespace UiUtils
{
    public class HistoryListManager : MonoBehaviour
    {
        public GameObject historyItemPrefab;
        public GameObject historyItemsLayout;
        public TMP_Text   noRoundsText;
        public GameObject scrollView;

        private List<HistoryItemLayout> ItemLayouts { get; } = new();
        // Round results linked to item layout
        private List<ClassicRoundResult> DisplayedRoundResults { get; } = new();

        private void Awake()
        {
            noRoundsText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
        }

        /// <summary>
        /// Both lists are cleared together so they stay aligned with the destroyed children.
        /// </summary>
        private void ClearLayout()
        {
            LayoutTool.ClearChildren(historyItemsLayout);

            ItemLayouts.Clear();
            DisplayedRoundResults.Clear();
        }

        public void UpdateRoundResults(
            ClassicClient               client,
            List<ClassicRoundResult> roundResults)
        {
            scrollView.SetActive(roundResults.Any());
            noRoundsText.gameObject.SetActive(!roundResults.Any());

            ClearLayout();

            for (int i = 0; i < roundResults.Count; i++)
            {
                ClassicRoundResult roundResult = roundResults[i];
                // Round numbers start at 1, following list order.
                int roundNum = i + 1;
                HistoryItemLayout itemLayout = InstantiateTool.InstantiatePrefab<HistoryItemLayout>(historyItemPrefab, historyItemsLayout);
                itemLayout.Init(client, roundNum, roundResult);
                ItemLayouts.Add(itemLayout);
                DisplayedRoundResults.Add(roundResult);
            }
        }

        public void UpdateReplayRoundResults(
            ClassicClient               client,
            List<ClassicRoundResult> roundResults)
        {
            scrollView.SetActive(roundResults.Any());
            noRoundsText.gameObject.SetActive(!roundResults.Any());

            // The shared prefix must match by reference. A different instance, or a row that
            // compares null because it was destroyed, forces a full rebuild.
            int sharedItemsCount = Mathf.Min(DisplayedRoundResults.Count, roundResults.Count);
            for (int i = 0; i < sharedItemsCount; i++)
            {
                if (ItemLayouts[i] == null || !ReferenceEquals(DisplayedRoundResults[i], roundResults[i]))
                {
                    UpdateRoundResults(client, roundResults);
                    return;
                }
            }

            // Removes from the end so RemoveAt does not shift indexes still to be visited. For
            // example, going from 5 rows to 3 removes index 4, then index 3.
            for (int i = ItemLayouts.Count - 1; i >= roundResults.Count; i--)
            {
                Destroy(ItemLayouts[i].gameObject);
                ItemLayouts.RemoveAt(i);
                DisplayedRoundResults.RemoveAt(i);
            }

            // Appends only the new tail. For example, going from 5 rows to 7 adds rows 5 and 6,
            // numbered 6 and 7.
            for (int i = ItemLayouts.Count; i < roundResults.Count; i++)
            {
                ClassicRoundResult roundResult = roundResults[i];
                int roundNum = i + 1;
                HistoryItemLayout itemLayout = InstantiateTool.InstantiatePrefab<HistoryItemLayout>(historyItemPrefab, historyItemsLayout);
                itemLayout.Init(client, roundNum, roundResult);
                ItemLayouts.Add(itemLayout);
                DisplayedRoundResults.Add(roundResult);
            }
        }
    }
}
