/*
 * Shows a letter in a fixed-width tile with a separate text for how many of that letter are still
 * left. Init stores the width and sizes the layout element, then UpdateLetter sets the letter and
 * count and refreshes the layout. Draw places the count text at offsets proportional to the tile
 * width. Subclasses can replace the text, font size, colour and position through the virtual
 * members.
 */
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tools;

namespace Game.Tile
{
    public class ReliquateTile: BaseTile, LetterModalTile
    {
        public LayoutElement layoutElement;
        public TMP_Text lettersNumberText;

        float FixedTileWidth { get; set; }
        int StillLettersNumber { get; set; }

        /// <summary>
        /// FixedTileWidth must be stored before UpdateSize, because TileWidth returns it.
        /// </summary>
        public void Init(float tileWidth, char letter, int lettersNumber)
        {
            FixedTileWidth = tileWidth;
            UpdateSize();

            UpdateLetter(letter, lettersNumber);
        }

        public void UpdateLetter(char letter, int lettersNumber)
        {
            SetIsFilled(letter);
            SetLettersNumber(lettersNumber);
            UpdateTileLayout();
        }

        void SetLettersNumber(int lettersNumber)
        {
            StillLettersNumber = lettersNumber;
        }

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
        /// The count text is drawn only when lettersNumberText is assigned; the base tile is drawn
        /// either way.
        /// </summary>
        protected override void Draw()
        {
            base.Draw();
            
            if (lettersNumberText != null)
            {
                Point pointRightBottom = GetStillLettersNumberTextPosition(TileWidth);
                lettersNumberText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
                lettersNumberText.fontSize = StillLettersNumberFontSize;
                lettersNumberText.color = StillLettersNumberTextColor;
                lettersNumberText.text = StillLettersNumberText;
                lettersNumberText.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(pointRightBottom.X, pointRightBottom.Y);
            }
        }

        protected virtual string StillLettersNumberText => StillLettersNumber.ToString();

        /// <summary>
        /// Both branches give 30% of the tile width; for example, a 60-unit tile gets an 18-point
        /// font.
        /// </summary>
        protected virtual float StillLettersNumberFontSize =>
            TileWidth * (DeviceTool.IsTinyScreen? 0.3f : 0.3f);

        /// <summary>
        /// A count of zero uses the triple-word tile colour; any other count uses the dialog's
        /// count colour.
        /// </summary>
        protected virtual Color StillLettersNumberTextColor =>
            StillLettersNumber == 0
                ? Colors.BoardTripleWordTileColor
                : Colors.ReliquateDialogStillNumberTextColor;

        Point GetStillLettersNumberTextPosition(float tileWidth)
        {
            float rightPosition = GetStillLettersNumberTextRightPosition(tileWidth);
            float bottomPosition = GetStillLettersNumberTextBottomPosition(tileWidth);

            return new Point(rightPosition, bottomPosition);
        }

        /// <summary>
        /// For a 100-unit tile the count text sits at (-24, 78).
        /// </summary>
        protected virtual float GetStillLettersNumberTextRightPosition(float tileWidth) => -tileWidth * 0.24f;
        protected virtual float GetStillLettersNumberTextBottomPosition(float tileWidth) => tileWidth * 0.78f;

        protected override float GetBaseLetterTopPosition(float tileWidth) => -tileWidth * 0.6f;
    }
}
