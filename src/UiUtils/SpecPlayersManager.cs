/*
 * Builds and refreshes the spectator list, with one item per player kept in a dictionary. Init
 * sorts the players with the client's comparer, removes old items, then instantiates and fills a
 * prefab item for each player. UpdatePlayerLayout later refreshes a single item. Its hand comes
 * from the replay round when in replay, otherwise from the current hand, and is sorted
 * alphabetically when that option is on.
 */
using ClientServer;
using Managers.Menus;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Board;
using static Tools.LayoutTool;
using static Tools.OptionsTool;
using static Tools.InstantiateTool;

namespace UiUtils
{
	public class SpecPlayersManager : MonoBehaviour
	{
		[SerializeField] public GameObject specPlayerPrefab;
		[SerializeField] public GameObject specPlayersLayout;
		[SerializeField] public GameObject scrollView;

		/// <summary>
		/// Init fills this with PlayerId keys; Dictionary.Add throws if the same key arrives twice.
		/// </summary>
		Dictionary<string, SpecPlayerItemLayout> PlayerLayouts { get; set; } = new Dictionary<string, SpecPlayerItemLayout>();

		void ClearLayout()
		{
			ClearChildren(specPlayersLayout);
			PlayerLayouts.Clear();
		}

		public void Init(ClassicClient client, IEnumerable<OnlinePlayer> players, bool isInReplay, int replayRoundNumber, Action<string> playerClicked)
		{
			List<OnlinePlayer> sortedPlayers = new List<OnlinePlayer>(players);
			sortedPlayers.Sort(client.BuildSpectateLayoutPlayersComparer());

			// Hides the scroll view when there are no players.
			scrollView.SetActive(players.Any());
			// Clearing before adding stops keys from a previous Init from colliding with the new
			// ones.
			ClearLayout();

			foreach (OnlinePlayer player in sortedPlayers)
			{
				SpecPlayerItemLayout playerItem = InstantiatePrefab<SpecPlayerItemLayout>(specPlayerPrefab, specPlayersLayout);

				// The lambda captures this loop's player, so each item reports its own PlayerId
				// when clicked.
				playerItem.Init(player, client.GetPlayerColor(player.Id), client.GameSettings.PulledLettersNumber, () => playerClicked?.Invoke(player.PlayerId));

				PlayerLayouts.Add(player.PlayerId, playerItem);

				UpdatePlayerLayout(client, playerItem, player, isInReplay, replayRoundNumber);
			}
		}

		public void UpdatePlayerLayout(ClassicClient client, IOnlinePlayer player, bool isInReplay, int replayRoundNumber)
		{
			// Ids with no item are silently ignored.
			if (PlayerLayouts.TryGetValue(player.Id, out SpecPlayerItemLayout playerItem))
				UpdatePlayerLayout(client, playerItem, player, isInReplay, replayRoundNumber);
		}

		static void UpdatePlayerLayout(ClassicClient client, SpecPlayerItemLayout playerItem, IOnlinePlayer player, bool isInReplay, int replayRoundNumber)
		{
			bool shouldHighlightPlayer = client.ShouldHighlightPlayer(player.Id, replayRoundNumber);
			// A new HandLetters sized to PulledLettersNumber is passed as the fallback argument to
			// both lookups.
			HandLetters handLetters = isInReplay ? client.TryGetHandLettersAtRoundNum(player.Id, replayRoundNumber, new HandLetters(client.GameSettings.PulledLettersNumber)) :
													client.TryGetCurrentHandLetters(player.Id, new HandLetters(client.GameSettings.PulledLettersNumber));
			// Sorting is applied to the fetched hand only when the option is enabled.
			if (IsOptionEnabled(OptionsMenuItem.SortLettersAlphabetically))
				handLetters.SortAlphabetically();
			playerItem.UpdateLayout(client.GetSpecPlayerInfo(player.Id), client.IsSpecFollowedPlayer(player.Id), shouldHighlightPlayer, new HandLetters(handLetters));
		}

		public void UpdateAllTilesLayout()
		{
			// Refreshes the tile visuals of every item currently in the list.
			foreach ((string _, SpecPlayerItemLayout playerLayout) in PlayerLayouts)
				playerLayout.UpdateAllTilesLayout();
		}
	}
}
