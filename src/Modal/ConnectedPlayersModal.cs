/*
 * Lists the other connected players with their rooms, filters and sorts them from a search box,
 * and turns a selected row into an invitation, a join, an observe or a reconnect offer.
 * InitAndDisplay stores the player infos and the mode, then builds the search field and list
 * before showing the dialog. While the modal is open, UpdatePlayers replaces the infos and
 * refreshes the count and the list. In invitation mode bots are hidden and a selection can only
 * invite. Otherwise the offer depends on the selected player's room state. Dismiss unsubscribes
 * the current client from room-player updates.
 */
using ClientServer;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using static UiUtils.ConnectedPlayersListView;

namespace Modal
{
    /// <summary>
    /// ConnectedPlayersModal : An EntryModal to search connected players and invite, join or observe them
    /// </summary>
    public class ConnectedPlayersModal : EntryModal
    {
        public ConnectedPlayersListView playersListView;

        public GameObject listViewPlaceholderLayout;

        private const string DelayedInvitationText = "Inviter en différé";

        /// <summary>
        /// This is static, so the last list given is shared by every instance of the modal. Each
        /// InitAndDisplay or UpdatePlayers call replaces it.
        /// </summary>
        private static IEnumerable<IRoomPlayerInfo> RoomPlayerInfos { get; set; }
        private List<IRoomPlayerInfo> FilteredPlayerInfos { get; } = new List<IRoomPlayerInfo>();
        private bool IsInvitation { get; set; }
        /// <summary>
        /// Counts every player info, the current player included, but leaves out bots in invitation
        /// mode. GetMessage then subtracts one for the current player.
        /// </summary>
        private int PlayersNumber => RoomPlayerInfos.Count(playerInfo => !IsInvitation || !OnlineBotHelper.IsBot(playerInfo.Player.Id));
        /// <summary>
        /// Created only on the first display and then kept, so the chosen sort column carries over
        /// when the modal is shown again.
        /// </summary>
        private PlayerListSort Sort { get; set; }

        protected override ModalWidth ModalWidth => ModalWidth.MID_WIDE;

        /// <summary>
        /// Init the modal ui and display it
        /// </summary>
        /// <param name="roomPlayerInfos">The connected players and their rooms</param>
        /// <param name="isInvitation">Precise if this modal will propose player search or invitation</param>
        public void InitAndDisplay(IEnumerable<IRoomPlayerInfo> roomPlayerInfos, bool isInvitation)
        {
            RoomPlayerInfos = roomPlayerInfos;
            IsInvitation = isInvitation;
            InitUi();
            InitAndDisplay(isInvitation ? "Inviter des adversaires" : "Personnes connectées", 
                           GetMessage(PlayersNumber));
            if (!PlatformTool.IsMobile)
                FocusOnInputField();
        }

        private void InitUi()
        {
            InitSearchEntry();
            InitPlayersListView();
            // Starts with an empty search, so every eligible player is listed.
            UpdateFilteredPlayersListView("");
        }

        private void InitSearchEntry()
        {
            inputField.OnValueChanged.RemoveAllListeners();
            inputField.OnValueChanged.AddListener(SearchInputFieldValuedChanged);
        }

        private void InitPlayersListView()
        {
            if (Sort == null)
            {
                Sort = new PlayerListSort("connected_players_sort",
                    PlayerListColumn.Name,
                    PlayerListColumn.Level,
                    PlayerListColumn.Club,
                    PlayerListColumn.Match);
                // A change in the sort header re-filters with the current search text, treating a
                // null text as empty.
                playersListView.InitSortHeader(Sort, () => UpdateFilteredPlayersListView(inputField.Text ?? ""));
            }

            playersListView.Clear();
            // Removing the handler before adding it keeps exactly one subscription when the modal
            // is shown again, so one click is not handled twice.
            playersListView.ItemChosen -= BaseItemSelected;
            playersListView.ItemChosen += BaseItemSelected;
            UpdateFilteredPlayersListView();
        }

        /// <summary>
        /// With 5 counted players, the plural helper receives 4: the people other than the current
        /// player.
        /// </summary>
        private static string GetMessage(int playersNumber) => $"Il y a actuellement //{TextTool.HandlePlural(playersNumber - 1, new[] { "personne", "connectée" })}// en plus de vous-même.\n\nRecherchez des personnes par nom, prénom, club, numéro de licence ou nom de match";

