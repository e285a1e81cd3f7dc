/*
 * Central palette of UI colors, built mostly from hex strings through TryParseRgbaColor, which
 * falls back to a transparent Color.clear when a string does not parse. Members declared with `{
 * get; }` or as fields are computed once, in declaration order, when the class is first used.
 * Expression-bodied members parse their string again on every read, and some of them follow the
 * platform or the smooth-colors option. Derived colors reuse base colors through WithAlpha and
 * GetWhiter. The hex helpers convert between Unity's "#RRGGBBAA" order and "#AARRGGBB", and
 * SmoothStep blends two colors channel by channel.
 */
using System.Collections.Generic;
using Tools;
using UnityEngine;

public static class Colors
{
    /// <summary>
    /// The field is readonly but the List is not, so callers can add, remove or replace its two
    /// entries at runtime.
    /// </summary>
    public static readonly List<Color> ClassicPlayerColors = new List<Color>
    {
        TryParseRgbaColor("#235E98"),
        TryParseRgbaColor("#953A24")
    };

    public static Color PrimaryColor { get; } = TryParseRgbaColor("#4EE31C");
    /// <summary>
    /// SecondaryColor can be reassigned, but SecondaryColorTransparent below is computed once from
    /// the value present at type initialization and does not follow later changes.
    /// </summary>
    public static Color SecondaryColor { get; set; } = TryParseRgbaColor("#83DB83");
    /// <summary>
    /// Static initializers run top to bottom, so this one must stay below SecondaryColor. Placed
    /// above it, it would read default(Color), with all channels zero, and become black at alpha
    /// 0.6.
    /// </summary>
    public static Color SecondaryColorTransparent { get; set; } = WithAlpha(SecondaryColor, 0.6f);
    public static Color BaseMidPalePurpleColor { get; } = TryParseRgbaColor("#8632FF");
    public static Color BasePalePurpleColor { get; } = TryParseRgbaColor("#C099FF");
    public static Color BaseVeryPalePurpleColor { get; set; } = TryParseRgbaColor("#E0CCFF");
    public static Color BaseRedColor { get; } = TryParseRgbaColor("#FF0101");
    public static Color BaseGreenColor { get; } = TryParseRgbaColor("#3ED718");
    public static Color BaseYellowColor { get; } = TryParseRgbaColor("#FFE200");
    public static Color BaseBlueColor { get; } = TryParseRgbaColor("#00DAF3");
    public static Color DefaultTextColor => Color.black;
    public static Color BrownColor { get; } = TryParseRgbaColor("#8F5642");
    public static Color DefaultButtonColor { get; } = TryParseRgbaColor("#FFFFFF");
    /// <summary>
    /// Aliases like this copy BaseYellowColor's value at initialization, which works only because
    /// BaseYellowColor is declared higher up.
    /// </summary>
    public static Color ClueButtonColor { get; } = BaseYellowColor;
    /// <summary>
    /// WithAlpha replaces alpha rather than scaling it, so this is the clue button color with alpha
    /// set to exactly 0.5.
    /// </summary>
    public static Color ClueLetterColor { get; } = WithAlpha(ClueButtonColor, 0.5f);
    public static Color CheckedCheckBoxButtonColor { get; } = BaseYellowColor;
    public static Color ClueDisabledButtonColor { get; } = TryParseRgbaColor("#AA66B3");
    public static Color InputFieldErrorTextColor { get; } = BaseRedColor;
    public static Color DefaultButtonDisabledColor { get; } = BasePalePurpleColor;
    public static Color MalusClueColor { get; } = BaseRedColor;
    public static Color FreeClueColor { get; } = TryParseRgbaColor("#00DB20");

