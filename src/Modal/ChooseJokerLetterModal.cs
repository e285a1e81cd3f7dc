/*
 * Lets the user pick the letter a joker tile stands for, by showing one clickable tile per letter
 * with no joker or empty tiles. The two InitAndDisplay overloads set the mode. For a joker already
 * on the board, the chosen letter is written to that square through the game UI manager. For a
 * joker still in the hand, the letter goes to a callback. When a word being inserted is given, the
 * title also shows that word, formatted by a text helper.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UiUtils;
using Game;
using Game.Tile;
using Tools;
using TMPro;
using Board;

namespace Modal
{
    /// <summary>
    /// ChooseJokerLetterModal : an Askmodal to ask the user which letter he wants for a joker
    /// </summary>
    public class ChooseJokerLetterModal : BaseLettersModal<ChooseJokerTile>
    {
        public GameObject jokerTilePrefab;

        protected override GameObject TilePrefab => jokerTilePrefab;

        private Square BoardJokerSquare { get; set; }
        private Action<char> HandJokerLetterSelected { get; set; }
        private string WordBeingInserted { get; set; }

        private bool ShouldDisplayWord => WordBeingInserted != null;

        protected override int EmptyTilesNumberNeeded => 0;

        protected override void InitTile(ChooseJokerTile tile, float tileWidth, char letter, int lettersNumber)
        {
            // LetterTileClicked is passed as the tile's click handler before the base setup, so
            // every letter tile routes its clicks back here.
            tile.Init(tileWidth, letter, LetterTileClicked);
            base.InitTile(tile, tileWidth, letter, lettersNumber);
        }

        protected override bool IsJokerTileIncluded => false;

        public void InitAndDisplay(Square boardJokerSquare, string wordBeingInserted)
        {
            BoardJokerSquare = boardJokerSquare;
            // Each overload clears the other mode's target, so LetterTileClicked acts only on the
            // target that was just given.
            HandJokerLetterSelected = null;
            WordBeingInserted = wordBeingInserted;
            InitAndDisplay();
        }

        public void InitAndDisplay(Action<char> handJokerLetterSelected, string wordBeingInserted)
        {
            BoardJokerSquare = null;
            HandJokerLetterSelected = handJokerLetterSelected;
            WordBeingInserted = wordBeingInserted;
            InitAndDisplay();
        }

        private void UpdateJokerWordLayout()
        {
            UpdateTitle(GetTitle());
        }

        protected override string GetTitle()
        {
            var title = "Mot avec joker";
            // With a null word the title is only the fixed text, so the word formatting is
            // skipped.
            if (ShouldDisplayWord)
                title += " : " + TextTool.GetJokerColoredQuestionMarkString(TextTool.DefaultPlainTextFontType, WordBeingInserted, true, GetTitleFontSize(), true, false);
            return title;
        }

        protected override void UpdateLetter(ChooseJokerTile tile, char letter, int lettersNumber)
        {
            tile.UpdateLetter(letter);
        }

        /// <summary>
        /// Event for click on a tile -> set on the board
        /// </summary>
        /// <param name="letter">Letter the user clicked</param>
        public void LetterTileClicked(char letter)
        {
            // A board square takes priority, and the hand callback is used only when no square was
            // set. The modal closes after either path.
            if (BoardJokerSquare != null)
                Managers.UiManager.GameUiManagerLocator.Get().UpdateBoardJokerLetter(BoardJokerSquare, letter);
            else
                HandJokerLetterSelected?.Invoke(letter);
            Dismiss();
        }

        public override void Dismiss()
        {
            base.Dismiss();
        }
    }
}