        /// <summary>
        /// Handlde the search imput field valued change events
        /// </summary>
        /// <param name="value"></param>
        private void SearchInputFieldValuedChanged(string value) => UpdateFilteredPlayersListView(value);
        private void UpdatePlayersListView(List<IRoomPlayerInfo> players) => playersListView.SetItems(players);
        private void ConnectedPlayersListUpdated()
        {
            UpdateMessage(GetMessage(PlayersNumber));
            UpdateFilteredPlayersListView(inputField.Text ?? "");
        }

        private void UpdateFilteredPlayersListView(string searchString)
        {
            FilteredPlayerInfos.Clear();
            // The search ignores case and accents: the query and each field are lowercased and
            // stripped of diacritics before the substring test.
            searchString = searchString.ToLower().RemoveDiacritics();
            foreach (var playerInfo in RoomPlayerInfos)
            {
                var player = playerInfo.Player;
                // A player is kept when they are not the current player, are not a bot in
                // invitation mode, and either the search is blank or the text occurs in their id,
                // their room name, or (only when IsNotLicencie is false) their first name, last
                // name or club. For example, 'ren' matches a player of club 'Rennes' only if that
                // player has IsNotLicencie false.
                if (!player.Id.Equals(Managers.UiManager.CommonUiManager.CurrentClient.PlayerId) &&
                    (!IsInvitation || !OnlineBotHelper.IsBot(player.Id)) &&
                    (string.IsNullOrWhiteSpace(searchString) ||
                        (!string.IsNullOrWhiteSpace(player.Id) && player.Id.ToLower().RemoveDiacritics().Contains(searchString)) ||
                        (!player.IsNotLicencie && !string.IsNullOrWhiteSpace(player.FirstName) && player.FirstName.ToLower().RemoveDiacritics().Contains(searchString)) ||
                        (!player.IsNotLicencie && !string.IsNullOrWhiteSpace(player.LastName) && player.LastName.ToLower().RemoveDiacritics().Contains(searchString)) ||
                        (!player.IsNotLicencie && !string.IsNullOrWhiteSpace(player.Club) && player.Club.ToLower().RemoveDiacritics().Contains(searchString)) ||
                        (!string.IsNullOrWhiteSpace(playerInfo.RoomName) && playerInfo.RoomName.ToLower().RemoveDiacritics().Contains(searchString))))
                    FilteredPlayerInfos.Add(playerInfo);
            }

            // Sorting goes through the shared PlayerListSort, which gets the display name, the id
            // and the selected column's value for each side, so the order follows the column
            // picked in the header.
            FilteredPlayerInfos.Sort((left, right) =>
                Sort.Compare(ConnectedPlayerRow.GetDisplayName(left), left.Player.Id, GetSortValue(left),
                    ConnectedPlayerRow.GetDisplayName(right), right.Player.Id, GetSortValue(right)));
            UpdateFilteredPlayersListView();
        }

        private string GetSortValue(IRoomPlayerInfo player)
        {
            // Columns other than Level, Club and Match, such as Name, pass null as the extra sort
            // value.
            return Sort.Column switch
            {
                PlayerListColumn.Level => player.Player.RankStr,
                PlayerListColumn.Club => player.Player.Club,
                PlayerListColumn.Match => ConnectedPlayerRow.GetMatchLabel(player),
                _ => null
            };
        }

        private void UpdateFilteredPlayersListView()
        {
            UpdatePlayersListView(FilteredPlayerInfos);
            // An empty result hides the list and shows the placeholder layout instead.
            DisplayListView(FilteredPlayerInfos.Count > 0);
        }

