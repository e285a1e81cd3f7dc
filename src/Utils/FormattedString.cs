/*
 * Holds a list of styled text spans and renders them either as rich-text markup or as plain
 * concatenated text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tools;
using UnityEngine;

namespace Utils
{
    public class FormattedString
    {
        public List<Span> Spans { get; } = new List<Span>();

        /// <summary>
        /// For each span, tags nest as colour, then size, then font around the text, and close in
        /// reverse order. The colour is written as #RRGGBB, so alpha is dropped, and a size of 0 or
        /// less emits no size tag. Example: red text of size 20 gives
        /// &lt;color=#FF0000&gt;&lt;size=20&gt;&lt;font="..."&gt;text&lt;/font&gt;&lt;/size&gt;&lt;/color&gt;.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var span in Spans)
            {
                var text = span.Text ?? "";

                if (span.TextColor != null)
                {
                    var color = span.TextColor.Value;
                    builder.Append("<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">");
                }

                if (span.FontSize > 0)
                {
                    builder.Append($"<size={span.FontSize}>");
                }

                // A font tag is always written, chosen from the span's font type and its bold and
                // italic flags.
                var font = TextTool.GetFont(span.FontType, span.Bold, span.Italic);
                builder.Append("<font=\"" + font + "\">");
                builder.Append(text);
                builder.Append("</font>");

                if (span.FontSize > 0)
                {
                    builder.Append("</size>");
                }

                if (span.TextColor != null)
                {
                    builder.Append("</color>");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gives the same text with no tags; a null text counts as empty.
        /// </summary>
        public string ToRawString()
        {
            var builder = new StringBuilder();
            foreach (var text in Spans.Select(span => span.Text ?? ""))
            {
                builder.Append(text);
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// A default span emits no size or colour tag and uses the default plain font, neither bold nor
    /// italic.
    /// </summary>
    public class Span
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; } = 0;
        public Color? TextColor { get; set; } = null;
        public TextTool.FontType FontType { get; set; } = TextTool.DefaultPlainTextFontType;
        public bool Bold { get; set; } = false;
        public bool Italic { get; set; } = false;
    }
}
