/*
 * Gives the text, colour, layout, prefab and button helpers of Tools an extension-method form, so
 * a call reads on its receiver. Every method passes its receiver and arguments, unchanged and in
 * order, to the helper of the same name in TextTool, Colors, LayoutTool, InstantiateTool or
 * UiTool, and returns that helper's result.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tools
{
    /// <summary>
    /// Extension forms of the Tools helpers, for the callers that write them on the value; each
    /// one hands on to the helper itself, which other files also call by its plain name.
    /// </summary>
    public static class ToolExtensions
    {
        /// <summary>
        /// A null fontType is handed on as null, so the choice of font stays with TextTool.
        /// </summary>
        public static string MakeBold(this string textWithBoldTags, TextTool.FontType? fontType = null)
        {
            return TextTool.MakeBold(textWithBoldTags, fontType);
        }

        public static string WithBoldFont(this string text, TextTool.FontType? fontType = null)
        {
            return TextTool.WithBoldFont(text, fontType);
        }

        public static string WithColor(this string text, Color color)
        {
            return TextTool.WithColor(text, color);
        }

        public static string InsertUnbreakableSpaces(this string text)
        {
            return TextTool.InsertUnbreakableSpaces(text);
        }

        public static string RemoveDiacritics(this string text)
        {
            return TextTool.RemoveDiacritics(text);
        }

        public static string ReplaceFirstOccurrence(this string source, string find, string replace)
        {
            return TextTool.ReplaceFirstOccurrence(source, find, replace);
        }

        /// <summary>
        /// Where System.Linq is also in scope, s.Reverse() still binds here, because string is a
        /// closer match than IEnumerable&lt;char&gt;. The result therefore stays a string.
        /// </summary>
        public static string Reverse(this string s)
        {
            return TextTool.Reverse(s);
        }

        /// <summary>
        /// The params array is handed on whole, so 3.HandlePlural("pt") is the same call as
        /// TextTool.HandlePlural(3, "pt").
        /// </summary>
        public static string HandlePlural(this int number, params string[] unit)
        {
            return TextTool.HandlePlural(number, unit);
        }

        public static float GetTextHeight(this TMP_Text template, float? width = null)
        {
            return TextTool.GetTextHeight(template, width);
        }

        /// <summary>
        /// Color is a struct, so the receiver arrives as a copy and only the returned colour has
        /// the new alpha.
        /// </summary>
        public static Color WithAlpha(this Color color, float alpha)
        {
            return Colors.WithAlpha(color, alpha);
        }

        public static void ClearChildren(this GameObject parent, GameObject excludedObject = null)
        {
            LayoutTool.ClearChildren(parent, excludedObject);
        }

        /// <summary>
        /// T appears only in the return type, so it cannot be inferred and each caller must name
        /// it.
        /// </summary>
        public static T InstantiatePrefab<T>(this GameObject prefab, GameObject parent)
        {
            return InstantiateTool.InstantiatePrefab<T>(prefab, parent);
        }

        public static void ScrollToTop(this ScrollRect scrollRect)
        {
            LayoutTool.ScrollToTop(scrollRect);
        }

        public static void ApplyMobileWhiteButtonColor(this Button button)
        {
            UiTool.ApplyMobileWhiteButtonColor(button);
        }

        public static void ApplyButtonColors(this Button button, Color baseColor, Color? disabledColor = null, bool reversed = false)
        {
            UiTool.ApplyButtonColors(button, baseColor, disabledColor, reversed);
        }
    }
}
