/*
 * Shows the joinable rooms as a searchable, sorted list and takes a click through the checks that
 * lead to a join request. InitAndDisplay captures the current client and room list, wires the
 * search field and list, then shows the modal. Typing refilters through
 * UpdateFilteredRoomsListView(string), and UpdateRooms swaps in a new list while the modal is
 * open. Each entry point compares the captured Client with the UI manager's current client and
 * dismisses or lists nothing once they differ. A chosen room opens a confirmation whose buttons
 * call TryJoinRoom as player or spectator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Managers;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class JoinMatchModal : EntryModal
    {
        public const string JoinConfirmationModalId = "join_match_confirmation";

        public MatchesListView matchesListView;
        public GameObject listViewPlaceholderLayout;

        /// <summary>
        /// Unfiltered room list from the last InitAndDisplay or UpdateRooms; FilteredRooms is
        /// rebuilt from it on every search change.
        /// </summary>
        private IEnumerable<GameRoomTransfer> Rooms { get; set; }
        private List<GameRoomTransfer> FilteredRooms { get; } = new();

        /// <summary>
        /// Client captured when the modal opened; Dismiss sets it to null, after which
        /// IsCurrentSession(Client) is false.
        /// </summary>
        private ClassicClient Client { get; set; }

        protected override ModalWidth ModalWidth => ModalWidth.MID_WIDE;

        public void InitAndDisplay(IEnumerable<GameRoomTransfer> rooms)
        {
            Client = CurrentClient;
            Rooms = rooms;
            InitUi();
            InitAndDisplay("Rejoindre un match", GetMessage(RoomsNumber));
            if (!PlatformTool.IsMobile)
            {
                FocusOnInputField();
            }
        }

        private void InitUi()
        {
            InitSearchEntry();
            InitRoomsListView();
            // Runs with an empty search, so the first view lists every room except the one the
            // client is already in.
            UpdateFilteredRoomsListView("");
        }

        private void InitSearchEntry()
        {
            // Clearing first keeps a reopened modal from stacking a second listener on the field.
            inputField.OnValueChanged.RemoveAllListeners();
            inputField.OnValueChanged.AddListener(SearchInputFieldValuedChanged);
        }

        private void InitRoomsListView()
        {
            matchesListView.Clear();
            // Removing before adding keeps exactly one subscription when the modal is initialized
            // again.
            matchesListView.ItemChosen -= BaseItemSelected;
            matchesListView.ItemChosen += BaseItemSelected;
            UpdateFilteredRoomsListView();
        }

        /// <summary>
        /// Counts all rooms, not the filtered ones, so the header message ignores the search.
        /// </summary>
        private int RoomsNumber => Rooms.Count();

        private static string GetMessage(int roomsNumber)
            => $"Il y a actuellement //{TextTool.HandlePlural(roomsNumber, "match")} en ligne//.\nCliquez sur un match pour le rejoindre.\n\nRecherchez par personne ou nom de match";

        private void SearchInputFieldValuedChanged(string value)
        {
            UpdateFilteredRoomsListView(value);
        }

        private void UpdateFilteredRoomsListView(List<GameRoomTransfer> rooms)
        {
            matchesListView.SetItems(rooms);
        }

        private void RoomsListUpdated()
        {
            UpdateMessage(GetMessage(RoomsNumber));
            // Reapplies the text already in the search field so a room update keeps the current
            // filter; null counts as no filter.
            UpdateFilteredRoomsListView(inputField.Text ?? "");
        }

        private static ClassicClient CurrentClient => Managers.UiManager.CommonUiManager.CurrentClient;

        /// <summary>
        /// True only for a non-null client connected as player, not being torn down, and still the
        /// same instance as the UI manager's current client.
        /// </summary>
        private static bool IsCurrentSession(ClassicClient client)
            => client is { IsConnectedAsPlayer: true, IsBeingManuallyDestructed: false } && client == CurrentClient;

        private void UpdateFilteredRoomsListView(string searchString)
        {
            FilteredRooms.Clear();

            var client = Client;
            // When the session no longer matches, FilteredRooms stays empty, so the placeholder is
            // shown instead of the list.
            if (IsCurrentSession(client))
            {
                foreach (var room in Rooms)
                {
                    // The client's own room is always excluded; others pass on an empty search, a
                    // case-insensitive name match through ToLower, or ContainsPlayer. Example: the
                    // search "ana" matches a room named "Banane".
                    if (!room.Id.Equals(client.GameRoomId) &&
                        (string.IsNullOrEmpty(searchString)
                        || room.Name.ToLower().Contains(searchString.ToLower())
                        || room.ContainsPlayer(searchString, client)))
                    {
                        FilteredRooms.Add(room);
                    }
                }

                // Sorting after filtering makes the list order come from RoomSortComparer, not
                // from the order of Rooms.
                FilteredRooms.Sort(new RoomSortComparer());
            }

            UpdateFilteredRoomsListView();
        }

        private void UpdateFilteredRoomsListView()
        {
            UpdateFilteredRoomsListView(FilteredRooms);
            DisplayListView(FilteredRooms.Count > 0);
        }

        private void BaseItemSelected(GameRoomTransfer roomTransfer)
        {
            // this == null uses Unity's overloaded equality to catch a destroyed modal whose
            // handler still fires.
            if (this == null || !IsDisplayed)
            {
                return;
            }

            var client = Client;
            if (!IsCurrentSession(client))
            {
                Dismiss();
                return;
            }

            if (roomTransfer != null)
            {
                // A player who can reconnect skips the private and full checks below, but not the
                // in-progress spectator check.
                var canReconnect = roomTransfer.CanReconnect(client.PlayerId);
                if (!canReconnect && !roomTransfer.IsPublic && !SecurityTool.CanJoinPrivateRoom(client.PlayerId))
                {
                    ModalsManager.StaticDisplayAskModal("Ce match est privé et requiert une invitation pour le rejoindre.");
                    return;
                }

                if (!canReconnect && roomTransfer.IsFull)
                {
                    ModalsManager.StaticDisplayAskModal("Vous ne pouvez pas rejoindre ce match car il accueille déjà le nombre maximal de personnes en jeu et en observation.");
                    return;
                }

                if (roomTransfer.IsGameInProgress && roomTransfer.IsFullOfSpecs)
                {
                    ModalsManager.StaticDisplayAskModal("Vous ne pouvez pas rejoindre ce match car une partie est déjà en cours, et le match accueille déjà le nombre maximal de personnes en observation.");
                    return;
                }

                AskJoinRoomConfirmation(roomTransfer, canReconnect, client);
            }
        }

        private static void AskJoinRoomConfirmation(GameRoomTransfer roomTransfer, bool canReconnect, ClassicClient client)
        {
            AssertTool.AssertIsTrue(!roomTransfer.IsGameInProgress || !roomTransfer.IsFullOfSpecs);
            AssertTool.AssertIsTrue(canReconnect || !roomTransfer.IsFull);

            // If joinAsPlayer is true, only the Observer button and its spectator callback are
            // passed; if joinAsSpectator is true, only Rejoindre with the player callback; when
            // both are false, both buttons appear.
            var joinAsPlayer = roomTransfer.IsGameInProgress || roomTransfer.IsFullOfPlayers;
            var joinAsSpectator = !roomTransfer.IsGameInProgress && roomTransfer.IsFullOfSpecs;
            // Falls back to the raw player id when no online player is found for it; the names are
            // only enumerated when string.Join runs.
            var playerNames = roomTransfer.PlayerIds.Select(playerId => client.GetGenericOnlinePlayerFromId(playerId)?.CompleteName ?? playerId);
            string message;

            if (canReconnect)
            {
                message = $"Voulez-vous vous reconnecter au match //{roomTransfer.Name}//\u00A0?";
                message += $"\n\nJoueur(se)s : //{string.Join("// | //", playerNames)}//";
                ModalsManager.StaticDisplayAskModal(roomTransfer.Name, message, "Se reconnecter",
                    () => JoinAsPlayerOrSpectator(false),
                    modalId: JoinConfirmationModalId);
            }
            else
            {
                message = joinAsPlayer
                    ? $"Voulez-vous observer le match //{roomTransfer.Name}//\u00A0?"
                    : joinAsSpectator
                    ? $"Voulez-vous rejoindre le match //{roomTransfer.Name}// en tant que joueur(se)\u00A0?"
                    : $"Voulez-vous observer ou rejoindre le match //{roomTransfer.Name}//\u00A0?";
                message += $"\n\nJoueur(se)s : //{string.Join("// | //", playerNames)}//";
                ModalsManager.StaticDisplayAskModal(roomTransfer.Name, message,
                    joinAsSpectator ? null : "Observer",
                    joinAsPlayer ? null : "Rejoindre",
                    joinAsSpectator ? null : () => JoinAsPlayerOrSpectator(true),
                    joinAsPlayer ? null : () => JoinAsPlayerOrSpectator(false),
                    modalId: JoinConfirmationModalId);
            }

            void JoinAsPlayerOrSpectator(bool asSpectator)
            {
                // Checked again because the confirmation can be answered after the session
                // changed; the click is then ignored.
                if (!IsCurrentSession(client))
                {
                    return;
                }

                Managers.UiManager.CommonUiManager.DisplayJoinBackupGameProgressModal(false);
                client.TryJoinRoom(roomTransfer.Id, asSpectator);
            }
        }

        private class RoomSortComparer : IComparer<GameRoomTransfer>
        {
            public int Compare(GameRoomTransfer room1, GameRoomTransfer room2)
            {
                AssertTool.AssertNotNull(room1);
                AssertTool.AssertNotNull(room2);
                var value1 = OnlineBotHelper.GetBotLevelFromRoomName(false, room1.Name);
                var value2 = OnlineBotHelper.GetBotLevelFromRoomName(false, room2.Name);
                // If either room has a bot level, levels sort in descending order: levels 3 and 1
                // give -(3.CompareTo(1)) = -1, so level 3 comes first; levels 0 and 2 give 1, so
                // the level-0 room goes after.
                if (value1 != 0 || value2 != 0)
                {
                    return -value1.CompareTo(value2);
                }

                // Ordinal comparison goes by code point, so "Zed" sorts before "alpha".
                return string.Compare(room1.Name, room2.Name, StringComparison.Ordinal);
            }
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

        public void UpdateRooms(IEnumerable<GameRoomTransfer> rooms)
        {
            // Room updates that arrive after the modal was destroyed or hidden are dropped.
            if (this == null || !IsDisplayed)
            {
                return;
            }

            // A switched or disconnected client closes the modal instead of showing stale rooms.
            if (!IsCurrentSession(Client))
            {
                Dismiss();
                return;
            }

            Rooms = rooms;
            RoomsListUpdated();
        }

        public override void Dismiss()
        {
            matchesListView.ItemChosen -= BaseItemSelected;
            if (IsCurrentSession(Client))
            {
                Client.UnsubscribeFromRoomsListUpdate();
            }

            // After this, any IsCurrentSession(Client) check in this modal fails.
            Client = null;
            base.Dismiss();
        }
    }
}
