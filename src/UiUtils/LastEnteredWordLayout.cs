/*
 * Shows the last word entered: its joker-coloured text, starting square and score, plus an
 * optional info button that passes the word to the callback given to Init. GONE deactivates the
 * object. VISIBLE shows it at full opacity. Any other visibility value keeps the object active but
 * transparent. Spectators always get GONE from UpdateEnteredWord and ResetLayout.
 */
using System;
using Board;
using Managers.UiManager;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class LastEnteredWordLayout : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public TMP_Text    wordText;
        public TMP_Text    positionText;
        public TMP_Text    scoreText;
        public Button      infoButton;

        private string      Word                     { get; set; }
        private Action<string> InfoButtonClickedAction { get; set; }

        public void Init(Action<string> infoButtonClickedAction)
        {
            // Init ends with the layout set to GONE until a word is shown or the layout is reset.
            InfoButtonClickedAction = infoButtonClickedAction;

            wordText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            positionText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            scoreText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            SetLayoutVisibility(VisibilityType.GONE);
        }

        public void SetLayoutVisibility(VisibilityType visibilityType)
        {
            gameObject.SetActive(visibilityType != VisibilityType.GONE);
            // A non-GONE value other than VISIBLE keeps the object active, so it still takes its
            // place in the layout while invisible.
            canvasGroup.alpha = visibilityType == VisibilityType.VISIBLE ? 1 : 0;
        }

        public void InfoButtonClicked()
        {
            // After ResetLayout, Word is null and null is passed to the callback.
            InfoButtonClickedAction?.Invoke(Word);
        }

        public void UpdateEnteredWord(NewWord word, bool shouldShowWordInfoIcon, bool isSpectating)
        {
            SetLayoutVisibility(isSpectating ? VisibilityType.GONE : VisibilityType.VISIBLE);

            // While spectating, the texts and Word keep their previous values, hidden with the
            // layout.
            if (!isSpectating)
            {
                Word = word.Word;
                wordText.text = TextTool.GetJokerColoredWord(TextTool.DefaultPlainTextFontType, word, false, InfoFontSize).ToString();
                positionText.text = word.StartingSquare.ToString();
                scoreText.text = TextTool.FormatScore(word.Points);
                infoButton.gameObject.SetActive(shouldShowWordInfoIcon);
            }
        }

        /// <summary>
        /// Font size passed to the joker colouring of the word text.
        /// </summary>
        private static int InfoFontSize => 26;

        public void ResetLayout(bool isSpectating)
        {
            // Fills every text with the placeholder and hides the info button until the next word
            // arrives.
            SetLayoutVisibility(isSpectating ? VisibilityType.GONE : VisibilityType.VISIBLE);
            Word = null;
            wordText.text = TextTool.PlaceHolderEmptyText;
            positionText.text = TextTool.PlaceHolderEmptyText;
            scoreText.text = TextTool.PlaceHolderEmptyText;
            infoButton.gameObject.SetActive(false);
        }
    }
}