        /// <summary>
        /// Handle a new player selected -> ask confirmation
        /// </summary>
        /// <param name="roomPlayerInfo"></param>
        private void BaseItemSelected(IRoomPlayerInfo roomPlayerInfo)
        {
            if (roomPlayerInfo != null)
            {
                // Outside invitation mode the offered action depends on the player's room, and
                // nothing happens when there is no current client.
                if (!IsInvitation)
                {
                    var client = Managers.UiManager.CommonUiManager.CurrentClient;
                    if (client != null)
                        AskPlayerAction(roomPlayerInfo, client);
                }
                else
                {
                    // In invitation mode the current room must have space, and the message quotes
                    // the connector's limits for players and spectators. A player already in a
                    // room gets a refusal, worded differently when that room is not joinable. Only
                    // a player outside any room is asked about an invitation, and no delayed
                    // option is offered in this mode.
                    if (Managers.UiManager.CommonUiManager.CurrentClient.IsGameRoomFull)
                      ModalsManager.StaticDisplayAskModal("Vous ne pouvez pas inviter de nouvelles personnes car le match est plein (" + ConnectorManager.Connector.MaxPlayersNumber + " personnes en jeu et " + ConnectorManager.Connector.MaxSpecsNumber + " personnes en observation maximum).", true, false, false, null);
                    else if (roomPlayerInfo.IsInRoom)
                    {
                        if (!roomPlayerInfo.IsJoinableOrInvitable)
                            CantInvitePlayer();
                        else
                            ModalsManager.StaticDisplayAskModal("Vous ne pouvez pas inviter cette personne car elle est déjà dans " + ConnectorManager.Connector.ARoomString + ".", true, false, false, null);
                    }
                    else
                        AskInvite(roomPlayerInfo);
                }
                }
        }

        /// <summary>
        /// Selet the input field to immediatly start to type
        /// </summary>
        private void FocusOnInputField()
        {
            inputField.Select();
        }

        private void AskPlayerAction(IRoomPlayerInfo roomPlayerInfo, ClientServer.ClassicClient client)
        {
            // Reconnection takes precedence over every other choice when the room is joinable and
            // the client is allowed to reconnect to it.
            if (roomPlayerInfo.IsInRoom && roomPlayerInfo.IsJoinableOrInvitable && roomPlayerInfo.CanReconnect(client.PlayerId))
            {
                AskReconnect(roomPlayerInfo);
                return;
            }

            Action delayedInvitation = null;
            // The delayed invitation is offered only when IsNotLicencie is false, the player is
            // not a bot and the client passes CanInviteDelayed. It is then added as an extra
            // choice to whichever dialog follows.
            if (!roomPlayerInfo.Player.IsNotLicencie && !OnlineBotHelper.IsBot(roomPlayerInfo.Player.Id) && CanInviteDelayed(client))
            {
                delayedInvitation = () =>
                {
                    // These conditions are checked again on click because the dialog may be
                    // answered later. By then this modal may be destroyed (Unity makes a destroyed
                    // object compare equal to null) or closed, the client may have changed, or the
                    // delayed game may no longer be allowed.
                    if (this == null || !IsDisplayed || client != Managers.UiManager.CommonUiManager.CurrentClient || !CanInviteDelayed(client))
                        return;
                    Dismiss();
                    Managers.UiManager.CommonUiManager.RequestDelayedGameOpponent(client, roomPlayerInfo.Player.Id);
                };
            }

            if (!roomPlayerInfo.IsInRoom)
                AskInvite(roomPlayerInfo, delayedInvitation);
            else
            {
                string notJoinableMessage = null;
                // The reasons are tested in order and the first one that applies is shown: not
                // joinable, private room without permission, full room, then a running game with
                // no spectator seats left.
                if (!roomPlayerInfo.IsJoinableOrInvitable)
                    notJoinableMessage = "Cette personne est dans une partie en différé.";
                else if (!roomPlayerInfo.IsRoomPublic && !SecurityTool.CanJoinPrivateRoom(client.PlayerId))
                    notJoinableMessage = "Cette personne est dans un match privé.\nUne invitation est requise pour le rejoindre.";
                else if (roomPlayerInfo.IsRoomFull)
                    notJoinableMessage = "Ce match accueille déjà le nombre maximal de personnes en jeu et en observation.";
                else if (roomPlayerInfo.IsPlayingGame && roomPlayerInfo.IsRoomFullOfSpecs)
                    notJoinableMessage = "Une partie est en cours et toutes les places d’observation sont occupées.";
                // A blocking reason shows only its message, plus the delayed invitation choice
                // when one was built. Otherwise the join dialog is offered.
                if (notJoinableMessage != null)
                    ModalsManager.StaticDisplayAskModal(roomPlayerInfo.Player.CompleteName, notJoinableMessage, delayedInvitation == null ? null : DelayedInvitationText, delayedInvitation, true, true, false, null);
                else
                    AskJoin(roomPlayerInfo, delayedInvitation);
            }
        }

