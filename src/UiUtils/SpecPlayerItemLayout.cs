/*
 * Shows one player in the spectator list: the name in the player's colour, the hand tiles, the
 * current word with its starting square and score, and the highlight and followed state. Init must
 * run first. It stores the click callback, resets the item to not followed, sets the fonts and
 * builds the tiles with no word. After that, UpdateLayout refreshes the whole item from the latest
 * info and hand, and ButtonClicked forwards to the stored callback.
 */
using ClientServer;
using Shaders;
using System;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using static Tools.UiTool;

namespace UiUtils
{
	public class SpecPlayerItemLayout : MonoBehaviour
	{
		[SerializeField] public CanvasGroup leftIconLayoutCanvasGroup;
		[SerializeField] public RoundedOutlineEffect roundedOutlineLayout;
		[SerializeField] public Button button;
		[SerializeField] public TMP_Text playerNameText;
		[SerializeField] public HandLettersLayout handLettersLayout;
		[SerializeField] public TMP_Text wordText;
		[SerializeField] public TMP_Text positionText;
		[SerializeField] public TMP_Text scoreText;

		Action ClickedAction { get; set; }
		bool IsHighlighted { get; set; }

		public void Init(OnlinePlayer player, Color playerColor, int tilesNumber, Action clickedAction)
		{
			// ButtonClicked does nothing when this callback is null.
			ClickedAction = clickedAction;
			// IsHighlighted is still false here, so the item starts with the spectator background
			// colour.
			UpdateHighlightLayout();
			UpdateIsFollowed(false);
			wordText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
			positionText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
			scoreText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
			playerNameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);

			playerNameText.text = player.CompleteName;
			playerNameText.color = playerColor;

			// Creates tilesNumber tiles, which UpdateHandLetters later addresses by index.
			handLettersLayout.Init(null, tilesNumber, isSpecHandLetters: true);
			UpdateWord(null);
		}

		void UpdateHighlightLayout()
		{
			ApplyButtonColors(button, BackgroundColor);
		}

		Color BackgroundColor => IsHighlighted ? Colors.HighlightPaleYellowColor : Colors.SpecLayoutBackgroundColor;

		void UpdateWord(Board.IWord currentWord)
		{
			// A null word shows the placeholder in all three fields; Init uses this path to show
			// an empty state.
			bool isWordKnown = currentWord != null;
			wordText.text = isWordKnown ? TextTool.GetJokerColoredWord(TextTool.DefaultPlainTextFontType, currentWord, true, fontSize: 26).ToString() : TextTool.PlaceHolderEmptyText;
			positionText.text = isWordKnown ? currentWord.StartingSquare.ToString() : TextTool.PlaceHolderEmptyText;
			scoreText.text = isWordKnown ? TextTool.FormatScore(currentWord.Points) : TextTool.PlaceHolderEmptyText;
		}

		void UpdateHandLetters(Board.HandLetters handLetters)
		{
			// Every slot is set either filled or empty, so letters from a previous hand never
			// linger.
			for (int tileIndex = 0; tileIndex < handLetters.MaxLettersNumber; tileIndex++)
			{
				Game.Tile.HandTile handTile = handLettersLayout.GetHandTile(tileIndex);

				char? letter = handLetters.GetLetterAt(tileIndex);

				if (letter != null)
					handTile.SetIsFilled((char)letter);
				else
					handTile.SetIsEmpty();
			}
		}

		public void UpdateLayout(BaseSpecPlayerInfo specPlayerInfo, bool isSpecFollowedPlayer, bool shouldHighlightPlayer, Board.HandLetters handLetters)
		{
			// Set before UpdateHighlightLayout so that BackgroundColor reads the new value.
			IsHighlighted = shouldHighlightPlayer;
			UpdateIsFollowed(isSpecFollowedPlayer);
			UpdateHighlightLayout();
			// Missing player info shows placeholders, just as Init does.
			UpdateWord(specPlayerInfo?.CurrentWord);
			UpdateHandLetters(handLetters);
		}

		void UpdateIsFollowed(bool isSpecFollowedPlayer)
		{
			UpdateLeftIconVisibility(isSpecFollowedPlayer);
			// A followed player gets a primary-colour outline and a visible left icon; any other
			// player gets a black outline and a hidden icon.
			roundedOutlineLayout.OutlineColor = isSpecFollowedPlayer ? Colors.PrimaryColor : Color.black;
		}

		void UpdateLeftIconVisibility(bool isPlayerFollowed)
		{
			// Only the alpha changes; the icon objects stay active.
			leftIconLayoutCanvasGroup.alpha = isPlayerFollowed ? 1 : 0;
		}

		public void ButtonClicked()
		{
			ClickedAction?.Invoke();
		}

		public void UpdateAllTilesLayout()
		{
			handLettersLayout.UpdateAllTilesLayout();
		}
	}
}
