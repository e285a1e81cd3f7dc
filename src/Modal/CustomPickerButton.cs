/*
 * Draws one selectable picker row with a title, an optional subtitle, two thin divider lines and a
 * tinted background, and switches its whole look between a mobile and a desktop style. Init stores
 * the flags and line limits, lays out the texts, wires the click to the given callback and
 * subscribes once to UI scale changes so the divider lines stay pixel-aligned. Checked and locked
 * state arrive later through SetChecked or UpdateState. Both end in UpdateUi, which recomputes
 * line colours, the tint target, the outline, the mobile toggle sprite and the text colour from
 * IsChecked, IsImportant, IsSolo and button.interactable.
 */
using System;
using Tools;
using TMPro;
using UiUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
  public class CustomPickerButton : MonoBehaviour
  {
    /// <summary>
    /// Chooses the text area height in GetTextLayoutHeight on desktop only; mobile ignores it.
    /// </summary>
    public enum Height
    { Standard, High, VeryHigh, Low }

    [SerializeField] public LayoutElement textsLayoutElement;
    [SerializeField] public Image topLineImage;
    [SerializeField] public Image bottomLineImage;
    [SerializeField] public LayoutElement topLineLayoutElement;
    [SerializeField] public LayoutElement bottomLineLayoutElement;
    [SerializeField] public TextMeshProUGUI titleText;
    [SerializeField] public TextMeshProUGUI subtitleText;
    [SerializeField] public Button button;
    /// <summary>
    /// textLayoutImage and buttonImage take turns as the button's tint target: the text layout
    /// image while unchecked on desktop, the button image otherwise.
    /// </summary>
    [SerializeField] public Image textLayoutImage;
    [SerializeField] public Image buttonImage;
    [SerializeField] public Outline outline;
    [SerializeField] public GameObject rightLayout;
    /// <summary>
    /// Shows the checkbox sprite inside rightLayout on mobile solo rows.
    /// </summary>
    [SerializeField] public Image mobileToggleImage;

    public bool IsChecked { get; private set; }
    private int MaxTitleLinesNumber { get; set; }
    private int MaxSubtitleLinesNumber { get; set; }
    private string BaseTitle { get; set; }
    private string BaseSubtitle { get; set; }
    /// <summary>
    /// Guards the static OnScaleFactorChanged subscription so repeated Init calls add the handler
    /// once and OnDestroy removes it only if it was added.
    /// </summary>
    private bool IsScaleFactorSubscribed { get; set; }

    public bool IsCustom { get; set; }
    public bool IsImportant { get; set; }
    public bool IsSolo { get; set; }
    public bool IsCheckable { get; set; }
    /// <summary>
    /// Set by UpdateState to the checked value it was given; IsOverallChecked reports it while the
    /// button is not interactable, and GetTextColor keeps the coloured palette for a disabled row
    /// when it is true.
    /// </summary>
    public bool IsLockedCheckedEnabled { get; set; }

    /// <summary>
    /// Reads the live check state while the button is clickable and the value fixed by UpdateState
    /// while it is locked, e.g. UpdateState(true, true) followed by SetChecked(false) still reports
    /// true.
    /// </summary>
    public bool IsOverallChecked
    {
      get { return IsButtonEnabled ? IsChecked : IsLockedCheckedEnabled; }
    }

    public bool IsButtonEnabled => button.interactable;

    /// <summary>
    /// Read only in InitText, so it must be set before Init to have any effect.
    /// </summary>
    public int SubtitleFontSizeOffset { get; set; }

    /// <summary>
    /// Title-only shortcut: passes a null subtitle, which hides the subtitle label, one subtitle
    /// line, checkable on and custom off.
    /// </summary>
    public void Init(Action<CustomPickerButton> buttonClicked, string title, int maxTitleLinesNumber,
      bool isImportant = false, bool isSolo = false, bool forceBoldTitle = false, Height height = Height.Standard)
    {
      Init(buttonClicked, title, null, maxTitleLinesNumber, 1, isImportant, isSolo, forceBoldTitle, true, false, height);
    }

    public void Init(Action<CustomPickerButton> buttonClicked, string title, string subtitle, int maxTitleLinesNumber,
      int maxSubtitleLinesNumber = 1, bool isImportant = false, bool isSolo = false, bool forceBoldTitle = false,
      bool isCheckable = true, bool isCustom = false, Height height = Height.Standard)
    {
      // Flags and line limits are stored before InitUi because text size, alignment, height and
      // colour are read from them there.
      MaxTitleLinesNumber = maxTitleLinesNumber;
      MaxSubtitleLinesNumber = maxSubtitleLinesNumber;
      BaseTitle = title;
      BaseSubtitle = subtitle;
      IsImportant = isImportant;
      IsSolo = isSolo;
      IsCheckable = isCheckable;
      IsCustom = isCustom;

      InitUi(title, subtitle, forceBoldTitle, height);
      // Clearing listeners first keeps a re-initialised button from calling back more than once
      // per click.
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(() => { buttonClicked(this); });

      // Init sets the divider thickness and text colour but does not call UpdateUi, so line and
      // background colours come from the first SetChecked or UpdateState call.
      UpdateLinesThickness();
      SubscribeToScaleFactorChanged();
    }

    protected virtual void InitUi(string title, string subtitle, bool forceBoldTitle, Height height)
    {
      textsLayoutElement.preferredHeight = GetTextLayoutHeight(height, IsSolo);

      // Titles are always bold on desktop and bold on mobile only when forceBoldTitle is set.
      InitText(title, true, forceBoldTitle || !PlatformTool.IsMobile, MaxTitleLinesNumber);
      InitSubtitle(subtitle);
      InitMobileUi();

      UpdateTextColor();
    }

    /// <summary>
    /// Mobile ignores height and returns 50 for a solo row and 60 otherwise; desktop maps Standard,
    /// High and VeryHigh to 70, 90 and 120 and throws for any other value.
    /// </summary>
    public static int GetTextLayoutHeight(Height height, bool isSolo)
    {
      if (PlatformTool.IsMobile)
        return isSolo ? 50 : 60;
      switch (height)
      {
        case Height.Standard: return 70;
        case Height.High: return 90;
        case Height.VeryHigh: return 120;
        default: throw new ArgumentOutOfRangeException(nameof(height), height, null);
      }
    }

    /// <summary>
    /// Adds 6 of padding and 20 for the outline to the non-solo text height, e.g. High on desktop
    /// gives 90 + 6 + 20 = 116, and any height on mobile gives 60 + 26 = 86.
    /// </summary>
    public static int GetTotalButtonHeight(Height height)
    {
      int buttonPadding = 6;
      int outlineSize = 20;

      return GetTextLayoutHeight(height, false) + buttonPadding + outlineSize;
    }

    protected virtual void InitSubtitle(string subtitle)
    {
      if (subtitleText != null)
      {
        // A null subtitle deactivates the label; InitText still writes the null text and styling
        // to it.
        subtitleText.gameObject.SetActive(subtitle != null);
        InitText(subtitle, false, false, MaxSubtitleLinesNumber);
      }
    }

    private void UpdateTextColor()
    {
      UpdateTextColor(titleText);
      UpdateSubtitleTextColor();
    }

    protected virtual void UpdateSubtitleTextColor()
    {
      if (subtitleText != null)
        UpdateTextColor(subtitleText);
    }

    protected void UpdateTextColor(TextMeshProUGUI label)
    {
      label.color = GetTextColor();
    }

    /// <summary>
    /// Mobile solo rows use red for important items and the default text colour otherwise, at half
    /// alpha when disabled; mobile grouped rows turn white when checked. On desktop a disabled row
    /// greys out unless it was locked as checked, and otherwise uses light red or green when
    /// checked and dark red or green when not.
    /// </summary>
    protected Color GetTextColor()
    {
      if (PlatformTool.IsMobile)
        if (IsSolo)
          return Colors.WithAlpha(IsImportant ? Colors.DarkRedColor : Colors.DefaultTextColor,
            IsButtonEnabled ? 1f : 0.5f);
        else
          return IsChecked
            ? Color.white
            : Colors.WithAlpha(Colors.PickerButtonIdleCheckedColor, IsButtonEnabled ? 1f : 0.5f);

      if (!IsButtonEnabled && !IsLockedCheckedEnabled)
        return Colors.DisabledTextColor;
      return IsImportant
        ? (IsChecked ? Colors.LightRedColor : Colors.DarkRedColor)
        : (IsChecked ? Colors.LightGreenColor : Colors.DarkGreenColor);
    }

    private void InitText(string text, bool isTitle, bool isBold, int maxLinesNumber)
    {
      TextMeshProUGUI label = isTitle ? titleText : subtitleText;
      label.text = isBold ? TextTool.WithBoldFont(text) : text;
      label.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, isBold);

      // Only the subtitle gets the offset, e.g. an offset of -4 on desktop gives an 18 subtitle
      // while the title stays 26.
      label.fontSize = GetBaseTextSize(isTitle) + (isTitle ? 0 : SubtitleFontSizeOffset);
      label.alignment = PlatformTool.IsMobile && IsSolo
        ? TextAlignmentOptions.Left
        : TextAlignmentOptions.Center;
      // With no wrapping and overflow allowed, lines break only where the text itself does, and
      // maxVisibleLines caps how many of them show.
      label.textWrappingMode = TextWrappingModes.NoWrap;
      label.overflowMode = TextOverflowModes.Overflow;
      label.maxVisibleLines = maxLinesNumber;
    }

    protected float GetBaseTextSize(bool isTitle)
    {
      return isTitle ? 26 : PlatformTool.IsMobile && IsSolo ? 20 : 22;
    }

    /// <summary>
    /// interactable is set before SetChecked because UpdateUi reads IsButtonEnabled for line,
    /// outline and text colours.
    /// </summary>
    public void UpdateState(bool isChecked, bool isLocked)
    {
      IsLockedCheckedEnabled = isChecked;
      button.interactable = !isLocked;
      SetChecked(isChecked);
    }

    public void SetChecked(bool isChecked)
    {
      IsChecked = isChecked;
      UpdateUi();
    }

    private void UpdateUi()
    {
      Color baseColor = IsImportant ? Colors.DarkRedColor : Colors.DarkGreenColor;
      // Divider lines show only on desktop for unchecked rows, in the base colour or the disabled
      // colour; checked rows and all mobile rows get transparent lines.
      Color lineColor = (!PlatformTool.IsMobile && !IsChecked)
        ? (IsButtonEnabled ? baseColor : Colors.DisabledPickerButtonColor)
        : Color.clear;

      UiTool.UpdateViewImageColor(topLineImage, lineColor);
      UiTool.UpdateViewImageColor(bottomLineImage, lineColor);

      // The tint goes to whichever image is visible: buttonImage on mobile or when checked,
      // textLayoutImage otherwise, matching the enabled flags set further down.
      button.targetGraphic = PlatformTool.IsMobile || IsChecked ? buttonImage : textLayoutImage;

      textLayoutImage.enabled = !IsChecked;

      // Mobile grouped unchecked rows stay plain white, mobile solo rows tint with the base
      // colour, and every other case (desktop, or mobile grouped checked) uses the four-state
      // palette below.
      if (PlatformTool.IsMobile && !IsChecked && !IsSolo)
      {
        UiTool.ApplyButtonColors(button, Color.white, Color.white, false);
      }
      else if (PlatformTool.IsMobile && IsSolo)
      {
        UiTool.ApplyButtonColors(button, baseColor, Color.white, true);
      }
      else
      {
        // Checked rows fill with the base colour and fade it to 75% and 50% alpha on highlight and
        // press; unchecked rows stay transparent and show a white wash of 25% or 50%.
        Color unlockedNormalColor = IsChecked ? baseColor : Colors.WithAlpha(Color.white, 0f);
        Color unlockedHighlightedColor = IsChecked ? Colors.WithAlpha(baseColor, .75f) : Colors.WithAlpha(Color.white, .25f);
        Color unlockedPressedColor = IsChecked ? Colors.WithAlpha(baseColor, .5f) : Colors.WithAlpha(Color.white, .5f);
        Color unlockedSelectedColor = IsChecked ? baseColor : Colors.WithAlpha(Color.white, 0f);

        UiTool.ApplyButtonColors(button, unlockedNormalColor, unlockedHighlightedColor, unlockedPressedColor,
          unlockedSelectedColor, true);
      }

      if (outline != null)
      {
        // The outline frames only mobile grouped unchecked rows and drops to 25% alpha when
        // disabled.
        outline.enabled = PlatformTool.IsMobile && !IsSolo && !IsChecked;
        outline.effectColor = IsButtonEnabled ? baseColor : Colors.WithAlpha(baseColor, 0.25f);
      }

      buttonImage.enabled = PlatformTool.IsMobile || IsChecked;
      UpdateTextColor();

      if (PlatformTool.IsMobile)
        UpdateMobileToggleImage();
    }

    public void UpdateSubtitle(string text)
    {
      BaseSubtitle = text;
      UpdateSubtitleText(text);
    }

    /// <summary>
    /// Virtual; UpdateSubtitle stores BaseSubtitle before calling it.
    /// </summary>
    protected virtual void UpdateSubtitleText(string text)
    {
      subtitleText.text = text;
    }

    private void HandleScaleFactorChanged(float newScaleFactor)
    {
      UpdateLinesThickness();
    }

    /// <summary>
    /// Removes the handler from the static event so this button is no longer called on scale
    /// changes once destroyed.
    /// </summary>
    private void OnDestroy()
    {
      UnsubscribeFromScaleFactorChanged();
    }

    private void SubscribeToScaleFactorChanged()
    {
      if (IsScaleFactorSubscribed)
        return;

      GlobalUiScaler.OnScaleFactorChanged += HandleScaleFactorChanged;
      IsScaleFactorSubscribed = true;
    }

    private void UnsubscribeFromScaleFactorChanged()
    {
      if (!IsScaleFactorSubscribed)
        return;

      GlobalUiScaler.OnScaleFactorChanged -= HandleScaleFactorChanged;
      IsScaleFactorSubscribed = false;
    }

    private void UpdateLinesThickness()
    {
      // LayoutTool rounds 3 units to a pixel-perfect value, and setting both minHeight and
      // preferredHeight pins each line to it.
      const float lineThickness = 3f;
      float pxPerfectThickness =
        LayoutTool.GetPxPerfectValue(lineThickness, LayoutTool.PixelPerfectMode.Round);

      if (topLineLayoutElement != null)
      {
        topLineLayoutElement.minHeight = pxPerfectThickness;
        topLineLayoutElement.preferredHeight = pxPerfectThickness;
      }

      if (bottomLineLayoutElement != null)
      {
        bottomLineLayoutElement.minHeight = pxPerfectThickness;
        bottomLineLayoutElement.preferredHeight = pxPerfectThickness;
      }
    }

    private void InitMobileUi()
    {
      // rightLayout shows only for mobile solo rows here; UpdateMobileToggleImage also hides it
      // for rows that are not checkable.
      if (rightLayout != null)
        rightLayout.SetActive(PlatformTool.IsMobile && IsSolo);
    }

    private void UpdateMobileToggleImage()
    {
      rightLayout.SetActive(PlatformTool.IsMobile && IsSolo && IsCheckable);
      // E.g. an important checked row loads mobile_red_picker_button_checked_checkbox; the sprite
      // is loaded again through Resources on every UI update.
      string imageName = (IsImportant ? "mobile_red_picker_button_" : "mobile_picker_button_")
                         + (IsChecked ? "checked_checkbox" : "unchecked_checkbox");
      mobileToggleImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(imageName));
      mobileToggleImage.color = Colors.WithAlpha(Color.white, IsButtonEnabled ? 1f : .5f);
    }
  }
}