        private static bool CanInviteDelayed(ClientServer.ClassicClient client)
        {
            // Because && short-circuits, the maintenance check runs only when CanStartNewDg is
            // true, and its result also decides whether the delayed option is offered.
            return client.CanStartNewDg && Managers.UiManager.CommonUiManager.TryDisplayMaintenanceMessage(false, Utils.GlobalMatchAction.CREATE, true, false);
        }

        private static void CantInvitePlayer()
        {
            ModalsManager.StaticDisplayAskModal("Vous ne pouvez pas inviter cette personne car elle est dans une partie en différé.", true, false, false, null);
        }

        private void AskInvite(IRoomPlayerInfo roomPlayerInfo, Action delayedInvitation = null)
        {
            var message = $"Voulez-vous inviter //{roomPlayerInfo.Player.CompleteName}// à jouer\u00A0?";
            // The invite action sends the invitation through the current client, if there is one,
            // and closes this modal. The delayed invitation label and action appear only when one
            // was built.
            ModalsManager.StaticDisplayAskModal("Inviter", message, delayedInvitation == null ? null : DelayedInvitationText, IsInvitation ? "Inviter" : "Inviter en direct", delayedInvitation,
                () =>
                {
                    Managers.UiManager.CommonUiManager.CurrentClient?.InvitePlayerToPlay(new ClassicOnlinePlayer[] { roomPlayerInfo.Player }); 
                    Dismiss();
                }, true, true, false, null);
        }

        private static void AskReconnect(IRoomPlayerInfo roomPlayerInfo)
        {
            var message = $"//{roomPlayerInfo.Player.CompleteName}// est dans {ConnectorManager.Connector.TheRoomString} //{roomPlayerInfo.RoomName}//.\nVoulez-vous vous reconnecter à ce match\u00A0?";
            // Reconnecting joins the room with the observe flag false, as a player rather than as
            // a spectator.
            ModalsManager.StaticDisplayAskModal(roomPlayerInfo.RoomName, message, "Se reconnecter",
                () => Managers.UiManager.CommonUiManager.TryJoinMatch(roomPlayerInfo.RoomId, false), true, true, false, null);
        }

        private static void AskJoin(IRoomPlayerInfo roomPlayerInfo, Action delayedInvitation)
        {
            var message = $"//{roomPlayerInfo.Player.CompleteName}// est dans le match //{roomPlayerInfo.RoomName}//.";
            Action observeAction = () => Managers.UiManager.CommonUiManager.TryJoinMatch(roomPlayerInfo.RoomId, true);
            // When a game is running or the player seats are full, the only choice is to observe.
            // Otherwise joining is offered, with observing as well unless the spectator seats are
            // full.
            if (roomPlayerInfo.IsPlayingGame || roomPlayerInfo.IsRoomFullOfPlayers)
                ModalsManager.StaticDisplayAskModal(roomPlayerInfo.RoomName, message, delayedInvitation == null ? null : DelayedInvitationText, "Observer",
                    delayedInvitation, observeAction, true, true, false, null);
            else
                ModalsManager.StaticDisplayAskModal(roomPlayerInfo.RoomName, message, roomPlayerInfo.IsRoomFullOfSpecs ? null : "Observer", "Rejoindre",
                    roomPlayerInfo.IsRoomFullOfSpecs ? null : observeAction,
                    () => Managers.UiManager.CommonUiManager.TryJoinMatch(roomPlayerInfo.RoomId, false), true, true, false, null);
        }

        private void DisplayListView(bool anyPlayer)
        {
            playersListView.gameObject.SetActive(anyPlayer);
            listViewPlaceholderLayout.SetActive(!anyPlayer);
        }

        /// <summary>
        /// Called while the modal is open with a fresh list. It recomputes the count in the message
        /// and re-runs the current search.
        /// </summary>
        public void UpdatePlayers(IEnumerable<IRoomPlayerInfo> roomPlayerInfos)
        {
            RoomPlayerInfos = roomPlayerInfos;
            ConnectedPlayersListUpdated();
        }

        public override void Dismiss()
        {
            // Unsubscribes the current client, if any, from room-player updates before the modal
            // closes.
            Managers.UiManager.CommonUiManager.CurrentClient?.UnsubscribeFromRoomPlayerInfosListUpdate();
            base.Dismiss();
        }
    }
}
