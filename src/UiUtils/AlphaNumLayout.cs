/*
 * Holds the fifteen labels of one board edge strip. It gives them all the bold plain-text font on
 * Awake and one shared size on demand. BoardLayout owns four of these, one per side, and resizes
 * them whenever the tile size changes.
 */
using TMPro;
using Tools;
using UnityEngine;

namespace UiUtils {
    public class AlphaNumLayout : MonoBehaviour
    {
        public TMP_Text text1;
        public TMP_Text text2;
        public TMP_Text text3;
        public TMP_Text text4;
        public TMP_Text text5;
        public TMP_Text text6;
        public TMP_Text text7;
        public TMP_Text text8;
        public TMP_Text text9;
        public TMP_Text text10;
        public TMP_Text text11;
        public TMP_Text text12;
        public TMP_Text text13;
        public TMP_Text text14;
        public TMP_Text text15;

        /// <summary>
        /// Runs once when the component wakes, so all fifteen text fields must be assigned before
        /// then.
        /// </summary>
        private void Awake()
        {
            var fontAsset = TextTool.GetFontAsset(
                                TextTool.DefaultPlainTextFontType,
                                true);
            
            text1.font = fontAsset;
            text2.font = fontAsset;
            text3.font = fontAsset;
            text4.font = fontAsset;
            text5.font = fontAsset;
            text6.font = fontAsset;
            text7.font = fontAsset;
            text8.font = fontAsset;
            text9.font = fontAsset;
            text10.font = fontAsset;
            text11.font = fontAsset;
            text12.font = fontAsset;
            text13.font = fontAsset;
            text14.font = fontAsset;
            text15.font = fontAsset;
        }

        /// <summary>
        /// BoardLayout passes 3/5 of the strip thickness, e.g. 20 gives 12, so the labels scale
        /// with the tiles. No minimum is enforced, so a zero thickness gives size 0.
        /// </summary>
        public void SetFontSize(float fontSize)
        {
            text1.fontSize = fontSize;
            text2.fontSize = fontSize;
            text3.fontSize = fontSize;
            text4.fontSize = fontSize;
            text5.fontSize = fontSize;
            text6.fontSize = fontSize;
            text7.fontSize = fontSize;
            text8.fontSize = fontSize;
            text9.fontSize = fontSize;
            text10.fontSize = fontSize;
            text11.fontSize = fontSize;
            text12.fontSize = fontSize;
            text13.fontSize = fontSize;
            text14.fontSize = fontSize;
            text15.fontSize = fontSize;
        }
    }
}
