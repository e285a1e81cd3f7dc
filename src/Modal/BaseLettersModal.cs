/*
 * Shows a grid of letter tiles, each with how many of that letter remain. Subclasses supply the
 * tile prefab, the title and the per-tile rendering. InitUi clears the grid, sizes square cells
 * from the modal width, counts each letter in the still-letters list and registers each created
 * tile under its character. UpdateLetters later recounts from a new list and sends the counts to
 * the registered tiles. A size change rebuilds everything because the cell width depends on the
 * modal width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Managers.UiManager;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public abstract class BaseLettersModal<T> : AskModal where T : Game.Tile.LetterModalTile
    {
        private const float RowsNumber = 5f;
        private const float ColumnsNumber = 6f;
        private const float GridCellsSpacing = 10f;
        public GridLayoutGroup lettersGrid;
        public GameObject emptyTilePrefab;
        protected abstract string GetTitle();
        protected abstract int EmptyTilesNumberNeeded { get; }
        protected abstract GameObject TilePrefab { get; }
        protected abstract bool IsJokerTileIncluded { get; }
        protected abstract void UpdateLetter(T tile, char letter, int lettersNumber);
        private Dictionary<char, T> TileLayouts { get; set; }

        public void InitAndDisplay()
        {
            InitUi();
            // Both button texts are null, so only the close cross remains.
            InitAndDisplay(title: GetTitle(), message: null, positiveText: null, positiveAction: null, displayCrossToQuit: true);
        }

        private void InitUi()
        {
            // A fresh dictionary plus clearing the grid's children lets a rebuild add every key
            // again without duplicate-key errors from Add.
            TileLayouts = new Dictionary<char, T>();

            LayoutTool.ClearChildren(lettersGrid.gameObject);

            float tileWidth = InitGrid();

            List<char> lettersPull = GameUiManagerLocator.Get().GetStillLetters();
            InitTiles(tileWidth, lettersPull);
        }

        private float InitGrid()
        {
            float tileWidth = GetTileWidth();

            lettersGrid.cellSize = new Vector2(tileWidth, tileWidth);
            lettersGrid.spacing = new Vector2(GridCellsSpacing, GridCellsSpacing);

            return tileWidth;
        }

        /// <summary>
        /// For a modal width of 800 this is (800 - 30 - 50) / 6 = 120. The 50 equals the five
        /// 10-unit gaps between six columns.
        /// </summary>
        private float GetTileWidth() =>
            (ModalManager.GetSizeByWidth(ModalWidth) - 2 * 15f - 50f) / ColumnsNumber;

        public override void OnSizeUpdated()
        {
            base.OnSizeUpdated();
            
            InitUi();
        }

        private void InitTiles(float tileWidth, IReadOnlyCollection<char> lettersPull)
        {
            char letter = 'A';
            // With six per row, the first four rows take A to X and the fifth takes Y and Z.
            // Letter then passes 'Z', so the inner loop stops and the check below ends the outer
            // loop. The joker, empty and additional tiles follow in the grid.
            for (int i = 0; i < RowsNumber; i++)
            {
                for (int j = 0; j < ColumnsNumber && letter <= 'Z'; letter++, j++)
                {
                    InitLetterTile(tileWidth, letter, lettersPull);
                }

                if (letter >= 'Z')
                {
                    break;
                }
            }

            if (IsJokerTileIncluded)
            {
                // The space character is the key for the joker tile.
                InitLetterTile(tileWidth, ' ', lettersPull);
            }

            for (int i = 0; i < EmptyTilesNumberNeeded; i++)
            {
                InitEmptyTile(tileWidth);
            }

            InitAdditionalTiles(tileWidth, lettersPull);
        }

        protected virtual void InitAdditionalTiles(float tileWidth, IEnumerable<char> lettersPull)
        {
        }

        private void InitLetterTile(float tileWidth, char letter, IEnumerable<char> lettersPull)
        {
            T letterTile = InstantiateTool.InstantiatePrefab<T>(TilePrefab, lettersGrid.gameObject);
            // Counts occurrences: a list holding A, A and B gives 2 for A and 0 for any absent
            // letter.
            int lettersNumber = lettersPull.Count(c => c == letter);
            InitTile(letterTile, tileWidth, letter, lettersNumber);
        }

        protected virtual void InitTile(T tile, float tileWidth, char letter, int lettersNumber)
        {
            TileLayouts.Add(letter, tile);
        }

        private void InitEmptyTile(float tileWidth)
        {
            Game.Tile.ReliquateTile emptyTile = InstantiateTool.InstantiatePrefab<Game.Tile.ReliquateTile>(emptyTilePrefab, lettersGrid.gameObject);
            emptyTile.Init(tileWidth, ' ', 0);
        }

        public virtual void UpdateLetters(IEnumerable<char> lettersPull)
        {
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                UpdateLetter(letter, lettersPull);
            }
            // The lookup needs a tile registered under the space key, as well as under every
            // letter from A to Z.
            UpdateLetter(' ', lettersPull);
        }

        private void UpdateLetter(char letter, IEnumerable<char> lettersPull)
        {
            int lettersNumber = lettersPull.Count(c => c == letter);
            UpdateLetter(TileLayouts[letter], letter, lettersNumber);
        }
    }
}