    public static Color MalusDisabledClueColor { get; } = TryParseRgbaColor("#910C1D");
    public static Color DisabledGrayColor { get; } = TryParseRgbaColor("#7F7F7F");
    public static Color CorrectChallengeButtonColor { get; } = BaseGreenColor;
    public static Color IncorrectChallengeButtonColor { get; } = BaseRedColor;
    public static Color ProposalButtonDisabledTextColor { get; } = TryParseRgbaColor("#4D08BE");
    public static Color ProposalButtonDisabledColor { get; } = TryParseRgbaColor("#7B54BC");
    public static Color WhiteButtonBaseColor { get; } = Color.white;
    public static Color WhiteButtonHoverColor { get; } = TryParseRgbaColor("#DDDDDD");
    public static Color WhiteButtonPressedColor { get; } = TryParseRgbaColor("#BBBBBB");
    public static Color BlackButtonBaseColor { get; } = Color.black;
    public static Color BlackButtonHoverColor { get; } = TryParseRgbaColor("#686868");
    public static Color BlackButtonPressedColor { get; } = TryParseRgbaColor("#939393");
    public static Color ImportantButtonBaseColor { get; } = BaseRedColor;
    public static Color ImportantButtonHoverColor { get; } = TryParseRgbaColor("#DD0101");
    public static Color ImportantButtonPressedColor { get; } = TryParseRgbaColor("#BB0101");
    public static Color RewardWheelDefaultBackgroundColor { get; } = BasePalePurpleColor;
    public static Color WonClueWheelRewardBackgroundColor { get; } = BaseYellowColor;
    public static Color WonEmptyWheelRewardBackgroundColor { get; } = BaseRedColor;
    public static Color WonGemWheelRewardBackgroundColor { get; } = BaseGreenColor;
    public static Color WonPointsWheelRewardBackgroundColor { get; } = BaseBlueColor;
    public static Color Rank1MedalColor { get; } = BaseYellowColor;
    public static Color Rank2MedalColor { get; } = TryParseRgbaColor("#DDDDDD");
    public static Color Rank3MedalColor { get; } = TryParseRgbaColor("#EF6D1E");
    public static Color BonusEnabledButtonColor { get; } = BaseYellowColor;
    public static Color BonusDisabledButtonColor { get; } = WhiteButtonBaseColor;
    /// <summary>
    /// Being expression-bodied, this builds a new Color on each read instead of caching one.
    /// </summary>
    public static Color NoMoreGemsColor => WithAlpha(BaseGreenColor, 0.6f);
    public static Color NotEnoughGemsColor { get; } = TryParseRgbaColor("#939393");
    public static Color NextLevelBonusEnabledButtonColor { get; } = TryParseRgbaColor("#FFEE69");
    public static Color GoldMinColor { get; } = TryParseRgbaColor("#FEDC32");
    public static Color GoldMaxColor { get; } = TryParseRgbaColor("#C1380A");
    public static Color SilverMinColor { get; } = TryParseRgbaColor("#D8DFEF");
    public static Color SilverMaxColor { get; } = TryParseRgbaColor("#5F70B9");
    public static Color BronzeMinColor { get; } = TryParseRgbaColor("#FCD8C8");
    public static Color BronzeMaxColor { get; } = TryParseRgbaColor("#B6141F");
    public static Color DefaultMinColor { get; } = BasePalePurpleColor;
    public static Color DefaultMaxColor { get; } = PrimaryColor;

    /// <summary>
    /// Each time-bar color is its base color with HSV saturation lowered by 0.4, recomputed on
    /// every read.
    /// </summary>
    public static Color TimeBarGreenColor => GetWhiter(BaseGreenColor, 0.4f);
    public static Color TimeBarYellowColor => GetWhiter(BaseYellowColor, 0.4f);
    public static Color TimeBarRedColor => GetWhiter(BaseRedColor, 0.4f);
    /// <summary>
    /// These four are public mutable fields rather than properties, so any code can overwrite them.
    /// </summary>
    public static Color MobilePositiveDialogButtonTextColor = TryParseRgbaColor("#FEFAEC");
    public static Color MobileDialogBackgroundColor = Color.white;
    public static Color MobileActionButtonsBackgroundColor = TryParseRgbaColor("#F2F2F2");
    /// <summary>
    /// This reads the expression-bodied MainMenuNewButtonBackgroundColor, whose getter runs during
    /// type initialization. It can therefore sit above that property without reading a default
    /// color.
    /// </summary>
    public static Color MobileWaitingRoomColor = MainMenuNewButtonBackgroundColor;

    /// <summary>
    /// ColorUtility.TryParseHtmlString accepts "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" and named
    /// colors. On failure the result is Color.clear (0,0,0,0), so a bad string shows up as an
    /// invisible color rather than an exception.
    /// </summary>
    public static Color TryParseRgbaColor(string colorHex) =>
        ColorUtility.TryParseHtmlString(colorHex, out Color color) ? color : Color.clear;

    /// <summary>
    /// ArgbToRgba first reorders the ARGB string into the RGBA order Unity parses, e.g. "#80112233"
    /// becomes "#11223380". It is then parsed with the same Color.clear fallback.
    /// </summary>
    public static Color TryParseArgbColor(string colorHex) =>
        ColorUtility.TryParseHtmlString(ArgbToRgba(colorHex), out Color color) ? color : Color.clear;

