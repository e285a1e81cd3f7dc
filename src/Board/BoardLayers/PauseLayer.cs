/*
 * Covers the board while the game is paused and resumes it on a double click or tap. Start sets
 * the platform-specific sprite, colors, fonts and hint text. Show reveals the hint only when
 * pausing is authorized, and UpdateSize scales the text and image to the board side.
 */
using Managers.UiManager;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Board.BoardLayers
{
    public class PauseLayer : BaseLayer, IPointerClickHandler
    {
        private const float DoubleClickDelay = 0.5f;

        public GameUiManager gameUiManager;
        public Image pauseImage;
        public RectTransform pauseImageRectTransform;
        public TMP_Text pauseText;
        public TMP_Text explanationText;

        private float LastClickTime { get; set; }

        private void Start()
        {
            pauseImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(
                                            PlatformTool.IsMobile ? "mobile_pause_board_background" : "pause_board_background"));
            
            pauseText.color = PlatformTool.IsMobile ? Colors.MobileMainLayoutBackgroundColor : Color.white;
            pauseText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType);
            
            explanationText.text = (PlatformTool.IsMobile ? "Tapez" : "Cliquez") + " deux fois pour reprendre";
            explanationText.color = PlatformTool.IsMobile ? Colors.MobileMainLayoutBackgroundColor : Color.white;
            explanationText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
        }

        //* Public methods
        public override void Show()
        {
            explanationText.gameObject.SetActive(gameUiManager.IsPauseAuthorized);

            // Resetting the last click time means the first click after showing never pairs with a
            // click from an earlier pause.
            LastClickTime = 0f;
            base.Show();
        }

        ///<summary>
        /// Update the size of the pause layout and animated center-located image
        /// depending on the current board size.
        ///</summary>
        public void UpdateSize()
        {
            float newSize = boardLayout.CurrentBoardSide;
            float pauseTextFactor = 0.12f;
            float pauseExplanationFactor = 0.1f;

            // For a 400 px board the title font is 400 × 0.12 × 1.2 = 57.6 on tiny screens and 24
            // otherwise.
            pauseText.fontSize = newSize * pauseTextFactor * (DeviceTool.IsTinyScreen ? 1.2f : 0.5f);
            explanationText.fontSize = newSize * pauseExplanationFactor * (DeviceTool.IsTinyScreen ? 1.2f : 0.5f);
            pauseImageRectTransform.sizeDelta = new Vector2(newSize, newSize);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!gameUiManager.IsGameInPause || !gameUiManager.IsPauseAuthorized) { return; }

            // Handle double click
            float clickTime = Time.unscaledTime;
            // Unscaled time keeps advancing regardless of Time.timeScale.
            float delay = clickTime - LastClickTime;

            // Clicks at 10.0 s and 10.4 s give a delay of 0.4 s and resume the game. Clicks at
            // 10.0 s and 10.7 s do not; the second simply becomes the new first click.
            if (delay <= DoubleClickDelay)
            {
                // Reset so that a third quick click does not count as another double click.
                LastClickTime = 0f;
                gameUiManager.PauseResumeGame(true);
                return;
            }

            LastClickTime = clickTime;
        }
    }
}
