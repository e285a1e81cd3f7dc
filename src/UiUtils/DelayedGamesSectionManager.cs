/*
 * Builds and refreshes a collapsible section that lists delayed games, either the ongoing ones or
 * the ended ones, as chosen by Init. Init must run before any refresh, because it creates the
 * button list that ResetList clears. Each UpdateDelayedGames call filters and sorts the client's
 * games and shows them, one button per game. On mobile, when the menu manager asks to keep the
 * list visible, it shows a stored snapshot instead. The same call sets the status text, the
 * spinner and the unread-chat indicator. After a completed online load, the live list becomes the
 * new snapshot, and GetListHeight measures the buttons built last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Game;
using Managers.UiManager;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class DelayedGamesSectionManager : MonoBehaviour
    {
        public GameObject delayedGameButtonPrefab;
        /// <summary>
        /// Created on the first UpdateDelayedGames call that finds titleText set, then reused on
        /// later calls.
        /// </summary>
        private Image unreadTchatIndicator;

        public Button titleButton;
        public Image titleIcon;
        public TMP_Text titleText;
        public Image shrinkExpandButtonImage;

        public VerticalLayoutGroup contentLayout;

        public Image progressIconImage;
        public TMP_Text noGamesText;
        public VerticalLayoutGroup gamesListLayout;

        /// <summary>
        /// Toggled by the title button; a section for ended games starts collapsed and an ongoing
        /// one starts expanded.
        /// </summary>
        private bool IsExpanded { get; set; }
        private bool EndedGames { get; set; }
        private List<DelayedGameButton> DelayedGameButtons { get; set; }
        /// <summary>
        /// Copy of the last list shown from live data, or of the connector's recovery snapshot; it
        /// is displayed instead of live data while ShouldKeepLastDisplayedDgInfos is true.
        /// </summary>
        private List<ClassicDgSimpleInfo> LastDisplayedDgInfos { get; set; }
        private string LastDisplayedPlayerId { get; set; }

        private static ClassicClient CurrentClient => CommonUiManager.OnlineClient;

        /// <summary>
        /// Used both for the layout spacing and in GetListHeight, so the measured height matches
        /// the real layout.
        /// </summary>
        private static int GameButtonsSpacing => PlatformTool.IsMobile ? 10 : 5;

        /// <summary>
        /// True only when a snapshot exists, the current UI manager is a MenuUiManager, and that
        /// manager asks to keep the mobile list visible.
        /// </summary>
        private bool ShouldKeepLastDisplayedDgInfos => LastDisplayedDgInfos != null
            && CommonUiManagerLocator.Get() is MenuUiManager menuUiManager
            && menuUiManager.ShouldKeepMobileDelayedGamesVisible;

        private void Awake()
        {
            // On desktop the content is indented 25 px on the left; on mobile it has no padding.
            contentLayout.padding = PlatformTool.IsMobile ? new RectOffset(0, 0, 0, 0) : new RectOffset(25, 0, 0, 0);

            gamesListLayout.spacing = GameButtonsSpacing;
        }

        private void Update()
        {
            // Runs every frame so the progress icon keeps turning.
            UiTool.RotateProgressIcon(progressIconImage);
        }

        public void Init(bool endedGames)
        {
            EndedGames = endedGames;
            IsExpanded = !endedGames;

            DelayedGameButtons = new List<DelayedGameButton>();
            // Copying means later changes to the connector's snapshot list do not alter what this
            // section shows.
            LastDisplayedDgInfos = PlatformTool.IsMobile && ConnectorManager.Connector.MobileDelayedGamesSnapshotForRecovery != null
                ? new List<ClassicDgSimpleInfo>(ConnectorManager.Connector.MobileDelayedGamesSnapshotForRecovery)
                : null;
            // The id is read even when no snapshot is taken; it is only used while a snapshot is
            // being shown.
            LastDisplayedPlayerId = ConnectorManager.Connector.MobileDelayedGamesSnapshotPlayerId;

            InitTitleLayout();
            InitLabels();
            // Needs DelayedGameButtons, which was created above.
            ResetList();
            UpdateListVisibility();
        }

        private void UpdateTitleIconImage()
        {
            if (titleIcon != null)
            {
                titleIcon.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(EndedGames ? "ended_dgs_icon" : "dgs_icon"));
            }
        }

        private void UpdateTitleText()
        {
            if (titleText != null)
            {
                titleText.text = EndedGames ? "Parties en différé terminées" : "Parties en différé en cours";
            }
        }

        private void UpdateShrinkExpandIconImage()
        {
            if (shrinkExpandButtonImage != null)
            {
                shrinkExpandButtonImage.sprite = Resources.Load<Sprite>(
                    UiTool.GetIconFilepath(IsExpanded ?
                        PlatformTool.IsMobile ? "mobile_dg_shrink_icon" : "dg_shrink_icon"
                        : PlatformTool.IsMobile ? "mobile_dg_expand_icon" : "dg_expand_icon"));
            }
        }

        private void UpdateListVisibility()
        {
            gamesListLayout.gameObject.SetActive(IsExpanded);
        }

        private void InitTitleLayout()
        {
            if (titleButton != null)
            {
                // Clearing first keeps a repeated Init from adding a second click handler.
                titleButton.onClick.RemoveAllListeners();
                titleButton.onClick.AddListener(TitleButtonClicked);
            }
            UpdateTitleText();
            UpdateTitleIconImage();
            InitShrinkExpandIconImage();
        }

        private void InitShrinkExpandIconImage()
        {
            if (shrinkExpandButtonImage != null)
            {
                shrinkExpandButtonImage.color = PlatformTool.IsMobile ? Color.white : Color.black;
            }

            UpdateShrinkExpandIconImage();
        }

        private void InitLabels()
        {
            if (titleText != null)
            {
                titleText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType);
                titleText.color = PlatformTool.IsMobile ? Color.white : Colors.DefaultTextColor;
            }

            noGamesText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, true);
            noGamesText.color = PlatformTool.IsMobile ? Color.white : Colors.DefaultTextColor;
            progressIconImage.color = PlatformTool.IsMobile ? Color.white : Colors.DefaultTextColor;
        }

        /// <summary>
        /// Only shows or hides the existing buttons and refreshes the status text; the buttons are
        /// not rebuilt.
        /// </summary>
        private void TitleButtonClicked()
        {
            IsExpanded = !IsExpanded;

            UpdateShrinkExpandIconImage();
            UpdateListVisibility();
            UpdateNoDelayedGamesText();
        }

        /// <summary>
        /// Works out the status inputs on its own, from the snapshot if one is being kept,
        /// otherwise from the current client.
        /// </summary>
        private void UpdateNoDelayedGamesText()
        {
            var shouldKeepLastDisplayedDgInfos = ShouldKeepLastDisplayedDgInfos;
            // A snapshot on screen counts as connected, so the "connect to the server" message is
            // not shown over it.
            var isOnlineConnected = (CurrentClient != null && !CurrentClient.IsLocal) || shouldKeepLastDisplayedDgInfos;
            var isThereAnyDelayedGames = (shouldKeepLastDisplayedDgInfos
                    ? GetSortedDgInfos(LastDisplayedDgInfos, LastDisplayedPlayerId)
                    : GetSortedDgInfos())
                .Any();
            // Loading is ignored while a snapshot is shown.
            var isLoading = !shouldKeepLastDisplayedDgInfos && CurrentClient?.IsDelayedGamesListLoading == true;
            UpdateNoDelayedGamesText(isThereAnyDelayedGames, isOnlineConnected, isLoading);
        }

        /// <summary>
        /// Picks one message in this order: not connected, loading, list unavailable with no games,
        /// no games. Otherwise the message is empty. For example, when connected and loaded with 3
        /// games, the message is empty and the text is hidden. The text and spinner only appear
        /// while the section is expanded.
        /// </summary>
        private void UpdateNoDelayedGamesText(bool isThereAnyDelayedGames, bool isOnlineConnected, bool isDelayedGamesListLoading)
        {
            var message = "";
            if (!isOnlineConnected)
            {
                message = "Connectez-vous au serveur pour voir vos parties en différé" + (EndedGames ? " terminées" : " en cours");
            }
            else if (isDelayedGamesListLoading)
            {
                message = "Chargement en cours";
            }
            else if (!isThereAnyDelayedGames && (CurrentClient?.IsDelayedGamesListUnavailable ?? false))
            {
                // CurrentClient is non-null here, because the condition above is false when the
                // client is null.
                message = CurrentClient.IsRennetoServerInMaintenance
                    ? "Le serveur est en maintenance. La liste des parties en différé est temporairement indisponible."
                    : "La liste des parties en différé est temporairement indisponible.";
            }
            else if (!isThereAnyDelayedGames)
            {
                message = "Vous n'avez aucune partie en différé" + (EndedGames ? " terminée" : " en cours");
            }
            noGamesText.gameObject.SetActive(IsExpanded && (isDelayedGamesListLoading || !isThereAnyDelayedGames || !isOnlineConnected));
            progressIconImage.gameObject.SetActive(IsExpanded && isDelayedGamesListLoading);
            noGamesText.text = message;
        }

        /// <summary>
        /// With no current client, this yields an empty list.
        /// </summary>
        private List<ClassicDgSimpleInfo> GetSortedDgInfos()
        {
            var client = CurrentClient;
            return GetSortedDgInfos(client?.DelayedGamesInfo.Values, client?.Id);
        }

        private List<ClassicDgSimpleInfo> GetSortedDgInfos(
            IEnumerable<ClassicDgSimpleInfo> dgInfos,
            string playerId)
        {
            // ToList makes a new list, so removing and sorting never touch the source collection.
            var dgInfosList = dgInfos?.ToList() ?? new List<ClassicDgSimpleInfo>();
            // Drops cancelled games. The ended section keeps only ENDED games and the ongoing
            // section drops them. For example, a list of ENDED, CANCELED and one other state
            // leaves one game in each section.
            dgInfosList.RemoveAll(match =>
                match.State == MatchState.CANCELED
                || (EndedGames ? match.State != MatchState.ENDED : match.State == MatchState.ENDED));
            // The sort takes a player id because each game's priority is judged for that player.
            dgInfosList.Sort(new DgInfoComparator(playerId));
            return dgInfosList;
        }

        public void UpdateDelayedGames(bool isModal = false, int? currentMatchId = null)
        {
            // The live list is computed even while a snapshot is shown, because it is what gets
            // saved as the next snapshot at the end.
            var dgInfos = GetSortedDgInfos();
            var shouldKeepLastDisplayedDgInfos = ShouldKeepLastDisplayedDgInfos;
            var displayedDgInfos = shouldKeepLastDisplayedDgInfos
                ? GetSortedDgInfos(LastDisplayedDgInfos, LastDisplayedPlayerId)
                : dgInfos;
            var displayedPlayerId = shouldKeepLastDisplayedDgInfos ? LastDisplayedPlayerId : CurrentClient?.Id;
            // Loading only counts while the online client is connected and no snapshot is shown.
            var isLoading = !shouldKeepLastDisplayedDgInfos
                && ConnectorManager.Connector.IsOnlineClientConnected
                && CurrentClient?.IsDelayedGamesListLoading == true;
            UpdateNoDelayedGamesText(
                displayedDgInfos.Any(),
                ConnectorManager.Connector.IsOnlineClientConnected || shouldKeepLastDisplayedDgInfos,
                isLoading);

            // The buttons get the id matching the list they show, so a snapshot's games open for
            // the snapshot's player.
            UpdateDelayedGames(displayedPlayerId, displayedDgInfos, currentMatchId, isModal);

            // One-time setup. The title gets flexibleWidth 0 so it stops stretching, the indicator
            // goes right after it, and a flexible spacer after both takes the remaining width.
            if (unreadTchatIndicator == null && titleText != null)
            {
                var titleLayoutElement = titleText.GetComponent<LayoutElement>();
                if (titleLayoutElement == null)
                {
                    titleLayoutElement = titleText.gameObject.AddComponent<LayoutElement>();
                }

                titleLayoutElement.flexibleWidth = 0;

                unreadTchatIndicator = UnreadTchatIndicator.Create(titleText.transform.parent, true);
                unreadTchatIndicator.transform.SetSiblingIndex(titleText.transform.GetSiblingIndex() + 1);

                var trailingSpace = new GameObject(
                    "TitleTrailingSpace",
                    typeof(RectTransform),
                    typeof(LayoutElement))
                {
                    layer = titleText.gameObject.layer,
                };
                trailingSpace.transform.SetParent(titleText.transform.parent, false);
                trailingSpace.transform.SetSiblingIndex(unreadTchatIndicator.transform.GetSiblingIndex() + 1);
                var trailingSpaceLayoutElement = trailingSpace.GetComponent<LayoutElement>();
                trailingSpaceLayoutElement.minWidth = trailingSpaceLayoutElement.preferredWidth = 0;
                trailingSpaceLayoutElement.flexibleWidth = 1;
            }

            if (unreadTchatIndicator != null)
            {
                // Shown if any displayed game has unread chat for the displayed player; it stays
                // hidden when there is no client.
                unreadTchatIndicator.gameObject.SetActive(
                    displayedDgInfos.Any(info => CurrentClient?.HasUnreadTchat(info, displayedPlayerId) ?? false));
            }

            // Only a live, fully loaded display while connected replaces the snapshot. The
            // connector's recovery copy is then cleared, as this section now holds the current
            // list.
            if (!shouldKeepLastDisplayedDgInfos && ConnectorManager.Connector.IsOnlineClientConnected && !isLoading)
            {
                LastDisplayedDgInfos = new List<ClassicDgSimpleInfo>(dgInfos);
                LastDisplayedPlayerId = CurrentClient?.Id;
                ConnectorManager.Connector.ClearMobileDelayedGamesSnapshotForRecovery();
            }
        }

        private void UpdateDelayedGames(
            string myId,
            IEnumerable<ClassicDgSimpleInfo> dgInfos,
            int? currentMatchId,
            bool isModal = false)
        {
            // Old buttons are removed first, so each call rebuilds the list from scratch.
            ResetList();
            foreach (var dgInfo in dgInfos)
            {
                // The game whose MatchId equals currentMatchId is shown but not clickable.
                var clickable = dgInfo.MatchId != currentMatchId && dgInfo.State != MatchState.CANCELED;
                var button = Tools.InstantiateTool.InstantiatePrefab<DelayedGameButton>(delayedGameButtonPrefab, gamesListLayout.gameObject);
                button.Init(
                    myId,
                    dgInfo,
                    () => CommonUiManagerLocator.Get().TryOpenDgGame(dgInfo, myId),
                    clickable,
                    !isModal);
                DelayedGameButtons.Add(button);
            }
        }

        /// <summary>
        /// Empties the tracked button list and the layout's children together, keeping
        /// GetListHeight in step with what is on screen.
        /// </summary>
        private void ResetList()
        {
            DelayedGameButtons.Clear();
            LayoutTool.ClearChildren(gamesListLayout.gameObject);
        }

        /// <summary>
        /// Height is the sum of the button heights plus one spacing between each pair. For example,
        /// 3 buttons of 40 on mobile give 120 + 2 × 10 = 140. With no buttons, the spacing term is
        /// −1 × spacing.
        /// </summary>
        public float GetListHeight(float availableWidth)
        {
            var spacingHeight = (DelayedGameButtons.Count - 1) * GameButtonsSpacing;
            return DelayedGameButtons.Aggregate(0f, (current, dgButton) => current + dgButton.GetHeight(availableWidth)) + spacingHeight;
        }

        /// <summary>
        /// Orders games by descending priority for the given player, and breaks ties by putting the
        /// later StartTime first.
        /// </summary>
        private class DgInfoComparator : IComparer<ClassicDgSimpleInfo>
        {
            private readonly string playerId;

            public DgInfoComparator(string playerId)
            {
                this.playerId = playerId;
            }

            public int Compare(ClassicDgSimpleInfo info1, ClassicDgSimpleInfo info2)
            {
                var priority1 = MatchStateHelper.GetPriority(info1, playerId);
                var priority2 = MatchStateHelper.GetPriority(info2, playerId);
                if (priority1 == priority2)
                {
                    // Negating the comparison puts the later start time first.
                    return -info1.StartTime.CompareTo(info2.StartTime);
                }

                // Negating the comparison puts the higher priority first; for example, priority 2
                // sorts before priority 1.
                return -priority1.CompareTo(priority2);
            }
        }
    }
}
