/*
 * A ReliquateTile that shows only a count: the letter is a blank space, the number is prefixed
 * with "x" and drawn 25% larger in black at the origin, with no foreground and in the secondary
 * colour. For example, a count of 7 shows "x7".
 */
using Tools;
using UnityEngine;

namespace Game.Tile
{
	public class ReliquateLettersNumberTile: ReliquateTile
	{
		protected override bool ShouldDisplayForeground => false;
		protected override Color LetterTileColor => Colors.SecondaryColor;

		protected override string StillLettersNumberText => "x" + base.StillLettersNumberText;
		protected override float StillLettersNumberFontSize => base.StillLettersNumberFontSize * 1.25f;
		protected override Color StillLettersNumberTextColor => Color.black;

		public void Init(float tileWidth, int lettersNumber)
		{
			Init(tileWidth, ' ', lettersNumber);
		}

		public void UpdateLettersNumber(int lettersNumber)
		{
			UpdateLetter(' ', lettersNumber);
		}

		protected override float GetStillLettersNumberTextRightPosition(float tileWidth) => 0f;
		protected override float GetStillLettersNumberTextBottomPosition(float tileWidth) => 0f;
	}
}
