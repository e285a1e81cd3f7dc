/*
 * Renders one player's card in a match header. The card holds the name in the player's color, a
 * status icon, either a waiting message or the score and clock, and a clickable background whose
 * colors and shadow follow the highlight state. Init sets fonts and platform-specific alignment,
 * wires the click, runs each Update method once and finishes with UpdateUi. The public Update
 * methods can then be called one by one as match data changes. PlayerColor and IsHighlighted are
 * the shared state that UpdateUi and GetBackgroundColorInfo read to recolor the outline and the
 * button.
 */
using System;
using TMPro;
using UiUtils;
using Shaders;
using ClientServer;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UiUtils
{
    public class ClassicPlayerLayout : MonoBehaviour
    {
        public TMP_Text playerNameText;
        public Image leftImage;

        public TMP_Text scoreText;
        public TMP_Text timeText;
        public LayoutElement scoreTextLayoutElement;
        public LayoutElement timeTextLayoutElement;

        public GameObject waitingLayout;
        public TMP_Text waitingText;

        public Button button;
        public Image backgroundImage;
        public RoundedOutlineEffect backgroundOutline;

        public HorizontalLayoutGroup nameLayout;
        public HorizontalLayoutGroup scoreAndTimeLayout;
        public LayoutElement nameLayoutLayoutElement;
        public LayoutElement scoreAndTimeLayoutLayoutElement;

        public SoftShadowEffect shadow;

        Color PlayerColor { get; set; }
        public Color BorderColor => PlayerColor;
        public Boolean IsHighlighted { get; private set; }

        public void Init(string playerId, string playerLabel, int? score, Color playerColor, PlayerGameState playerState, GameResultPlayerState playerResultState, bool isDg, Action<string> playerClicked)
        {
            // A missing score means the match has not started; this value decides below whether
            // the clock is shown.
            var isPreMatch = !score.HasValue;

            PlayerColor = playerColor;

            // init layout
            InitLayout();

            // Player id.
            SetIsEnabled(playerId != null);

            // Listeners are cleared first so that calling Init again on the same card does not
            // stack click handlers.
            button.onClick.RemoveAllListeners();
            if (playerId != null)
            {
                button.onClick.AddListener(() =>
                {
                    // Clicks for the id "virtual_mm" are ignored. Every other id is passed to the
                    // callback, which may be null.
                    if (!"virtual_mm".Equals(playerId))
                    {
                        playerClicked?.Invoke(playerId);
                    }
                });
            }

            // Name
            playerNameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            playerNameText.color = PlayerColor;

            // Ready to play text
            waitingText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            waitingText.color = Colors.VeryDarkDisabledTextColor;

            // Score
            scoreText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);

            // Time
            timeText .font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, !PlatformTool.IsMobile);

            scoreTextLayoutElement.enabled = !PlatformTool.IsTablet;
            timeText.alignment = PlatformTool.IsTablet ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;

            // Order matters here. UpdateScore chooses between the waiting layout and the
            // score-and-time layout. UpdateUi comes last because it needs PlayerColor to color the
            // outline and the button.
            UpdatePlayer(playerLabel);
            UpdatePreGameState(false, playerId == null);
            UpdatePlayerState(playerState, playerResultState);
            UpdateScore(score);
            UpdateTimeVisibility(isDg, isPreMatch);
            UpdateOffsetButtonsEnabling();
            UpdateUi();
        }

        void InitLayout()
        {
            // Tablet is tested before mobile, so a device for which both are true gets the tablet
            // layout: names aligned right, and score and time spread out with 40 units of spacing.
            nameLayout.childAlignment = PlatformTool.IsTablet ? TextAnchor.MiddleRight : PlatformTool.IsMobile ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
            nameLayoutLayoutElement.flexibleWidth = PlatformTool.IsTablet ? 1 : 0;
            scoreAndTimeLayout.childAlignment = PlatformTool.IsMobile ? TextAnchor.MiddleLeft: TextAnchor.MiddleCenter;
            scoreAndTimeLayout.spacing = PlatformTool.IsTablet ? 40 : 0;
            scoreAndTimeLayoutLayoutElement.flexibleWidth = PlatformTool.IsTablet ? 1 : 0;
            timeTextLayoutElement.enabled = !PlatformTool.IsMobile;
            scoreText.alignment = PlatformTool.IsMobile ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;
            waitingText.alignment = PlatformTool.IsMobile ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;
        }

        void UpdateShadow(bool isHighlighted, bool isLeftPlayer)
        {
            // The shadow appears only on mobile and only while the card is highlighted. Its
            // horizontal offset is +6 for the left player (1 × 6) and -6 for the right player (-1
            // × 6).
            shadow.enabled = isHighlighted && PlatformTool.IsMobile;
            var offset = shadow.Offset;
            offset.x = (isLeftPlayer ? 1 : -1) * 6;
            shadow.Offset = offset;
        }

        void SetIsEnabled(bool isEnabled)
        {
            button.interactable = isEnabled;
        }

        public void UpdatePlayer(string playerLabel)
        {
            playerNameText.text = playerLabel;
        }

        public void UpdatePreGameState(bool readyToPlay, bool onlySpecs = false)
        {
            // onlySpecs takes priority over readyToPlay. Init sets it when there is no player id,
            // so the placeholder card always shows the first message.
            var text = onlySpecs ? "Aucune personne en jeu" : readyToPlay ? "prêt(e) à jouer" : "en attente";
            waitingText.text = text;
        }

        public void UpdatePlayerState(PlayerGameState playerState, GameResultPlayerState playerResultState)
        {
            string playerLogoFilename = null;
            // A final result (win, forfeit or draw) takes priority. Only DEFAULT falls through to
            // the in-game state: leaving the room or forfeiting gets an icon, while a started or
            // ended game gets none.
            switch (playerResultState)
            {
                case GameResultPlayerState.WIN:
                {
                    playerLogoFilename = PlatformTool.IsMobile ? "dg_won_icon" : "trophy_icon";
                    break;
                }
                case GameResultPlayerState.FORFEIT:
                {
                    playerLogoFilename = PlatformTool.IsMobile ? "mobile_forfeit_icon" : "forfeit_icon";
                    break;
                }
                case GameResultPlayerState.DRAW:
                {
                    playerLogoFilename = PlatformTool.IsMobile ? "dg_draw_icon" : "draw_icon";
                    break;
                }
                case GameResultPlayerState.DEFAULT:
                {
                    switch (playerState)
                    {
                        case PlayerGameState.LEFT_ROOM:
                            playerLogoFilename = PlatformTool.IsMobile ? "mobile_disconnected_icon" : "disconnected_icon";
                            break;
                        case PlayerGameState.FORFEIT:
                            playerLogoFilename = PlatformTool.IsMobile ? "mobile_forfeit_icon" : "forfeit_icon";
                            break;
                        case PlayerGameState.STARTED_GAME:
                            break;
                        case PlayerGameState.ENDED_GAME:
                            break;
                        // An unhandled game state asserts and leaves the icon hidden, whereas an
                        // unhandled result state below throws.
                        default:
                            playerLogoFilename = null;
                            AssertTool.NotImplemented();
                            break;
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(playerResultState), playerResultState, null);
            }

            // The image object is deactivated whenever no icon name was chosen, so a card with no
            // status shows no empty image.
            leftImage.sprite = playerLogoFilename != null ? Resources.Load<Sprite>(UiTool.GetIconFilepath(playerLogoFilename)) : null;
            leftImage.gameObject.SetActive(playerLogoFilename != null);
        }

        public void UpdateScore(int? score)
        {
            // A null score shows the waiting layout and hides the score. A value such as 3 hides
            // the waiting layout and shows the score text built by HandlePlural with the unit
            // "pt".
            UpdateInfoVisibility(!score.HasValue);
            scoreText.gameObject.SetActive(score.HasValue);
            scoreText.text = !score.HasValue ? "" : TextTool.HandlePlural(score.Value, "pt");
        }

        void UpdateInfoVisibility(bool isWaiting)
        {
            waitingLayout.SetActive(isWaiting);
            scoreAndTimeLayout.gameObject.SetActive(!isWaiting);
        }

        void UpdateTimeVisibility(bool isDg, bool isPreMatch)
        {
            // The clock is shown only when isDg is false and the match has started.
            timeText.gameObject.SetActive(!isDg && !isPreMatch);
        }

        public void UpdateOffsetButtonsEnabling(bool isMyTurn = false, int roundNum = 0, long timeMs = -1)
        {
        }
        
        public void UpdatePlayerColor(Color playerColor)
        {
            // Both the name text and the button colors are refreshed, because UpdateUi reads
            // PlayerColor through BorderColor.
            PlayerColor = playerColor;
            playerNameText.color = playerColor;
            UpdateUi();
        }

        public void UpdateTime(bool isDg, bool isPreMatch, long timeMs, bool isAdditionalMinute, bool isMyTurn, int roundNum)
        {
            timeText.text = TimeUtils.GetDisplayTimeFromMs(timeMs);
            // While isAdditionalMinute is set, the clock uses the end-time color.
            timeText.color = isAdditionalMinute ? Colors.EndTimeTimerTextColor : Colors.DefaultTextColor;
            UpdateTimeVisibility(isDg, isPreMatch);
            UpdateOffsetButtonsEnabling(isMyTurn, roundNum, timeMs);
        }

        public void SetHighlighted(bool highlighted, bool isLeftPlayer = true)
        {
            // Nothing happens when the state is unchanged. This means isLeftPlayer only takes
            // effect on a transition, and repeated calls with the same flag do no work.
            if (highlighted != IsHighlighted)
            {
                IsHighlighted = highlighted;
                UpdateShadow(IsHighlighted, isLeftPlayer);
                UpdateUi();
            }
        }

        void UpdateUi()
        {
            // The colored outline is only set on non-mobile platforms; on mobile the highlight is
            // shown by the shadow and a white background instead.
            if (!PlatformTool.IsMobile)
            {
                backgroundOutline.OutlineColor = BorderColor;
            }

            var (buttonColor, isBlackOutline) = GetBackgroundColorInfo();
            UiTool.ApplyButtonColors(button, buttonColor, null, isBlackOutline);
        }

        (Color, bool) GetBackgroundColorInfo()
        {
            // On mobile, a highlighted card is white with no black outline, and an idle card is
            // light gray (#E1E1E1) with a black outline.
            if (PlatformTool.IsMobile)
            {
                return (
                    IsHighlighted ? Color.white : Colors.TryParseRgbaColor("#E1E1E1"),
                    !IsHighlighted
                );
            }

            var topBackgroundColor = Colors.TryParseRgbaColor("#DCFDDD");
            // On other platforms the button uses the highlight yellow when highlighted and the
            // secondary color otherwise, never with a black outline.
            var bottomBackgroundColor = IsHighlighted ? Colors.HighlightYellowColor : Colors.SecondaryColor;

            return (bottomBackgroundColor, false);
        }
    }
}
