/*
 * Fills one row of the road-map summary table, either as a title row naming two players with
 * result icons or as a plain row of three texts. Both public entry points first run Init, which
 * applies desktop spacing and sets fonts and sizes, and then set texts, colours and icon
 * visibility. Spacing, fonts, colours, icons and the title's centre text all branch on
 * PlatformTool.IsMobile, so one component serves both the desktop and the mobile row prefabs.
 */
using System;
using Board;
using ClientServer;
using Modal;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UiUtils
{
    public class RoadMapSumUpRow : MonoBehaviour
    {
        public HorizontalLayoutGroup rowLayout;

        public Image backgroundImage;

        public TMPro.TMP_Text leftPlayerText;

        public TMPro.TMP_Text centerInfoText;

        public TMPro.TMP_Text rightPlayerText;

        public Image leftPlayerLeftIconImage;

        public Image rightPlayerLeftIconImage;

        /// <summary>
        /// Read on every use, so player colours come from whichever client the common UI manager
        /// holds at that moment.
        /// </summary>
        private static ClassicClient CurrentClient => Managers.UiManager.CommonUiManager.CurrentClient;

        private void Init()
        {
            SetSpacing();

            InitTexts();
        }

        /// <summary>
        /// On mobile the two player columns get the bold font and the centre stays plain; on
        /// desktop all three are plain. Every text is set to size 24 on both platforms.
        /// </summary>
        private void InitTexts()
        {
            var notBoldFont = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            var boldFont = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true, false);

            leftPlayerText.font = PlatformTool.IsMobile
                ? boldFont
                : notBoldFont;
            centerInfoText.font = notBoldFont;
            rightPlayerText.font = PlatformTool.IsMobile
                ? boldFont
                : notBoldFont;

            leftPlayerText.fontSize = 24;
            centerInfoText.fontSize = 24;
            rightPlayerText.fontSize = 24;
        }

        public void InitAsTitle(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer)
        {
            Init();

            if (PlatformTool.IsMobile)
            {
                backgroundImage.sprite = Resources.Load<Sprite>(UiTool.GetBackgroundFilepath("white_thick_stroke_rounded_background"));
            }

            // The pair's first entry drives the left player and the second drives the right; an
            // icon object is shown only when that player's state is not DEFAULT.
            var playersResultState = RoadMapModal.GetPlayersResultState(leftPlayer, rightPlayer);

            UpdateIconsVisibility(
                playersResultState.first != GameResultPlayerState.DEFAULT,
                playersResultState.second != GameResultPlayerState.DEFAULT);

            leftPlayerText.text = TextTool.WithBoldFont(leftPlayer.TruncatedName);
            leftPlayerText.color = PlatformTool.IsMobile ? Colors.DefaultTextColor : CurrentClient.GetPlayerColor(leftPlayer.Id);
            UpdateIcon(leftPlayerLeftIconImage, playersResultState.first);

            centerInfoText.text = PlatformTool.IsMobile
                ? "VS"
                : "";

            // A null right player leaves the right column blank and, on desktop, colours it gray.
            rightPlayerText.text = rightPlayer != null
                ? TextTool.WithBoldFont(rightPlayer.TruncatedName)
                : "";
            rightPlayerText.color = PlatformTool.IsMobile ? Colors.DefaultTextColor : rightPlayer != null
                ? CurrentClient.GetPlayerColor(rightPlayer.Id)
                : Color.gray;
            UpdateIcon(rightPlayerLeftIconImage, playersResultState.second);
        }

        /// <summary>
        /// Maps a result state to an icon name that differs by platform, then loads that sprite
        /// from Resources. DEFAULT gives a null sprite, and any value outside the four handled
        /// states throws ArgumentOutOfRangeException.
        /// </summary>
        private static void UpdateIcon(Image icon, GameResultPlayerState playerState)
        {
            var iconsName = playerState switch
            {
                GameResultPlayerState.DEFAULT => null,
                GameResultPlayerState.WIN     => PlatformTool.IsMobile ? "dg_won_icon" : "trophy_icon",
                GameResultPlayerState.FORFEIT => PlatformTool.IsMobile ? "mobile_forfeit_icon" : "forfeit_icon",
                GameResultPlayerState.DRAW    => PlatformTool.IsMobile ? "dg_draw_icon" : "draw_icon",
                _                             => throw new ArgumentOutOfRangeException(nameof(playerState), playerState, null)
            };

            var iconFilepath = iconsName != null ? UiTool.GetIconFilepath(iconsName) : null;

            icon.sprite = iconFilepath != null ? Resources.Load<Sprite>(iconFilepath) : null;
        }

        public void Init(string leftText, string centerText, string rightText)
        {
            Init();

            // Plain rows never show result icons, so both icon objects are hidden.
            UpdateIconsVisibility(false, false);

            leftPlayerText.text = leftText;
            centerInfoText.text = centerText;
            rightPlayerText.text = rightText;
        }

        private void UpdateIconsVisibility(bool isLeftPlayerIconVisible, bool isRightPlayerIconVisible)
        {
            leftPlayerLeftIconImage.gameObject.SetActive(isLeftPlayerIconVisible);
            rightPlayerLeftIconImage.gameObject.SetActive(isRightPlayerIconVisible);
        }

        /// <summary>
        /// Only desktop overrides the spacing with the shared table value; mobile rows keep the
        /// spacing their prefab defines.
        /// </summary>
        private void SetSpacing()
        {
            if (!PlatformTool.IsMobile)
            {
                rowLayout.spacing = RoadMapGlobalTable.Spacing;
            }
        }
    }
}
