/*
 * Shows the result of the last round in one panel: a bold message, and, when a word was played,
 * its text, starting square, score and an optional info button. Init must run first, because it
 * stores the info callback, sets the fonts and hides the panel. UpdateLastRoundResult then either
 * fills the word fields or resets them. The word it stores is what InfoButtonClicked later passes
 * to the callback.
 */
using System;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class LastRoundWordLayout : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public TMPro.TMP_Text wordText;
        public TMPro.TMP_Text positionText;
        public TMPro.TMP_Text scoreText;
        public TMPro.TMP_Text infoText;
        public Button infoButton;

        /// <summary>
        /// Last shown word. It is null after ResetLayout, so a click then passes null to the
        /// callback.
        /// </summary>
        private string Word { get; set; }
        private Action<string> InfoButtonClickedAction { get; set; }

        public void Init(Action<string> infoButtonClickedAction)
        {
            this.InfoButtonClickedAction = infoButtonClickedAction;
            this.wordText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            this.positionText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            this.scoreText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            this.infoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            SetLayoutVisibility(VisibilityType.GONE);
        }

        /// <summary>
        /// GONE deactivates the object. VISIBLE shows it at full opacity. Any other value keeps the
        /// object active at alpha 0, so it is hidden but keeps its place in the layout.
        /// </summary>
        public void SetLayoutVisibility(VisibilityType visibilityType)
        {
            this.gameObject.SetActive(visibilityType != VisibilityType.GONE);
            this.canvasGroup.alpha = visibilityType == VisibilityType.VISIBLE ? 1 : 0;
        }

        public void InfoButtonClicked()
        {
            this.InfoButtonClickedAction?.Invoke(this.Word);
        }

        /// <summary>
        /// The info button is hidden before the null check. With a word, it reappears only if
        /// shouldShowWordInfoIcon is true. With no word, the text fields fall back to placeholders
        /// while the message still shows.
        /// </summary>
        public void UpdateLastRoundResult(string message, Board.NewWord word, bool shouldShowWordInfoIcon, bool showLastRoundResult = true, bool italicForLastOds = true)
        {
            // Visibility is applied before any text is set. When showLastRoundResult is false, the
            // fields are still updated while the panel is deactivated.
            SetLayoutVisibility(showLastRoundResult ? VisibilityType.VISIBLE : VisibilityType.GONE);
            infoText.text = TextTool.MakeBold(message);
            infoButton.gameObject.SetActive(false);
            if (word != null)
            {
                Word = word.Word;
                wordText.text = TextTool.GetJokerColoredWord(TextTool.DefaultPlainTextFontType, word, italicForLastOds, InfoFontSize, true).ToString();

                positionText.text = word.StartingSquare.ToString();
                scoreText.text = TextTool.FormatScore(word.Points);
                infoButton.gameObject.SetActive(shouldShowWordInfoIcon);
            }
            else
            {
                ResetLayout();
            }
        }

        private static int InfoFontSize => 26;

        private void ResetLayout()
        {
            Word = null;
            wordText.text = TextTool.PlaceHolderEmptyText;
            positionText.text = TextTool.PlaceHolderEmptyText;
            scoreText.text = TextTool.PlaceHolderEmptyText;
            infoButton.gameObject.SetActive(false);
        }
    }
}
