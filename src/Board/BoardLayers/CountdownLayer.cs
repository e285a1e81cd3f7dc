using Tools;
using UnityEngine;
using TMPro;

namespace Board.BoardLayers
{
    public class CountdownLayer : BaseLayer
    {
        public TMP_Text countdownText;

        /// <summary>
        /// -1 means nothing is shown; it makes the first real value always differ.
        /// </summary>
        private int LastCountdown { get; set; } = -1;

        public void Start()
        {
            countdownText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType);
            countdownText.color = Colors.BoardTripleWordTileColor;
        }

        ///<summary>
        /// Updates sequentially the displayed countdown according to the given parameter
        ///</summary>
        ///<param name="countdown">Currently displayed time during pause</param>
        ///<param name="boardSide">Current width or height for square-shaped board on screen</param>
        public void UpdateCountdown(int countdown, float boardSide)
        {
            // The text is rewritten only when the value changes.
            if (LastCountdown != countdown)
            {
                LastCountdown = countdown;

                // A value of -1 only resets the text and never shows the layer.
                if (LastCountdown != -1 && !layer.activeSelf)
                {
                    Show();
                }
                countdownText.text = countdown.ToString();
            }

            // A third of the board side, enlarged by 1.5 on desktop: a 600 board gives 200, or 300
            // on desktop.
            float newFontSize = boardSide / 3f * (PlatformTool.IsDesktop ? 1.5f : 1f);
            // Skips tiny changes so the text isn't remeasured every frame.
            if (Mathf.Abs(newFontSize - countdownText.fontSize) > 0.1f)
            {
                countdownText.fontSize = newFontSize;
            }
        }

        public override void Hide()
        {
            // Reset so the next countdown, even with the same value, shows the layer again.
            LastCountdown = -1;
            base.Hide();
        }
    }
}
