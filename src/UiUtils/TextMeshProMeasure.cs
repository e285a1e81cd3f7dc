/*
 * Measures how much space text needs by laying it out on one hidden TextMeshPro object. The probe
 * and its canvas are created on first use, copying render mode and scale factor from the main
 * canvas, and are hidden and never saved. Every call rewrites settings on that same probe and
 * reads its preferred size.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public static class TextMeshProMeasure
    {
        private static Canvas BaseCanvas { get; set; }

        private static Canvas HiddenCanvas { get; set; }

        private static TextMeshProUGUI Probe { get; set; }

        /// <summary>
        /// On the first call, CanvasManagerLocator must return a canvas. The probe is kept inactive
        /// so it is never drawn.
        /// </summary>
        private static void EnsureProbe()
        {
            if (Probe != null)
            {
                return;
            }

            if (BaseCanvas == null)
            {
                BaseCanvas = CanvasManagerLocator.Get().canvas;
            }

            GameObject canvasObject = new GameObject("TMP_MeasureCanvas", typeof(Canvas), typeof(CanvasScaler));
            HiddenCanvas = canvasObject.GetComponent<Canvas>();
            HiddenCanvas.renderMode = BaseCanvas.renderMode;
            HiddenCanvas.scaleFactor = BaseCanvas.scaleFactor;
            HiddenCanvas.gameObject.hideFlags = HideFlags.HideAndDontSave;

            GameObject probeObject = new GameObject("TMP_Probe", typeof(RectTransform), typeof(TextMeshProUGUI));
            probeObject.transform.SetParent(HiddenCanvas.transform, false);
            probeObject.hideFlags = HideFlags.HideAndDontSave;
            Probe = probeObject.GetComponent<TextMeshProUGUI>();
            Probe.gameObject.SetActive(false);
            Probe.textWrappingMode = TextWrappingModes.Normal;
            Probe.overflowMode = TextOverflowModes.Overflow;
            Probe.richText = true;
            Probe.raycastTarget = false;
        }

        /// <summary>
        /// Width and height are unbounded, so the text is measured on one line apart from explicit
        /// line breaks, and the preferred width is returned.
        /// </summary>
        public static float GetTextWidthPx(
            string text,
            TMP_FontAsset font,
            float fontSize,
            FontStyles style = FontStyles.Normal,
            float charSpacing = 0f,
            float wordSpacing = 0f
        )
        {
            EnsureProbe();

            Probe.font = font;
            Probe.fontSize = fontSize;
            Probe.fontStyle = style;
            Probe.characterSpacing = charSpacing;
            Probe.wordSpacing = wordSpacing;
            Probe.text = text;
            Probe.textWrappingMode = TextWrappingModes.Normal;
            Probe.overflowMode = TextOverflowModes.Overflow;

            return Probe.GetPreferredValues(text, Mathf.Infinity, Mathf.Infinity).x;
        }

        /// <summary>
        /// Wraps the text within widthPx with unbounded height and returns the resulting preferred
        /// height.
        /// </summary>
        public static float GetTextHeightForWidthPx(
            string text,
            TMP_FontAsset font,
            float fontSize,
            float widthPx,
            FontStyles style = FontStyles.Normal,
            float charSpacing = 0f,
            float wordSpacing = 0f
        )
        {
            EnsureProbe();

            Probe.font = font;
            Probe.fontSize = fontSize;
            Probe.fontStyle = style;
            Probe.characterSpacing = charSpacing;
            Probe.wordSpacing = wordSpacing;
            Probe.textWrappingMode = TextWrappingModes.Normal;
            Probe.overflowMode = TextOverflowModes.Overflow;
            Probe.text = text;

            return Probe.GetPreferredValues(Probe.text, widthPx, Mathf.Infinity).y;
        }

        /// <summary>
        /// Copies the template's font, sizing, spacing, alignment, margin, wrapping and text onto
        /// the probe, forcing rich text on. The width defaults to the template's current rect
        /// width. Settings set here that the other overloads do not reset, such as auto-sizing,
        /// line spacing and margin, stay on the probe for their later calls.
        /// </summary>
        public static float GetTextHeightForWidthPx(TMP_Text template, float? width = null)
        {
            EnsureProbe();

            Probe.font = template.font;
            Probe.fontSize = template.fontSize;
            Probe.enableAutoSizing = template.enableAutoSizing;
            Probe.fontSizeMin = template.fontSizeMin;
            Probe.fontSizeMax = template.fontSizeMax;
            Probe.fontStyle = template.fontStyle;
            Probe.fontWeight = template.fontWeight;
            Probe.richText = true;
            Probe.fontFeatures = template.fontFeatures;
            Probe.characterSpacing = template.characterSpacing;
            Probe.wordSpacing = template.wordSpacing;
            Probe.lineSpacing = template.lineSpacing;
            Probe.paragraphSpacing = template.paragraphSpacing;
            Probe.alignment = template.alignment;
            Probe.margin = template.margin;
            Probe.textWrappingMode = template.textWrappingMode;
            Probe.overflowMode = template.overflowMode;
            Probe.text = template.text;

            float computedWidth = width ?? template.rectTransform.rect.width;

            return Probe.GetPreferredValues(Probe.text, computedWidth, Mathf.Infinity).y;
        }
    }
}
