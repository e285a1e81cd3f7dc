/*
 * Lists the user's saved matches in a modal with a search field that filters them by player. Each
 * keystroke rebuilds the filtered list from the full set and swaps the list view for a placeholder
 * when nothing matches. Choosing a match asks CommonUiManager to retrieve it by id and ranked
 * flag. On non-mobile platforms the search field gets focus on open.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Managers.UiManager;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class ReconnectToMatchModal : EntryModal
    {
        public RetrievedMatchesListView matchesListView;
        public GameObject listViewPlaceholderLayout;

        /// <summary>
        /// Reused buffer, cleared and refilled on each search and handed to the list view.
        /// </summary>
        private List<IRetrievedBaseClassicMatchInfo> FilteredMatches { get; } = new List<IRetrievedBaseClassicMatchInfo>();

        /// <summary>
        /// Static, so it is shared by all instances and replaced on each InitAndDisplay.
        /// </summary>
        private static List<IRetrievedBaseClassicMatchInfo> Matches { get; set; }

        protected override ModalWidth ModalWidth => PlatformTool.IsPhone
            ? ModalWidth.MID_WIDE
            : ModalWidth.NORMAL;

        public void InitAndDisplay(List<IRetrievedBaseClassicMatchInfo> matches)
        {
            Matches = matches;
            // InitUi runs before the base display and before GetMessage, both of which need
            // Matches set.
            InitUi();
            InitAndDisplay("Vos matchs enregistrés", GetMessage(MatchesNumber), null, false, true);
            
            if (! PlatformTool.IsMobile)
            {
                FocusOnInputField();
            }
        }

        private void InitUi()
        {
            InitSearchEntry();
            InitRoomsListView();
            UpdateFilteredMatchesListView("");
        }

        private void InitSearchEntry()
        {
            // Removing listeners first prevents duplicate search handlers when the modal is
            // reopened.
            inputField.OnValueChanged.RemoveAllListeners();
            inputField.OnValueChanged.AddListener(SearchInputFieldValuedChanged);
        }

        private static string GetMessage(int matchesNumber)
        {
            // Counts of 100 or more show "100+ matchs"; smaller counts go through HandlePlural.
            var matchesMessage = matchesNumber >= 100 ? "100+ matchs" : matchesNumber.HandlePlural("match");
            return $"Vous avez //{matchesMessage} enregistrés//." + "\nCliquez sur un match pour vous y reconnecter." + "\n\nRecherchez par personne";
        }

        private static int MatchesNumber => Matches.Count;

        private void InitRoomsListView()
        {
            matchesListView.Clear();
            matchesListView.ItemChosen += BaseItemSelected;
            // At this point the view still shows the previous FilteredMatches. InitUi then
            // rebuilds it from all Matches with an empty search.
            UpdateFilteredMatchesListView();
        }

        private void SearchInputFieldValuedChanged(string value)
        {
            UpdateFilteredMatchesListView(value);
        }

        private void UpdateFilteredMatchesListView(IReadOnlyList<IRetrievedBaseClassicMatchInfo> matches)
        {
            matchesListView.SetItems(matches);
        }

        private void UpdateFilteredMatchesListView(string searchString)
        {
            FilteredMatches.Clear();
            foreach (var match in Matches)
            {
                // An empty or null search keeps every match; otherwise ContainsPlayer decides.
                if (string.IsNullOrEmpty(searchString) || match.ContainsPlayer(searchString))
                {
                    FilteredMatches.Add(match);
                }
            }

            UpdateFilteredMatchesListView();
        }

        private void UpdateFilteredMatchesListView()
        {
            UpdateFilteredMatchesListView(FilteredMatches);
            // With zero filtered matches, the placeholder replaces the list.
            DisplayListView(FilteredMatches.Count > 0);
        }

        private static void BaseItemSelected(IRetrievedBaseClassicMatchInfo match)
        {
            CommonUiManager.TryRetrieveMatch(match.MatchId, match.IsRanked, false);
        }

        private void FocusOnInputField()
        {
            inputField.Select();
        }

        private void DisplayListView(bool anyPlayer)
        {
            matchesListView.gameObject.SetActive(anyPlayer);
            listViewPlaceholderLayout.SetActive(!anyPlayer);
        }
    }
}