    /// <summary>
    /// Returns Rgba Hex value in format "#RRGGBBAA"
    /// Sample: Color.red --> "#FF0000FF"
    /// Official specification documentation: https://www.w3.org/TR/css3-color/#rrggbbaa
    /// </summary>
    public static string GetHexFromColor(Color? color)
    {
        // A null color yields null instead of a string, and GetArgbHexFromColor relies on that.
        if (!color.HasValue)
        {
            return null;
        }
        // ToHtmlStringRGBA returns eight hex digits without '#', so the result always has the form
        // "#RRGGBBAA".
        return "#" + ColorUtility.ToHtmlStringRGBA(color.Value);
    }
    
    /// <summary>
    /// Returns Argb Hex value in format "#AARRGGBB"
    /// Sample: Color.red --> "#FFFF0000"
    /// Source: https://docs.microsoft.com/en-us/dotnet/api/system.drawing.color.tohtml
    /// </summary>
    public static string GetArgbHexFromColor(Color? color)
    {
        // For a null color this is already null and is returned as is. The HasValue check keeps
        // null away from RgbaToArgb, whose Replace call needs a string.
        string rgbaHex = GetHexFromColor(color);

        if (color.HasValue)
        {
            // Input here is always the 9-character "#RRGGBBAA" from GetHexFromColor, so RgbaToArgb
            // takes its 8-digit branch: "#11223344" becomes "#44112233".
            rgbaHex = RgbaToArgb(rgbaHex);
        }

        return rgbaHex;
    }

    /// <summary>
    /// Transforms a "#RRGGBBAA" hex code into a "#AARRGGBB".
    /// </summary>
    /// <note>
    /// Source of "#RGB" and "#RRGGBB" hex codes : https://docs.unity3d.com/ScriptReference/Color.html
    /// </note>
    private static string RgbaToArgb(string hex)
    {
        // Replace removes every '#', not only a leading one, and the length checks below apply to
        // what remains.
        hex = hex.Replace("#", "");
        if (hex.Length == 4)
        {
            // The short form moves its last digit to the front: "#1234" becomes "#4123".
            return "#" + hex[3] + hex[0] + hex[1] + hex[2];   // "#RGBA to #ARGB
        }

        if (hex.Length == 8)
        {
            return "#" + hex.Substring(6, 2) + hex.Substring(0, 6);     // "#RRGGBBAA" to  "#AARRGGBB"
        }
        // Any other length, such as six digits, comes back without its '#' and without reordering.
        return hex;
    }

    /// <summary>
    /// Transforms a ARGB Hex code into a RGBA Hex code.
    /// </summary>
    /// <note>
    /// Source of "#RGB" and "#RRGGBB" hex codes : https://docs.unity3d.com/ScriptReference/Color.html
    /// </note>
    private static string ArgbToRgba(string hex)
    {
        // This mirrors RgbaToArgb: here the first digit or pair moves to the end.
        hex = hex.Replace("#", "");
        if (hex.Length == 4)
        {
            // "#4123" becomes "#1234", undoing the short-form move in RgbaToArgb.
            return "#" + hex[1] + hex[2] + hex[3] + hex[0];   // "#ARGB to #RGBA
        }

        if (hex.Length == 8)
        {
            // "#44112233" becomes "#11223344".
            return "#" + hex.Substring(2, 6) + hex.Substring(0, 2);     // "#AARRGGBB" to  "#RRGGBBAA"
        }
        // Other lengths come back with the '#' removed and the digits unchanged.
        return hex;
    }

