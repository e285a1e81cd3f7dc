/*
 * A fixed-width letter tile for choosing letters to discard. Each click reports the tile's index
 * to the callback given at Init, and SetIsSelected shows or hides the discard image that marks a
 * tile chosen for discarding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tile
{
    public class SwitchLetterTile : BaseTile
    {
        public LayoutElement layoutElement;
        public Button tileButton;
        public Image discardImage;

        float FixedTileWidth { get; set; }
        bool WillBeDiscarded { get; set; }

        public void Init(float tileWidth, int tileIndex, char? letter, System.Action<int> letterTileClicked)
        {
            FixedTileWidth = tileWidth;

            // Old listeners are removed so that calling Init again does not fire more than one
            // callback per click. The lambda keeps this call's tileIndex.
            tileButton.onClick.RemoveAllListeners();
            tileButton.onClick.AddListener(() => letterTileClicked(tileIndex));

            UpdateSize();
            InitLetter(letter, false);
        }

        /// <summary>
        /// A null letter leaves the tile empty. Init always passes false, so a freshly set up tile
        /// starts unselected.
        /// </summary>
        void InitLetter(char? letter, bool isSelected)
        {
            if (letter == null)
            {

                SetIsEmpty();
            }
            else
            {
                SetTileTextColor(Colors.NormalTileTextColor);
                SetTile((char)letter);
            }

            SetIsSelected(isSelected);
            UpdateTileLayout();
        }

        protected override Color LetterTileColor => Colors.GetLetterTileColor;

        protected override float TileWidth => FixedTileWidth;

        void UpdateSize()
        {
            SetSize(TileWidth);
        }

        void SetSize(float tileWidth)
        {
            layoutElement.preferredWidth = tileWidth;
            layoutElement.preferredHeight = tileWidth;
        }

        /// <summary>
        /// WillBeDiscarded and the discard image's visibility are always updated together.
        /// </summary>
        public void SetIsSelected(bool isSelected)
        {
            WillBeDiscarded = isSelected;
            discardImage.gameObject.SetActive(WillBeDiscarded);
        }

    }
}
