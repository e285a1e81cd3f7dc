/*
 * Static string helpers for UI text. They build TextMeshPro rich-text markup such as font and
 * color tags, format numbers, prices and plurals as plain text, and assemble FormattedString
 * values from Span runs that each carry a color, font, size and bold or italic flags. Several
 * builders color joker letters with Colors.JokerTileTextColor, whether the jokers are marked by
 * '?' in the string or given as index lists, and color added or extension letters brown. Font
 * choice goes from FontType and the bold and italic flags through GetFont or GetFontAsset to names
 * of the form Family-Style SDF, and the default family depends on the platform. Inline "//" and
 * "&&" markers in source text become bold and italic runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Board;
using Dawg;
using TMPro;
using UiUtils;
using UnityEngine;
using Utils;
using FontStyle = UnityEngine.FontStyle;
using Logger = Utils.Logger;
using Math = System.Math;

namespace Tools
{
    /// <summary>
    /// All members are static, and none keeps state; only the default font properties read
    /// PlatformTool.IsMobile.
    /// </summary>
    public static class TextTool
    {
        /// <summary>
        /// GetFont and GetFontAsset map each value to a family name, such as ROBOTO to "Roboto",
        /// and throw ArgumentOutOfRangeException for any other value.
        /// </summary>
        public enum FontType
        {
            ROBOTO,
            INTER,
            EPILOGUE
        }

        /// <summary>
        /// Style suffix for font names; GetFontStyle returns LIGHT only when its isLight argument
        /// is set.
        /// </summary>
        public enum CustomFontStyle
        {
            LIGHT,
            REGULAR,
            BOLD,
            ITALIC,
            BOLD_ITALIC
        }

        public const int TiniestTextSize = 20;
        public const int TinyTextSize = 22;
        public const int BaseTextSize = 26;
        public const int BigTextSize = 32;
        public const int HugeTextSize = 38;

        /// <summary>
        /// Paired inline markers: MakeBold and MakeBoldAndItalicAndRed make text between two "//"
        /// bold and text between two "&amp;&amp;" italic.
        /// </summary>
        private const string BOLD_SEPARATOR = "//";
        private const string ITALIC_SEPARATOR = "&&";

        /// <summary>
        /// A single "A" wrapped in a fully transparent color tag, so the string is not empty yet
        /// shows nothing.
        /// </summary>
        public static string PlaceHolderEmptyText => WithColor("A", Color.clear);

        public static string RemoveDiacritics(string text)
        {
            // Null, empty or whitespace-only input is returned as is. RemoveAccentuation below
            // does the same stripping without this guard, so it throws on null.
            if (string.IsNullOrWhiteSpace(text)) return text;
            // FormD splits an accented letter into a base letter plus combining marks, so "é"
            // becomes "e" followed by a combining acute. Dropping the NonSpacingMark characters
            // then leaves "e", and FormC recomposes whatever remains.
            text = text.Normalize(NormalizationForm.FormD);
            var stringChars = text.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray();
            return new string(stringChars).Normalize(NormalizationForm.FormC);
        }

        public static string HandlePlural(int number, params string[] unit)
        {
            // Any number above 1 counts as plural, so 0, 1 and negatives stay singular. Each unit
            // gets the suffix and the units are joined by spaces: HandlePlural(2, "pt") gives "2
            // pts", and HandlePlural(3, "a", "b") gives "3 as bs".
            string suffix = number > 1 ? "s" : "";
            return number.ToString() + " " + string.Join(suffix + " ", unit) + suffix;
        }

        public static string SeparateThousands(int number)
        {
            // Walks the digits from right to left, prepending each one and inserting a space after
            // every third digit counted from the right, so 1234567 becomes "1 234 567".
            string res = "";
            var chars = number.ToString().ToCharArray();
            for (var i = chars.Length - 1; i >= 0; i--)
            {
                var posFromRight = chars.Length - i - 1;
                bool printSpace = posFromRight > 0 && posFromRight % 3 == 0;
                res = chars[i] + (printSpace ? " " : "") + res;
            }
            
            return res;
        }

        public static string InsertUnbreakableSpaces(string text)
        {
            // Only an ordinary space directly before ?, ! or : becomes a no-break space (U+00A0),
            // so the punctuation cannot wrap onto a new line by itself.
            return text.Replace(" ?", "\u00A0?").Replace(" !", "\u00A0!").Replace(" :", "\u00A0:");
        }
        
        public static string WithBoldFont(string text, FontType? fontType = null)
        {
            // Wraps the text in a TextMeshPro font tag that names the bold variant of the chosen
            // family, for example "Inter-Bold SDF" on mobile when no family is given.
            return "<font=\"" + GetFont(fontType ?? DefaultPlainTextFontType, true, false) + "\">" + text + "</font>";
        }

        public static string FormatFloatEuroProductPrice(float price)
        {
            // "F2" always gives two decimals, and the '.' is then swapped for ','. So 4.5 gives
            // "4,50€" under a culture that uses '.', while output from a culture that already uses
            // ',' passes through unchanged.
            return (price.ToString("F2")).Replace('.', ',') + "€";
        }
        
        public static string FormatIntEuroProductPrice(float price)
        {
            // The float is concatenated with its default ToString, so 5f gives "5€" and no
            // decimals are forced.
            return price + "€";
        }
        
        public static string FormatProductPrice(string price)
        {
            // Switches '.' to ',' and removes ordinary spaces, so "1 234.50" becomes "1234,50".
            return price.Replace('.', ',').Replace(" ", "");
        }
        
        public static string WithColor(string text, Color color)
        {
            // Colors.GetHexFromColor supplies the value for the TextMeshPro color tag.
            return $"<color={Colors.GetHexFromColor(color)}>{text}</color>";
        }
        
        public static string NormalizeWord(string word)
        {
            // Æ and Œ are ligatures with no decomposition under FormD, so they survive
            // RemoveAccentuation and are expanded here; "CŒUR" becomes "COEUR".
            return RemoveAccentuation(word).Replace("Æ", "AE").Replace("Œ", "OE");
        }

        public static string RemoveAccentuation(string text)
        {
            text = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var c in text.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark))
            {
                sb.Append(c);
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string ReplaceFirstOccurrence(string source, string find, string replace)
        {
            // The find string must occur in source. With no match, IndexOf returns -1 and Remove
            // throws ArgumentOutOfRangeException. Callers in this class call it only after finding
            // the marker.
            var place = source.IndexOf(find, StringComparison.Ordinal);
            return source.Remove(place, find.Length).Insert(place, replace);
        }

        /// <summary>
        /// Inter on mobile and Roboto elsewhere; DefaultFancyFontType uses Epilogue on mobile
        /// instead.
        /// </summary>
        public static FontType DefaultPlainTextFontType => PlatformTool.IsMobile ? FontType.INTER : FontType.ROBOTO;
        public static FontType DefaultFancyFontType => PlatformTool.IsMobile ? FontType.EPILOGUE : FontType.ROBOTO;
        
        public static FormattedString GetJokerColoredQuestionMarkString(FontType fontType, string text, bool stopAtFirstJoker, double fontSize, bool isBold, bool isItalic)
        {
            // Splits text at each '?' into a plain span for the run before it and a one-character
            // span in the joker color, so "AB?C" yields "AB", "?" and "C". A leading '?' produces
            // an empty plain span first.
            var formattedString = new FormattedString();
            var startIndex = 0;
            var questionMarkIndex = text.IndexOf('?');
            while (questionMarkIndex > -1)
            {
                formattedString.Spans.Add(new Span()
                {
                    Text = text.Substring(startIndex, questionMarkIndex - startIndex),
                    FontSize = fontSize,
                    FontType = fontType,
                    Bold = isBold, 
                    Italic = isItalic
                });
                formattedString.Spans.Add(new Span()
                {
                    Text = text.Substring(questionMarkIndex, 1),
                    FontSize = fontSize,
                    FontType = fontType,
                    Bold = isBold, 
                    Italic = isItalic,
                    TextColor = Colors.JokerTileTextColor
                });
                startIndex = questionMarkIndex + 1;
                questionMarkIndex = text.IndexOf('?', startIndex);
                // With stopAtFirstJoker, only the first '?' is colored. startIndex is already past
                // it, so everything after, including any later '?', goes into the final plain
                // span.
                if (stopAtFirstJoker) break;
            }

            // The tail after the last '?' is added only when text remains, so "AB?" ends with the
            // colored '?'.
            if (startIndex < text.Length)
            {
                formattedString.Spans.Add(new Span()
                {
                    Text = text.Substring(startIndex, text.Length - startIndex),
                    FontSize = fontSize,
                    FontType = fontType,
                    Bold = isBold,
                    Italic = isItalic
                });
            }

            return formattedString;
        }

        private static CustomFontStyle GetFontStyle(bool isBold, bool isItalic, bool isLight = false)
        {
            // Light takes precedence over the other flags; otherwise the two booleans map to one
            // of four styles.
            if (isLight) return CustomFontStyle.LIGHT;
            if (!isBold && !isItalic) return CustomFontStyle.REGULAR;
            if (isBold && isItalic) return CustomFontStyle.BOLD_ITALIC;
            if (isBold) return CustomFontStyle.BOLD;
            return CustomFontStyle.ITALIC;
        }

        /// <summary>
        /// Builds a TextMeshPro font asset name as Family-Style SDF; ROBOTO with bold and italic
        /// gives "Roboto-BoldItalic SDF". GetFontAsset builds the same name to load the asset.
        /// </summary>
        public static string GetFont(FontType fontType, bool isBold, bool isItalic)
        {
            var fontStyle = GetFontStyle(isBold, isItalic);
            var fontName = fontType switch
            {
                FontType.ROBOTO => "Roboto",
                FontType.INTER => "Inter",
                FontType.EPILOGUE => "Epilogue",
                _ => throw new ArgumentOutOfRangeException(nameof(fontType), fontType, null)
            };
            fontName += "-";
            fontName += fontStyle switch
            {
                CustomFontStyle.LIGHT => "Light",
                CustomFontStyle.REGULAR => "Regular",
                CustomFontStyle.BOLD => "Bold",
                CustomFontStyle.ITALIC => "Italic",
                CustomFontStyle.BOLD_ITALIC => "BoldItalic",
                _ => throw new ArgumentOutOfRangeException()
            };
            return fontName + " SDF";
        }
        
        public static FormattedString GetJokerColoredHandLetter(TextTool.FontType fontType, HandLetters handLetters, double fontSize, bool isBold, bool isItalic)
        {
            // Colors every '?' in the hand's HandLettersStringQuestionMark, not just the first.
            return GetJokerColoredQuestionMarkString(fontType, handLetters.HandLettersStringQuestionMark, false, fontSize, isBold, isItalic);
        }
        
         public static string Substring(string text, int startIndex, int endIndex)
         {
             // endIndex is exclusive, so Substring("hello", 1, 3) gives "el".
             return text.Substring(startIndex, endIndex - startIndex);
         }

         public static string MakeBold(string textWithBoldTags, FontType? fontType = null)
         {
             // Null or empty input gives an empty string rather than null.
             if (string.IsNullOrEmpty(textWithBoldTags)) return string.Empty;
             // Splitting on "//" puts text outside markers at even indices and text between a
             // marker pair at odd indices. "a //b// c" gives "a ", "b" and " c", and only "b" is
             // bolded. With an odd number of markers, the text after the last one is bolded to the
             // end.
             var split = textWithBoldTags.Split(new string[] { BOLD_SEPARATOR }, StringSplitOptions.None);
             // With no marker present, the input is returned unchanged.
             if (split.Length == 1) return textWithBoldTags;
             var final = new StringBuilder();
             for (var i = 0; i < split.Length; i++)
             {
                 final.Append(i % 2 == 0 ? split[i] : WithBoldFont(split[i], fontType));
             }

             return final.ToString();
         }
         
         public static string MakeBoldAndItalicAndRed(string textWithSeparators, FontType? fontType = null)
         {
             // Each list records where its kind of marker falls in the fully cleaned text;
             // consecutive entries form half-open ranges.
             var boldMarkerIndices = new List<int>();
             var italicMarkerIndices = new List<int>();
             var redMarkerIndices = new List<int>();
             var currentCleanedText = textWithSeparators;
             int indexBold;
             int indexItalic;
             int indexRed;
             // Each pass finds the earliest of the three markers, records its index in the text as
             // cleaned so far, and removes that marker. Only earlier markers have been removed at
             // that point, so the recorded index is already the final position. "a//bc//d" records
             // bold at 1, then at 3 after the first removal, giving "abcd" with "bc" bold. The
             // last pass finds no marker and changes nothing.
             do
             {
                 indexBold = currentCleanedText.IndexOf(BOLD_SEPARATOR, StringComparison.Ordinal);
                 indexItalic = currentCleanedText.IndexOf(ITALIC_SEPARATOR, StringComparison.Ordinal);
                 // '^' markers are removed and recorded the same way as the other two.
                 indexRed = currentCleanedText.IndexOf("^", StringComparison.Ordinal);
                 if (indexBold != -1 && (indexItalic == -1 || indexBold < indexItalic) && (indexRed == -1 || indexBold < indexRed))
                 {
                     boldMarkerIndices.Add(indexBold);
                     currentCleanedText = ReplaceFirstOccurrence(currentCleanedText,BOLD_SEPARATOR, "");
                 }
                 else if (indexItalic != -1 && (indexBold == -1 || indexItalic < indexBold) && (indexRed == -1 || indexItalic < indexRed))
                 {
                     italicMarkerIndices.Add(indexItalic);
                     currentCleanedText = ReplaceFirstOccurrence(currentCleanedText,ITALIC_SEPARATOR, "");
                 } 
                 else if (indexRed != -1 && (indexBold == -1 || indexRed < indexBold) && (indexItalic == -1 || indexRed < indexItalic))
                 {
                     redMarkerIndices.Add(indexRed);
                     currentCleanedText = ReplaceFirstOccurrence(currentCleanedText,"^", "");
                 }
             } while (indexBold != -1 || indexItalic != -1 || indexRed != -1);

             // An unpaired marker is only logged; its last entry has no partner and opens no
             // range.
             if (boldMarkerIndices.Count % 2 != 0)
             {
                 Logger.Log("boldMarkerIndices.size() % 2 != 0: " + textWithSeparators + " / " + currentCleanedText);
             }

             if (italicMarkerIndices.Count % 2 != 0)
             {
                 Logger.Log("italicMarkerIndices.size() % 2 != 0: " + textWithSeparators + " / " + currentCleanedText);
             }

             var final = new FormattedString();
             // One span is built per character, and each character is tested against every marker
             // pair.
             for (var charIndex = 0; charIndex < currentCleanedText.Length; charIndex++)
             {
                 var isBold = false;
                 var isItalic = false;
                 // A '|' character gets Colors.WordIsNotValidTextColor; every other character gets
                 // Colors.DefaultTextColor.
                 var isInvalidIndicator = currentCleanedText[charIndex] == '|';
                 // Only odd i is checked, so each pair (i-1, i) is tested once. Because the
                 // indices ascend, the scan stops as soon as a pair starts after this character.
                 for (var i = 1; i < boldMarkerIndices.Count; i++)
                 {
                     if (i % 2 == 1)
                     {
                         if (charIndex >= boldMarkerIndices[i - 1] && charIndex < boldMarkerIndices[i])
                         {
                             isBold = true;
                             break;
                         }

                         if (charIndex < boldMarkerIndices[i - 1]) break;
                     }
                 }

                 for (var i = 1; i < italicMarkerIndices.Count; i++)
                 {
                     if (i % 2 == 1)
                     {
                         if (charIndex >= italicMarkerIndices[i - 1] && charIndex < italicMarkerIndices[i])
                         {
                             isItalic = true;
                             break;
                         }

                         if (charIndex < italicMarkerIndices[i - 1]) break;
                     }
                 }

                 var text = currentCleanedText[charIndex];
                 final.Spans.Add(
                     new Span() { 
                         Text = text.ToString(),
                         TextColor = isInvalidIndicator ? Colors.WordIsNotValidTextColor : Colors.DefaultTextColor,
                         Bold = isBold,
                         Italic = isItalic,
                         FontType = fontType ?? DefaultPlainTextFontType
                     });
             }
             
             return final.ToString();
         }

         public static FormattedString Concat(params FormattedString[] strings)
         {
             // The spans of every later argument are appended to the Spans of strings[0], and no
             // new FormattedString is created. At least one argument is required, or strings[0]
             // throws IndexOutOfRangeException.
             var final = strings[0];
             for (int i = 1; i < strings.Length; i++)
             {
                 foreach (var span in strings[i].Spans)
                 {
                     final.Spans.Add(span);
                 }
             }

             return final;
         }
         
        public static string FormatFloatToPercent(float value, int decimalNumbers)
        {
            // A no-break space goes before the percent sign; 12.345f with 1 decimal gives "12.3
            // %", using the decimal separator of the current culture.
            return FloatToString(value, decimalNumbers) + "\u00A0%";
        }

        public static string FloatToString(float value, int decimalNumbers)
        {
            // Builds a custom format such as "0.00" for 2 decimals or "0" for none. The value is
            // rounded to that many places, and the separator comes from the current culture.
            var decZeros = "";
            for (var i = 0; i < decimalNumbers; i++)
            {
                decZeros += "0";
            }
            return value.ToString("0" + (decimalNumbers > 0 ? "." : "") + decZeros);
        }

        /// <summary>
        /// Measurement is delegated to TextMeshProMeasure. The GetTextHeight overloads take either
        /// raw text, a font and a wrap width, or an existing TMP_Text used as a template.
        /// </summary>
        public static float GetTextWidth(string text, TMP_FontAsset font, float fontSize)
        {
             return TextMeshProMeasure.GetTextWidthPx(text, font, fontSize);
        }

        public static float GetTextHeight(string text, TMP_FontAsset font, float fontSize, float width)
        {
            return TextMeshProMeasure.GetTextHeightForWidthPx(text, font, fontSize, width);
        }

        public static float GetTextHeight(TMP_Text template, float? width = null)
        {
            return TextMeshProMeasure.GetTextHeightForWidthPx(template, width);
        }
        
        public static FormattedString MakeFormatted(string text, Color? textColor = null, FontType? fontType = null)
        {
            // A single span with black text in the platform's default plain font unless these are
            // overridden; no font size is set.
            return new FormattedString()
            {
                Spans =
                {
                    new Span()
                    {
                        Text = text, 
                        TextColor = textColor ?? Color.black,
                        FontType = fontType ?? DefaultPlainTextFontType
                    }   
                }
            };
        }

        public static FormattedString GetJokerColoredWord(FontType fontType, IWord word, bool italicForLastOds, double fontSize = 0, bool isBold = false)
        {
            FormattedString formattedString = new FormattedString();
            // Italic applies only when the caller asks for it and WordsList.IsNewInLastOds reports
            // the word as new; it is then set on every span of the word.
            bool italic = italicForLastOds && WordsList.IsNewInLastOds(word.Word);
            if (word.ContainsJoker)
            {
                int startIndex = 0;
                // JokerReplacementLettersIndices must be ascending and inside the word, because
                // plain text is taken from startIndex up to each index. For "MAISON" with indices
                // 1 and 4, the spans are "M", joker "A", "IS", joker "O" and "N".
                foreach (var index in word.JokerReplacementLettersIndices)
                {
                    // Adjacent joker indices produce no empty plain span between them.
                    if (index > startIndex)
                    {
                        formattedString.Spans.Add(new Span() { 
                            Text = word.Word.Substring(startIndex, index - startIndex), 
                            FontSize = fontSize,
                            Bold = isBold,
                            Italic = italic,
                            FontType = fontType,
                        });
                    }
                    formattedString.Spans.Add(new Span() { 
                        Text = word.Word.Substring(index, 1), 
                        FontSize = fontSize,
                        TextColor = Colors.JokerTileTextColor,
                        Bold = isBold,
                        Italic = italic,
                        FontType = fontType
                    });
                    startIndex = index + 1;
                }

                if (startIndex < word.Word.Length)
                {
                    formattedString.Spans.Add(new Span() { 
                        Text = word.Word.Substring(startIndex), 
                        FontSize = fontSize,
                        Bold = isBold,
                        Italic = italic,
                        FontType = fontType
                    });
                }
            }
            else
            {
                formattedString.Spans.Add(new Span() { 
                    Text = word.Word, 
                    FontSize = fontSize,
                    Bold = isBold,
                    Italic = italic,
                    FontType = fontType,
                });
            }

            return formattedString;
        }
        
        public static FormattedString GetAdditionalAndJokerLetterColored(FontType fontType, Pair<string, List<int>> text, char? additionalLetter, double fontSize, Color? textColor = null)
        {
            // Pair.first holds the word, and Pair.second holds the indices of its joker letters.
            var s = text.first;
            var italic = WordsList.IsNewInLastOds(s);
            FormattedString formattedString = new FormattedString();
            var hasFoundAdditionalLetter = false;
            for (int i = 0; i < s.Length; i++)
            {
                Span span;
                // Only the first occurrence of additionalLetter is brown, and that color wins over
                // the joker color at its position. Later identical letters are treated like any
                // other letter.
                if (additionalLetter != null && !hasFoundAdditionalLetter && s[i] == additionalLetter)
                {
                    span = new Span()
                        {Text = s.Substring(i, 1), FontSize = fontSize, TextColor = Colors.BrownColor};
                    hasFoundAdditionalLetter = true;
                } else if (text.second.Contains(i))
                {
                    span = new Span() {Text = s.Substring(i, 1), FontSize = fontSize, TextColor = Colors.JokerTileTextColor};
                }
                else
                {
                    span = new Span() {Text = s.Substring(i, 1), FontSize = fontSize, TextColor = textColor ?? Color.black};
                }

                span.FontType = fontType;
                // The span's Bold flag is set from WordsList.IsNewInLastOds for the whole word.
                span.Bold = italic;
                formattedString.Spans.Add(span);
            }

            return formattedString;
        }
        
        public static FormattedString GetExtensionColored(FontType fontType, Pair<string, List<int>> text, int extensionLettersNumber, double fontSize, Color? textColor = null)
        {
            var s = text.first;
            var italic = WordsList.IsNewInLastOds(s);
            FormattedString formattedString = new FormattedString();
            for (int i = 0; i < s.Length; i++)
            {
                Span span;
                // Joker positions are checked first, so they keep the joker color even inside the
                // extension.
                if (text.second.Contains(i))
                {
                    span = new Span() {Text = s.Substring(i, 1), FontSize = fontSize, TextColor = Colors.JokerTileTextColor};
                } else if (extensionLettersNumber < 0 && i < -extensionLettersNumber || 
                    extensionLettersNumber > 0 && i >= s.Length - extensionLettersNumber)
                {
                    // A negative extensionLettersNumber colors that many letters at the start, and
                    // a positive one colors that many at the end. For "REFAIRE", -2 colors "RE"
                    // brown; for "CHANTER", 3 colors "TER"; zero colors none.
                    span = new Span()
                        {Text = s.Substring(i, 1), FontSize = fontSize, TextColor = Colors.BrownColor};
                }
                else
                {
                    span = new Span() {Text = s.Substring(i, 1), FontSize = fontSize, TextColor = textColor ?? Color.black};
                }

                span.FontType = fontType;
                span.Bold = italic;
                formattedString.Spans.Add(span);
            }

            return formattedString;
        }
        
        /// <summary>
        /// Builds the same Family-Style name as GetFont, where bold plus italic gives "BoldItalic",
        /// and loads it from "Fonts &amp; Materials/" with Resources.Load, which returns null when
        /// no asset has that path.
        /// </summary>
        public static TMP_FontAsset GetFontAsset(FontType fontType, bool isBold = false, bool isItalic = false)
        {
            string name = fontType switch
            {
                FontType.ROBOTO => "Roboto",
                FontType.INTER => "Inter",
                FontType.EPILOGUE => "Epilogue",
                _ => throw new ArgumentOutOfRangeException(nameof(fontType), fontType, null)
            };

            name += "-";
            if (!isBold && !isItalic)
            {
                name += "Regular";
            }
            else
            {
                if (isBold)
                {
                    name += "Bold";
                }

                if (isItalic)
                {
                    name += "Italic";
                }
            }
            return Resources.Load<TMP_FontAsset>("Fonts & Materials/" + name + " SDF");
        }
        
        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse( charArray );
            return new string( charArray );
        }

        public static string FormatScore(int value)
        {
            // A score with the "pt" unit: 1 gives "1 pt" and 12 gives "12 pts".
            return HandlePlural(value, "pt");
        }
    }
}
