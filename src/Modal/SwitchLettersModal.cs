/*
 * Lets the player pick letters from the hand to exchange, one tile per hand slot in a single grid
 * row. Clicking a tile toggles its index in LettersIndicesToSwitch and its highlight. The validate
 * button asks for confirmation and then passes the chosen letters to the caller's exchange action.
 * Both steps first check the caller's CanExchange predicate. On resize, all tiles are rebuilt and
 * the stored selection is applied again.
 */
using Board;
using Game.Tile;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class SwitchLettersModal : AskModal
    {
        public const string ConfirmationModalId = "switch_letters_confirmation";

        private const float GridCellsSpacing = 5;

        public GridLayoutGroup lettersGrid;

        public GameObject switchLetterTilePrefab;

        /// <summary>
        /// Holds hand-slot indices in the order they were clicked; this order is the order of the
        /// letters in the confirmation text and in the exchange.
        /// </summary>
        private List<int> LettersIndicesToSwitch { get; } = new();

        private HandLetters HandLetters { get; set; }
        private Func<bool> CanExchange { get; set; }
        private Action<IEnumerable<char>> ExchangeLetters { get; set; }

        /// <summary>
        /// One column per hand slot, so the grid is always one row wide.
        /// </summary>
        private int ColumnsNumber => HandLetters.MaxLettersNumber;
        private List<SwitchLetterTile> TileLayouts { get; set; }

        public void InitAndDisplay(HandLetters handLetters, Func<bool> canExchange, Action<IEnumerable<char>> exchangeLetters)
        {
            HandLetters = handLetters;
            CanExchange = canExchange;
            ExchangeLetters = exchangeLetters;
            // The selection is cleared on every open, so picks from an earlier exchange do not
            // carry over.
            LettersIndicesToSwitch.Clear();
            InitUi();
            InitAndDisplay("Échanger des lettres", "Cliquez sur les lettres à échanger", null, "Échanger", null, AskValidateLettersToSwitch);
        }

        private void InitUi()
        {
            // A fresh list replaces the old one because InitGrid destroys the previous tile
            // objects.
            TileLayouts = new();
            var tileWidth = InitGrid();
            InitTiles(tileWidth);
        }

        public override void OnSizeUpdated()
        {
            base.OnSizeUpdated();
            // Rebuilding gives new, unselected tiles, so the loop restores the highlight for each
            // stored index.
            InitUi();
            foreach (var index in LettersIndicesToSwitch)
            {
                TileLayouts[index].SetIsSelected(true);
            }
        }

        private float InitGrid()
        {
            Tools.LayoutTool.ClearChildren(lettersGrid.gameObject);
            var tileWidth = GetTileWidth();
            lettersGrid.cellSize = new Vector2(tileWidth, tileWidth);
            lettersGrid.spacing = new Vector2(GridCellsSpacing, GridCellsSpacing);
            lettersGrid.constraintCount = ColumnsNumber;
            return tileWidth;
        }

        private float GetTileWidth()
        {
            // Subtracts fixed side margins (30 and 40) and the gaps between columns, then divides
            // by the column count. For example, a width of 800 with 7 columns gives (800 - 70 -
            // 30) / 7 = 100.
            return (UiUtils.ModalManager.GetSizeByWidth(ModalWidth) - 30 - 40 - GridCellsSpacing * (ColumnsNumber - 1)) / ColumnsNumber;
        }

        private void InitTiles(float tileWidth)
        {
            for (var i = 0; i < ColumnsNumber; i++)
            {
                // A tile is created even when the slot has no letter, so tile indices always match
                // hand slots.
                var letter = HandLetters.GetLetterAt(i);
                var tile = Tools.InstantiateTool.InstantiatePrefab<SwitchLetterTile>(switchLetterTilePrefab, lettersGrid.gameObject);
                tile.Init(tileWidth, i, letter, LetterTileClicked);
                TileLayouts.Add(tile);
            }
        }

        private bool IsTileSelected(int rowTileIndex)
        {
            return LettersIndicesToSwitch.Contains(rowTileIndex);
        }

        private void AskValidateLettersToSwitch()
        {
            // Nothing happens, not even a message, when exchanging is currently not allowed.
            if (!CanExchange())
            {
                return;
            }

            if (LettersIndicesToSwitch.Any())
            {
                // Selected slots that hold no letter are dropped; a blank tile's space is shown as
                // '?' in the confirmation text.
                var lettersToSwitch = LettersIndicesToSwitch.Where(index => HandLetters.GetLetterAt(index).HasValue).Select(index => HandLetters.GetLetterAt(index).Value).ToList();
                var plural = lettersToSwitch.Count == 1 ? "la lettre" : "les lettres";
                var content = $"Voulez-vous échanger {plural} //" + string.Join("", lettersToSwitch).Replace(' ', '?') + "// ?";
                // The delegates are copied into locals so the confirmation callback keeps the ones
                // from this opening even if InitAndDisplay runs again before the user confirms.
                // The predicate is then checked once more when the user confirms.
                var canExchange = CanExchange;
                var exchangeLetters = ExchangeLetters;
                ModalsManager.StaticDisplayAskModal($"Échanger {plural}", content, null, "Échanger", null, () => { if (canExchange()) { exchangeLetters(lettersToSwitch); } }, modalId: ConfirmationModalId);
            }
            else
            {
                ModalsManager.StaticDisplayAskModal("Vous devez sélectionner des lettres de votre main pour les échanger.");
            }
        }

        /// <summary>
        /// Toggles the selection: a second click on the same tile removes its index, so an index is
        /// never stored twice.
        /// </summary>
        private void LetterTileClicked(int tileIndex)
        {
            var isSelected = IsTileSelected(tileIndex);
            if (isSelected)
            {
                LettersIndicesToSwitch.Remove(tileIndex);
            }
            else
            {
                LettersIndicesToSwitch.Add(tileIndex);
            }
            TileLayouts[tileIndex].SetIsSelected(!isSelected);
        }
    }
}
