/*
 * Sets up one identifier label in a single Init call: its preferred layout width, its text, a bold
 * plain-text font, its size and its color.
 */
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class AnagramIdentifier : MonoBehaviour
    {
        public TextMeshProUGUI identifierText;

        public void Init(int width, int fontSize, string text, Color textColor)
        {
            GetComponent<LayoutElement>().preferredWidth = width;

            identifierText.text = text;
            identifierText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            identifierText.fontSize = fontSize;
            identifierText.color = textColor;
        }
    }
}