    /// <summary>
    /// Keeps red, green and blue and sets alpha to the given value, ignoring the original alpha. A
    /// color with alpha 0.5 passed with 0.6 ends at 0.6, not 0.3.
    /// </summary>
    public static Color WithAlpha(Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    private static Color GetWhiter(Color color, float offset)
    {
        // Works in HSV so that only saturation changes, while hue and brightness (V) stay as they
        // were.
        Color.RGBToHSV(color, out float h, out float s, out float v);
        s -= offset;

        // Clamping keeps saturation non-negative. With offset 0.4, saturation 1.0 drops to 0.6,
        // while saturation 0.3 becomes 0, a gray at the color's own brightness.
        s = System.Math.Max(s, 0f);

        // HSVToRGB builds a new color with alpha 1, so any transparency in the input is not
        // carried over.
        return Color.HSVToRGB(h, s, v);
    }
    
    /// <summary>
    /// Each channel, alpha included, is eased with Mathf.SmoothStep, which clamps timeScale to
    /// 0..1. A timeScale of 0 gives startValue, 1 gives endValue and 0.5 gives the exact midpoint,
    /// with slower change near both ends.
    /// </summary>
    public static Color SmoothStep(Color startValue, Color endValue, float timeScale)
    {
        float r = Mathf.SmoothStep(startValue.r, endValue.r, timeScale);
        float g = Mathf.SmoothStep(startValue.g, endValue.g, timeScale);
        float b = Mathf.SmoothStep(startValue.b, endValue.b, timeScale);
        float a = Mathf.SmoothStep(startValue.a, endValue.a, timeScale);
        
        return new Color(r, g, b, a);
    }
    

    #region Unsorted

    /// <summary>
    /// From here on, members are expression-bodied, so each read parses its hex string again and
    /// returns a fresh Color.
    /// </summary>
    public static Color TransparentWhite => WithAlpha(Color.white, 0.25f);
    /// <summary>
    /// This shares its value with WordIsNotValidTextColor, so changing that hex string also changes
    /// joker tile text.
    /// </summary>
    public static Color JokerTileTextColor => WordIsNotValidTextColor;

    /// <summary>
    ///  Referenced by code only <c>new Color(104/255, 104/255, 104/255)</c>
    /// </summary>
    public static Color MiddleGrayColor => TryParseRgbaColor("#686868");

    /// <summary>
    ///  Referenced by code only <c>new Color(128/255, 128/255, 128/255)</c>
    /// </summary>
    public static Color DisabledTextColor => TryParseRgbaColor("#808080");
    /// <summary>
    ///  Referenced by code only <c>new Color(105/255, 105/255, 105/255)</c>
    /// </summary>
    public static Color DarkerDisabledTextColor => TryParseRgbaColor("#696969");
    /// <summary>
    ///  Referenced by code only <c>new Color(81/255, 81/255, 81/255)</c>
    /// </summary>
    public static Color VeryDarkDisabledTextColor => TryParseRgbaColor("#515151");
    public static Color DisabledButtonColor => DisabledTextColor;
    public static Color WordIsValidTextColor => TryParseRgbaColor("#2B6932");
    public static Color WordIsNotValidTextColor => TryParseRgbaColor("#CC2B28");

    public static Color WordAddedInOdsTextColor => TryParseRgbaColor("#1E5AFF");
    public static Color WordSuppressedFromOdsTextColor => TryParseRgbaColor("#E100FF");
    public static Color InProgressRoomColor => TryParseRgbaColor("#D74431");
    public static Color PlayerIdleRoomColor => TryParseRgbaColor("#477F50");
    public static Color SpectateIdleRoomColor => TryParseRgbaColor("#60AE6E");
    public static Color MobilePaleBaseBackgroundColor => TryParseRgbaColor("#F5EBCA");
    public static Color MainMenuNewButtonBackgroundColor => MobilePaleBaseBackgroundColor;
    public static Color ConnectedDgPlayerColor => TryParseRgbaColor("#0059FF");
    public static Color LightGreenColor => TryParseRgbaColor("#6EBD56");
    public static Color DarkGreenColor => TryParseRgbaColor("#10552B");
    public static Color DarkTransparentGreenColor => WithAlpha(DarkGreenColor, 0.73f);
    public static Color DarkBitTransparentGreenColor => WithAlpha(DarkGreenColor, 0.87f);
    public static Color LightRedColor => TryParseRgbaColor("#FF7F7F");
    public static Color DarkRedColor => TryParseRgbaColor("#9E0000");
    public static Color DarkTransparentRedColor => WithAlpha(DarkRedColor, 0.73f);
    public static Color DarkBitTransparentRedColor => WithAlpha(DarkRedColor, 0.87f);
    public static Color DisabledPickerButtonColor => TryParseRgbaColor("#888888");
    public static Color PickerButtonIdleCheckedColor => TryParseRgbaColor("#457D5B");
    public static Color PickerButtonDisabledCheckedColor => WithAlpha(PickerButtonIdleCheckedColor, 0.4f);
    public static Color PickerButtonClickedCheckedColor => WithAlpha(PickerButtonIdleCheckedColor, 0.73f);
    public static Color PickerButtonMouseOverCheckedColor => WithAlpha(PickerButtonIdleCheckedColor, 0.87f);
    public static Color OverallBoardBackgroundColor => TryParseRgbaColor("#C6DBBA");

    public static Color BaseButtonColor => TryParseRgbaColor("#C4EBC4");
    public static Color NormalTileTextColor => Color.black;
    static Color LetterTileColor => TryParseRgbaColor("#E3DAA1");
    static Color MobileLetterTileColor => MobilePaleBaseBackgroundColor;
    static Color LetterTileSmoothColor => TryParseRgbaColor("#E8BE8B");
    /// <summary>
    /// These 8-digit strings carry alpha in their last pair, giving the letter tile color with less
    /// than full opacity.
    /// </summary>
    public static Color BitTransparentLetterTileColor => TryParseRgbaColor("#E3DAA1AA");
    public static Color TransparentLetterTileColor => TryParseRgbaColor("#E3DAA166");
    /// <summary>
    /// Mobile takes priority and uses the mobile tile color whatever the smooth-colors option says.
    /// On other platforms, the option chooses between the smooth and plain tile colors.
    /// </summary>
    public static Color GetLetterTileColor => PlatformTool.IsMobile ? MobileLetterTileColor :
        AreColorsSmooth ? LetterTileSmoothColor : LetterTileColor;
    /// <summary>
    /// This is always true on mobile, so every smooth-or-plain choice resolves to the smooth
    /// variant there. Elsewhere it reads the SmoothColors option on each call.
    /// </summary>
    public static bool AreColorsSmooth => PlatformTool.IsMobile || OptionsTool.IsOptionEnabled(Managers.Menus.OptionsMenuItem.SmoothColors);

    public static Color MobileBlueButtonsBackgroundColor => TryParseRgbaColor("#CAFAFF");
    
    public static Color PreviewTileTextColor => WithAlpha(Color.black, 0.5f);

    /// <summary>
    /// Through AreColorsSmooth, mobile always gets BoardNormalTileSmoothColor, which in turn picks
    /// its non-desktop hex string there.
    /// </summary>
    public static Color GetBoardNormalTileColor => AreColorsSmooth ? BoardNormalTileSmoothColor : BoardNormalTileColor;
    public static Color JokerTileBackgroundColor => Color.white;
    /// <summary>
    /// The platform is checked on every read, so this property yields different colors on desktop
    /// and elsewhere.
    /// </summary>
    public static Color BoardNormalTileSmoothColor => TryParseRgbaColor(PlatformTool.IsDesktop ? "#E1F0E1" : "#FEFAEC");
    public static Color BoardNormalTileColor => TryParseRgbaColor("#50A264");
    public static Color BoardDoubleLetterTileColor => TryParseRgbaColor("#9FCEEC");
    public static Color BoardTripleLetterTileColor => TryParseRgbaColor("#1293CA");
    public static Color BoardDoubleWordTileColor => TryParseRgbaColor("#F1AAA8");
    public static Color BoardTripleWordTileColor => TryParseRgbaColor(PlatformTool.IsDesktop ? "#E33C33" : "#CD6C4A");

    // Highlight used in score histogram
    public static Color HighlightYellowColor => TryParseRgbaColor("#FFFF00");

    public static Color HighlightPaleYellowColor => TryParseRgbaColor("#F2FE52");
    
    /// <summary>
    /// With smooth colors off, the desktop board background is plain white.
    /// </summary>
    public static Color DesktopBoardBackgroundColor => AreColorsSmooth ? TryParseRgbaColor("#9E9E9E") : Color.white;
    public static Color MobileMainLayoutBackgroundColor => TryParseRgbaColor("#48805D");
    /// <summary>
    /// This follows BoardNormalTileColor, the plain variant, even when smooth colors are on.
    /// </summary>
    public static Color ReliquateDialogStillNumberTextColor => BoardNormalTileColor;
    public static Color EndTimeTimerTextColor => TryParseRgbaColor("#CD0000");
    public static Color SpecSwitchButtonNotSelectedColor => TryParseRgbaColor("#A4E3A4");
    public static Color TopWordsSelectedWordBackgroundColor => PrimaryColor;
    public static Color SpecLayoutBackgroundColor => TryParseRgbaColor("#99FF99");
    public static Color RoadMapBackgroundColor => TryParseRgbaColor("#92D050");
    public static Color MobilePositiveDialogButtonBackgroundColor => TryParseRgbaColor("#1293CA");
    public static Color MobileNeutralDialogButtonBackgroundColor => TryParseRgbaColor("#D8D8D8");
    public static Color MobileTchatBackgroundColor => TryParseRgbaColor("#99D4AD");
    public static Color MobileInProgressRoomColor => TryParseRgbaColor("#FFC19A");

    #endregion
}
