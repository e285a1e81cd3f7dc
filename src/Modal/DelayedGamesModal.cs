/*
 * Lists the delayed games in progress for the current client in a scrolling modal, sized so the
 * list fits below the modal's fixed items.
 */
using ClientServer;
using UiUtils;
using UnityEngine;

namespace Modal
{
  public class DelayedGamesModal : AskModal
  {
    [SerializeField] public DelayedGamesSectionManager delayedGamesInProgressListManager;

    private static ClassicClient CurrentClient => Managers.UiManager.CommonUiManager.CurrentClient;

    public void InitAndDisplay()
    {
      delayedGamesInProgressListManager.Init(false);
      UpdateDelayedGames();

      InitAndDisplay("Parties en différé en cours", null, null, true);
    }

    public void UpdateDelayedGames()
    {
      // Skipped when there is no current client, so the list keeps its last content.
      if (CurrentClient != null)
        delayedGamesInProgressListManager.UpdateDelayedGames(true, CurrentClient.MatchId);
    }

    protected override float GetScrollableContentHeight()
    {
      // E.g. a max height of 400 leaves 346 for the list, and the result is the list height
      // returned for that limit plus 4.
      float maxHeight = ModalManager.GetSizeByWidth(ModalWidth);
      const float minHeight = 54; // this is the fixed height of items besides the list
      float maxListAreaHeight = maxHeight - minHeight;
      return 4f + delayedGamesInProgressListManager.GetListHeight(maxListAreaHeight);
    }
  }
}
