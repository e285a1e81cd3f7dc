/*
 * Sets fonts on the typed text, processed text and placeholder of an AdvancedInputField, finding
 * each child by a fixed path. Only the typed text can be made bold. A missing child or text
 * component is skipped silently.
 */
using AdvancedInputFieldPlugin;
using TMPro;
using Tools;
using UnityEngine;

namespace UiUtils
{
    public static class InputFieldHelper
    {
        public static void SetFont(AdvancedInputField inputField, TextTool.FontType fontType, bool isBold = false)
        {
            SetFont(inputField.transform, "TextArea/Content/Text", TextTool.GetFontAsset(fontType, isBold));
            SetFont(inputField.transform, "TextArea/Content/Processed", TextTool.GetFontAsset(fontType));
            SetFont(inputField.transform, "TextArea/Content/Placeholder", TextTool.GetFontAsset(fontType));
        }

        private static void SetFont(Transform parent, string childPath, TMP_FontAsset fontAsset)
        {
            Transform child = parent.Find(childPath);
            if (child == null)
            {
                return;
            }

            TMP_Text text = child.GetComponent<TMP_Text>();
            if (text != null)
            {
                text.font = fontAsset;
            }
        }
    }
}
