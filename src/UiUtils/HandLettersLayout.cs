/*
 * Builds a row of HandTile instances, one per hand slot, in a horizontal layout. Init rebuilds the
 * row from scratch, UpdateAllTilesLayout refreshes every tile, and GetHandTile looks a tile up by
 * slot index.
 */
using System.Collections.Generic;
using Game.Tile;
using Managers.UiManager;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class HandLettersLayout : MonoBehaviour
    {
        public HorizontalLayoutGroup horizontalLayoutGroup;
        public GameObject            handTilePrefab;

        private List<HandTile> HandTiles { get; } = new();

        public void Init(DragLayout dragLayout, int tilesNumber, bool isSpecHandLetters = false)
        {
            // Clears both the old children and the list, so calling Init again does not stack
            // duplicate tiles.
            LayoutTool.ClearChildren(gameObject);

            HandTiles.Clear();

            horizontalLayoutGroup.spacing = Tools.PlatformTool.IsDesktop ? 0 : 4;

            for (int handIndex = 0; handIndex < tilesNumber; handIndex++)
            {
                HandTile tile =
                    InstantiateTool.InstantiatePrefab<HandTile>(handTilePrefab, gameObject);

                // Each tile gets its slot index, which matches its position in HandTiles.
                tile.Init(dragLayout, isSpecHandLetters, handIndex);

                HandTiles.Add(tile);
            }
        }

        public void UpdateAllTilesLayout()
        {
            foreach (HandTile tile in HandTiles)
            {
                tile.UpdateTileLayout();
            }
        }

        public HandTile GetHandTile(int tileIndex)
        {
            // An index outside 0 to tilesNumber - 1 throws from the list indexer.
            return HandTiles[tileIndex];
        }
    }
}
