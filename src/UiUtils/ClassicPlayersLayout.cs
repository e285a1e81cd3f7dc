/*
 * Builds and updates the player cards for a classic match. ResetLayout clears both sides and
 * creates one ClassicPlayerLayout per player: the first goes on the left and the rest on the
 * right. Each card is keyed by player id in PlayerLayouts and PlayerIsLeft. The per-player Update
 * methods find a card by id and forward the call to it, doing nothing for unknown ids. Before a
 * game the class shows unscored cards or a single placeholder; during or after a game it takes
 * scores, colors, states and results from the client.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UiUtils
{
    public class ClassicPlayersLayout : MonoBehaviour
    {
        public HorizontalLayoutGroup layoutGroup;
        public GameObject playerLayoutPrefab;
        public GameObject leftPlayerParentLayout;
        public GameObject rightPlayerParentLayout;
        Dictionary<string, ClassicPlayerLayout> PlayerLayouts { get; } = new();
        Dictionary<string, bool> PlayerIsLeft { get; } = new();

        void Awake()
        {
            // Mobile gets 3 units of padding on every side of the group; other platforms get none.
            var padding = PlatformTool.IsMobile ? 3 : 0;
            layoutGroup.padding = new(padding, padding, padding, padding);
        }

        public void ResetLayout(ClassicClient client, IEnumerable<OnlinePlayer> players, System.Action<string> playerClicked)
        {
            var playersList = players.Where(player => player != null).ToList();
            leftPlayerParentLayout.SetActive(true);
            // On mobile the right side is hidden when there are no players, because only the
            // placeholder is shown and it goes on the left.
            rightPlayerParentLayout.SetActive(!PlatformTool.IsMobile || playersList.Any());

            // Clear must come before the rebuild. AddPlayerLayout picks the side from
            // PlayerLayouts.Count, and Dictionary.Add would throw on ids already present.
            Clear();

            if (client.IsGameInProgress)
            {
                // Winners are looked up only once the game has ended. While the game is running,
                // the null list makes every result DEFAULT.
                var winnerPlayersIds = client.IsGameEnded ? client.GetWinnerPlayersIds() : null;
                // The shared players-info dictionary stays locked for the whole loop, and players
                // missing from it get no card.
                lock (client.PersistentGamePlayersInfos)
                {
                    foreach (var player in playersList)
                    {
                        if (client.PersistentGamePlayersInfos.ContainsKey(player.Id))
                        {
                            AddPlayerLayout(player.Id, player.TruncatedName, (int)client.GetScore(player.Id), client.GetPlayerColor(player.Id), client.PersistentGamePlayersInfos[player.Id].PlayerGameState, GetGameResultPlayerState(winnerPlayersIds, player.Id, client.IsForfeit(player.Id)), client.IsDelayedGame, playerClicked);
                        }
                    }
                }
            }
            else
            {
                if (playersList.Any())
                {
                    foreach (var player in playersList)
                    {
                        // Before the game, cards have no score (so they show the waiting text), a
                        // black name and no status icon.
                        AddPlayerLayout(player.Id, player.TruncatedName, null, Color.black, PlayerGameState.STARTED_GAME, GameResultPlayerState.DEFAULT, client.IsDelayedGame, playerClicked);
                    }
                }
                else
                {
                    AddPlaceholderLayout(client.IsDelayedGame);
                }
            }
        }

        public static GameResultPlayerState GetGameResultPlayerState(List<string> winnerPlayersIds, string playerId, bool isPlayerForfeit)
        {
            if (playerId != null && winnerPlayersIds != null)
            {
                // Forfeit takes priority over everything. Otherwise a player among the winners
                // gets WIN if alone and DRAW if the win is shared. Example: winners [a] gives WIN
                // for a; winners [a, b] gives DRAW for both; c gets DEFAULT in either case.
                return isPlayerForfeit ? GameResultPlayerState.FORFEIT :
                    winnerPlayersIds.Contains(playerId) ?
                        winnerPlayersIds.Count == 1 ?
                            GameResultPlayerState.WIN :
                            winnerPlayersIds.Count > 1 ?
                                GameResultPlayerState.DRAW :
                                GameResultPlayerState.DEFAULT :
                        GameResultPlayerState.DEFAULT;
            }

            return GameResultPlayerState.DEFAULT;
        }

        void AddPlayerLayout(string playerId, string playerLabel, int? score, Color playerColor, PlayerGameState playerState, GameResultPlayerState playerResultState, bool isDg, System.Action<string> playerClicked)
        {
            // The first card added goes left and every later one goes right, so with three players
            // two cards share the right parent.
            var isLeft = PlayerLayouts.Count == 0;
            var parentLayout = isLeft ? leftPlayerParentLayout : rightPlayerParentLayout;
            var playerLayout = InstantiateTool.InstantiatePrefab<ClassicPlayerLayout>(playerLayoutPrefab, parentLayout);
            playerLayout.Init(playerId, playerLabel, score, playerColor, playerState, playerResultState, isDg, playerClicked);
            PlayerLayouts.Add(playerId, playerLayout);
            PlayerIsLeft.Add(playerId, isLeft);
        }

        void AddPlaceholderLayout(bool isDg)
        {
            // The placeholder is not registered in the dictionaries, so the Update methods and
            // highlights never reach it. Its null id also makes its button non-interactable.
            var playerLayout = InstantiateTool.InstantiatePrefab<ClassicPlayerLayout>(playerLayoutPrefab, leftPlayerParentLayout);
            playerLayout.Init(null, "-", null, Color.black, PlayerGameState.STARTED_GAME, GameResultPlayerState.DEFAULT, isDg, null);
        }

        void Clear()
        {
            PlayerLayouts.Clear();
            PlayerIsLeft.Clear();
            LayoutTool.ClearChildren(leftPlayerParentLayout);
            LayoutTool.ClearChildren(rightPlayerParentLayout);
        }

        bool TryGetPlayerLayout(string playerId, out ClassicPlayerLayout layout)
        {
            layout = null;
            // Null or empty ids fail early, which also keeps a null key away from the dictionary
            // lookup, where it would throw.
            return !string.IsNullOrEmpty(playerId) && PlayerLayouts.TryGetValue(playerId, out layout);
        }

        public void UpdateScore(string playerId, int score)
        {
            if (TryGetPlayerLayout(playerId, out var playerLayout))
            {
                playerLayout.UpdateScore(score);
            }
        }

        public void UpdatePlayer(string playerId, string playerLabel)
        {
            if (TryGetPlayerLayout(playerId, out var playerLayout))
            {
                playerLayout.UpdatePlayer(playerLabel);
            }
        }

        public void UpdatePlayerState(string playerId, PlayerGameState playerGameState, GameResultPlayerState playerResultState)
        {
            if (TryGetPlayerLayout(playerId, out var playerLayout))
            {
                playerLayout.UpdatePlayerState(playerGameState, playerResultState);
            }
        }

        public void UpdatePreGameState(string playerId, bool readyToPlay)
        {
            if (TryGetPlayerLayout(playerId, out var playerLayout))
            {
                playerLayout.UpdatePreGameState(readyToPlay);
            }
        }

        public void UpdateColor(string playerId, Color playerColor)
        {
            if (TryGetPlayerLayout(playerId, out var playerLayout))
            {
                playerLayout.UpdatePlayerColor(playerColor);
            }
        }

        public void UpdateTime(bool isDg, bool isPreMatch, string playerId, long timeMs, bool isAdditionalMinute, bool isMyTurn, int roundNum)
        {
            if (TryGetPlayerLayout(playerId, out var playerLayout))
            {
                playerLayout.UpdateTime(isDg, isPreMatch, timeMs, isAdditionalMinute, isMyTurn, roundNum);
            }
        }

        public void HighlightPlayer(string playerIdToHighlight)
        {
            foreach (var kvp in PlayerLayouts)
            {
                // A card with no side entry is treated as a right-side card.
                var isLeft = PlayerIsLeft.TryGetValue(kvp.Key, out var playerIsLeft) && playerIsLeft;
                // Every card is updated. Passing null clears all highlights, and passing an id
                // highlights only that card.
                kvp.Value.SetHighlighted(playerIdToHighlight != null && kvp.Key.Equals(playerIdToHighlight), isLeft);
            }
        }

        public void ResetHighlights(string playerIdToHighlight)
        {
            HighlightPlayer(playerIdToHighlight);
        }
    }
}
