/*
 * Configures a reused anagram button in one call: its width, its padding from a Thickness, its
 * font and text, and a single click handler.
 */
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UiUtils
{
    public class AnagramButton : MonoBehaviour
    {
        public Button button;
        public TextMeshProUGUI text;

        public void Set(int width, Thickness padding, int fontSize, FormattedString anagramText,
            System.Action clickedAction)
        {
            // Set size
            button.GetComponent<LayoutElement>().preferredWidth = width;

            // Set padding
            GetComponent<HorizontalLayoutGroup>().padding =
                new RectOffset(padding.Left, padding.Right, padding.Top, padding.Bottom);

            // Only mobile forces white button colors; on desktop the prefab's colors stay.
            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyWhiteButtonColor(button);
            }

            // Set text
            text.fontSize = fontSize;
            text.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            text.text = anagramText.ToString();
            
            // Clicked action
            button.onClick.RemoveAllListeners();
            // The listeners were cleared just above, so repeated Set calls leave one handler; a
            // null clickedAction makes clicks do nothing.
            button.onClick.AddListener(() =>
            {
                clickedAction?.Invoke();
            });
        }
    }
}
