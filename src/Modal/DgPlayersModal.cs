/*
 * Lets the user pick an opponent for a delayed game from the players currently connected and from
 * players found by a server search, then confirms and sends the request. Connected players come
 * from InitAndDisplay or UpdateConnectedPlayers and are filtered locally by the search text, while
 * server results arrive through UpdateRequestedPlayers. Both paths end in
 * UpdateFilteredPlayersListView, which merges the two sets, sorts them with PlayerListSort and
 * shows either the list or its placeholder. Typing cancels any pending search and schedules a new
 * request after one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClientServer;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{
  public class DgPlayersModal : EntryModal
  {
    [SerializeField] public DgPlayersListView playersListView;
    [SerializeField] public GameObject listViewPlaceholderLayout;
    [SerializeField] public Image progressImage;

    private List<ClassicOnlinePlayer> FilteredPlayers { get; } =
      new List<ClassicOnlinePlayer>();

    /// <summary>
    /// Static, so every instance shares both lists and they survive between openings;
    /// InitAndDisplay replaces both.
    /// </summary>
    private static IEnumerable<ClassicOnlinePlayer> ConnectedPlayersInfo { get; set; }
    private static List<ClassicOnlinePlayer> RetrievedPlayersInfo { get; set; }
    private PlayerListSort Sort { get; set; }

    protected override ModalWidth ModalWidth => PlatformTool.IsPhone
      ? ModalWidth.MID_WIDE
      : ModalWidth.NORMAL;

    /// <summary>
    /// Cancels the delayed request scheduled by the last keystroke; CancelSearch runs on new input,
    /// on dismissal and on disable.
    /// </summary>
    private CancellationTokenSource SendRequestCancelToken { get; set; }


    public void InitAndDisplay(IEnumerable<ClassicOnlinePlayer> players)
    {
      // A pending search from an earlier opening is cancelled before the static lists are reset.
      CancelSearch();

      if (Managers.UiManager.CommonUiManager.CurrentClient == null)
        return;

      ConnectedPlayersInfo = players;
      // RetrievedPlayersInfo must exist before InitUi, which reads it while filtering.
      RetrievedPlayersInfo = new List<ClassicOnlinePlayer>();

      InitUi();

      InitAndDisplay("Choisissez votre adversaire", GetMessage());
      FocusOnInputField();
    }

    protected void Update()
    {
      UiTool.RotateProgressIcon(progressImage);
    }

    private void InitUi()
    {
      InitSearchEntry();
      InitPlayersListView();
      UpdateFilteredPlayersListView("");
    }

    private void InitSearchEntry()
    {
      inputField.OnValueChanged.RemoveAllListeners();
      inputField.OnValueChanged.AddListener(SearchInputFieldValuedChanged);
    }

    private void InitPlayersListView()
    {
      // The sort and its header are created once per instance, so reopening keeps the chosen
      // column.
      if (Sort == null)
      {
        Sort = new PlayerListSort("dg_players_sort", new PlayerListColumn[]
        {
          PlayerListColumn.Name,
          PlayerListColumn.License,
          PlayerListColumn.Level
        });
        playersListView.InitSortHeader(Sort, () => UpdateFilteredPlayersListView(inputField.Text ?? ""));
      }

      playersListView.Clear();

      // Removing before adding keeps a single ItemChosen handler however many times the modal is
      // opened.
      playersListView.ItemChosen -= BaseItemSelected;
      playersListView.ItemChosen += BaseItemSelected;

      SetProgressIconVisible(false);

      // Shows whatever FilteredPlayers still holds; InitUi refreshes it right after with an empty
      // search.
      UpdateFilteredPlayersListView();
    }

    private static string GetMessage()
    {
      return
        "Choisissez parmi les personnes actuellement connectées (en bleu), ou recherchez par nom, prénom ou numéro de licence";
    }

    private void SearchInputFieldValuedChanged(string value)
    {
      CancelSearch();

      ClassicClient client = Managers.UiManager.CommonUiManager.CurrentClient;

      if (client == null)
        return;

      // Clear requested players while searching.
      UpdateRequestedPlayers(new List<SimpleEloPlayer>());

      // Blank input, input shorter than two characters, or input starting with a space sends no
      // request, but connected players were already re-filtered by the clear above.
      if (string.IsNullOrWhiteSpace(value) || value.Length < 2 || char.IsWhiteSpace(value[0]))
        return;

      SetProgressIconVisible(true);
      SendRequestCancelToken = new CancellationTokenSource();
      // One-second debounce: each keystroke cancels the previous token, so only text left
      // unchanged for a second is sent.
      ThreadTool.Delay(1000, () =>
      {
        // The callback can run after the modal was destroyed or hidden or the client changed; this
        // == null relies on Unity's destroyed-object check.
        if (this == null || !IsDisplayed || client != Managers.UiManager.CommonUiManager.CurrentClient)
          return;
        client.SendPlayersListRequest(value);
      }, SendRequestCancelToken);
    }

    private void UpdatePlayersListView(IReadOnlyList<ClassicOnlinePlayer> players)
    {
      playersListView.SetItems(players);
    }

    private void ConnectedPlayersListUpdated()
    {
      UpdateFilteredPlayersListView(inputField.Text ?? "");
    }

    private void UpdateFilteredPlayersListView(string searchString)
    {
      string currentPlayerId = Managers.UiManager.CommonUiManager.CurrentClient?.PlayerId;

      if (currentPlayerId == null)
        return;

      // First: populate the list with the last retrieved players that are not currently connected.
      FilteredPlayers.Clear();
      // Retrieved players who are also connected are skipped so they are not listed twice;
      // retrieved players are not matched against the search text again.
      foreach (ClassicOnlinePlayer player in RetrievedPlayersInfo.Where(player => !IsConnected(player.Id)))
        FilteredPlayers.Add(player);

      // Second: add all currently connected players that match the search.
      string searchStringNoDiacritics = TextTool.RemoveDiacritics(searchString.ToLower());
      foreach (ClassicOnlinePlayer player in ConnectedPlayersInfo)
      {
        // The current player and bots are excluded; an empty search keeps everyone else, otherwise
        // the lowercased, diacritic-free text must appear in the last name, first name or id, e.g.
        // "Ec" becomes "ec" and matches a last name "École".
        if (!player.Id.Equals(currentPlayerId) && !OnlineBotHelper.IsBot(player.Id)
                                               && (string.IsNullOrWhiteSpace(searchStringNoDiacritics)
                                                   || (!string.IsNullOrWhiteSpace(player.LastName)
                                                       && TextTool.RemoveDiacritics(player.LastName.ToLower()).Contains(
                                                         searchStringNoDiacritics))
                                                   || (!string.IsNullOrWhiteSpace(player.FirstName)
                                                       && TextTool.RemoveDiacritics(
                                                         player.FirstName.ToLower()).Contains(searchStringNoDiacritics))
                                                   || (!string.IsNullOrWhiteSpace(player.Id) &&
                                                       TextTool.RemoveDiacritics(player.Id.ToLower())
                                                         .Contains(searchStringNoDiacritics))))
        {
          FilteredPlayers.Add(player);
        }
      }

      // The sort covers the merged list, so retrieved and connected players end up interleaved by
      // the chosen column.
      FilteredPlayers.Sort((left, right) => Sort.Compare(
        left.CompleteInvertedName, left.Id, GetSortValue(left),
        right.CompleteInvertedName, right.Id, GetSortValue(right)));

      UpdateFilteredPlayersListView();
    }

    private static bool IsConnected(string playerId)
    {
      return ConnectedPlayersInfo.Any(player => player.Id.Equals(playerId));
    }

    /// <summary>
    /// Level sorts on the Elo text and License on the id only for licensed players; other columns
    /// give null, leaving the names and ids as the only values Sort.Compare gets.
    /// </summary>
    private string GetSortValue(ClassicOnlinePlayer player)
    {
      switch (Sort.Column)
      {
        case PlayerListColumn.Level:
          return player.Elo?.ToString();
        case PlayerListColumn.License:
          return ClassicOnlinePlayer.IsPlayerLicencie(player.Id) ? player.Id : null;
        default:
          return null;
      }
    }

    private void UpdateFilteredPlayersListView()
    {
      UpdatePlayersListView(FilteredPlayers);
      DisplayListView(FilteredPlayers.Count > 0);
    }

    private void BaseItemSelected(ClassicOnlinePlayer player)
    {
      if (player == null)
        return;
      AskPlayerConfirmation(player);
    }

    /// <summary>
    /// The client is captured now and compared again on confirm, so a confirmation after a client
    /// change or after the modal closed does nothing.
    /// </summary>
    private void AskPlayerConfirmation(OnlinePlayer player)
    {
      ClassicClient client = Managers.UiManager.CommonUiManager.CurrentClient;

      if (client == null)
        return;

      ModalsManager.StaticDisplayAskModal("Invitation",
        $"Voulez-vous inviter {player.CompleteName} à jouer une partie en différé\u00A0?",
        null, "Confirmer", null,
        () =>
        {
          if (this == null || !IsDisplayed || client != Managers.UiManager.CommonUiManager.CurrentClient)
            return;

          // Dismissing before the request also cancels any search and unsubscribes from room
          // player updates.
          Dismiss();

          Managers.UiManager.CommonUiManager.RequestDelayedGameOpponent(client, player.PlayerId);
        });
    }

    private void FocusOnInputField()
    {
      inputField.Select();
    }

    private void DisplayListView(bool anyPlayer)
    {
      playersListView.gameObject.SetActive(anyPlayer);
      listViewPlaceholderLayout.SetActive(!anyPlayer);
    }

    /// <summary>
    /// Each call replaces the retrieved list, hides the spinner and re-filters, e.g. an empty list
    /// clears the results of the previous search.
    /// </summary>
    public void UpdateRequestedPlayers(IEnumerable<SimpleEloPlayer> players)
    {
      RetrievedPlayersInfo.Clear();
      SetProgressIconVisible(false);

      foreach (SimpleEloPlayer player in players)
      {
        // Only the names, identifier and Elo are carried over from each search result.
        RetrievedPlayersInfo.Add(new ClassicOnlinePlayer(
          player.FirstName, player.LastName,
          player.Identifier, null, null, null, player.Elo
        ));
      }

      ConnectedPlayersListUpdated();
    }

    private void SetProgressIconVisible(bool isVisible)
    {
      progressImage.gameObject.SetActive(isVisible);
    }

    public override void Dismiss()
    {
      CancelSearch();
      // Stops room player list updates for this client once the modal closes.
      Managers.UiManager.CommonUiManager.CurrentClient?.UnsubscribeFromRoomPlayerInfosListUpdate();
      base.Dismiss();
    }

    protected override void OnDisable()
    {
      CancelSearch();
      base.OnDisable();
    }

    private void CancelSearch()
    {
      SendRequestCancelToken?.Cancel();
      SendRequestCancelToken = null;
    }

    /// <summary>
    /// Rebuilds the static connected list from the room infos and re-filters with the current
    /// search text.
    /// </summary>
    public void UpdateConnectedPlayers(IEnumerable<IRoomPlayerInfo> roomPlayerInfos)
    {
      ConnectedPlayersInfo = ClassicOnlinePlayer.BuildList(roomPlayerInfos);

      ConnectedPlayersListUpdated();
    }
  }
}
