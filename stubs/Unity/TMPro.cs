// Stand-in for TMPro (TextMeshPro): TMP_Text / TextMeshProUGUI, TMP_Dropdown, the font assets and settings
// and the text enums. Text and settings are stored values; sizes are plain estimates, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace TMPro
{
    public enum HorizontalAlignmentOptions
    {
        Left = 0x1,
        Center = 0x2,
        Right = 0x4,
        Justified = 0x8
    }

    /// <summary>Horizontal part in the low byte, vertical part above it.</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 0x100 | HorizontalAlignmentOptions.Left,
        Top = 0x100 | HorizontalAlignmentOptions.Center,
        TopRight = 0x100 | HorizontalAlignmentOptions.Right,
        Left = 0x200 | HorizontalAlignmentOptions.Left,
        Center = 0x200 | HorizontalAlignmentOptions.Center,
        Right = 0x200 | HorizontalAlignmentOptions.Right,
        BottomLeft = 0x400 | HorizontalAlignmentOptions.Left,
        Bottom = 0x400 | HorizontalAlignmentOptions.Center,
        BottomRight = 0x400 | HorizontalAlignmentOptions.Right,
        MidlineLeft = 0x1000 | HorizontalAlignmentOptions.Left,
        Midline = 0x1000 | HorizontalAlignmentOptions.Center,
        MidlineRight = 0x1000 | HorizontalAlignmentOptions.Right
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }

    public enum FontWeight
    {
        Regular = 400,
        Bold = 700
    }

    public enum AtlasPopulationMode
    {
        Static,
        Dynamic
    }

    public abstract class TMP_Asset : UnityEngine.Object
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
        public bool getFontFeatures;

        /// <summary>A new, empty dynamic font asset named after the font (no atlas is built).</summary>
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode,
            int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode, bool enableMultiAtlasSupport)
            => font == null ? null : new TMP_FontAsset { name = font.name };
    }

    public static class TMP_Settings
    {
        public static List<TMP_Asset> emojiFallbackTextAssets { get; set; } = new List<TMP_Asset>();
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string content = string.Empty;

        public virtual string text
        {
            get => content;
            set
            {
                if (content == value) return;
                content = value;
                SetVerticesDirty();
            }
        }

        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        public bool richText { get; set; } = true;
        public int maxVisibleLines { get; set; } = 99999;
        public bool emojiFallbackSupport { get; set; } = true;
        public List<OTL_FeatureTag> fontFeatures { get; set; } = new List<OTL_FeatureTag>();

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get => (HorizontalAlignmentOptions)((int)alignment & 0xFF);
            set => alignment = (TextAlignmentOptions)(((int)alignment & ~0xFF) | (int)value);
        }

        /// <summary>
        /// A plain estimate, no glyph metrics: each character is half the font size wide, each line
        /// as high as the font size; with wrapping, a line longer than width takes several lines.
        /// </summary>
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            // The estimate ignores characterSpacing, wordSpacing, lineSpacing, paragraphSpacing,
            // fontStyle, fontWeight and rich-text tags, all of which change the size TMP measures.
            var charWidth = fontSize * 0.5f;
            float widest = 0f;
            var lines = 0;
            foreach (var line in (value ?? string.Empty).Split('\n'))
            {
                var lineWidth = line.Length * charWidth;
                var wraps = textWrappingMode != TextWrappingModes.NoWrap && width > 0f && !float.IsInfinity(width) && lineWidth > width;
                lines += wraps ? Mathf.CeilToInt(lineWidth / width) : 1;
                widest = Mathf.Max(widest, wraps ? width : lineWidth);
            }
            return new Vector2(widest + margin.x + margin.z, lines * fontSize + margin.y + margin.w);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A list of options and the chosen index; a change of value raises onValueChanged and shows it in captionText.</summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int current;
        private TMP_Text caption, item;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>
        /// This is read-only here, and on a placeholder object it is created as a child named
        /// "Label" when it is first read; TMP's captionText is a settable reference to an assigned
        /// text and creates nothing.
        /// </summary>
        public TMP_Text captionText => UiParts.Part<TMP_Text, TextMeshProUGUI>(this, ref caption, "Label");

        /// <summary>
        /// This is read-only here, and on a placeholder object it is created as a child named "Item
        /// Label" when it is first read; TMP's itemText is a settable reference and creates
        /// nothing.
        /// </summary>
        public TMP_Text itemText => UiParts.Part<TMP_Text, TextMeshProUGUI>(this, ref item, "Item Label");

        public int value
        {
            get => current;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            var next = Math.Max(0, Math.Min(input, options.Count - 1));
            if (next == current) return;
            current = next;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(next);
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (var option in optionList) options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = current < options.Count ? options[current].text : string.Empty;
        }
    }
}
