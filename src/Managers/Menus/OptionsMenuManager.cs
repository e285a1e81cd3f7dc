/*
 * Builds the options menu as one checkbox row per item plus a zoom slider, and keeps the rows in
 * step with stored options. InitItems must run before UpdateItems because it fills the Items
 * dictionary that UpdateItems indexes. InitItems clears the layout while keeping the slider, so it
 * can be run again. A row click goes to EnableOption, which stores the value and then applies its
 * effect through OptionsMenuItemHelper. The zoom slider maps whole steps 0 to 6 onto scale factors
 * 0.8 to 1.4. While a pointer holds or drags the slider, only the label changes, and the scale is
 * applied on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Managers.UiManager;
using Modal;
using Tools;
using TMPro;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Managers.Menus
{
  public class OptionsMenuManager : BaseMenuManager
  {
    public GameObject zoomSliderLayout;
    public Slider slider;
    public TMP_Text zoomText;
    public GlobalUiScaler globalUiScaler;

    /// <summary>
    /// There are seven slider positions, with factor = 0.8 + position * 0.1, so position 0 is x0.8,
    /// 3 is x1.1 and 6 is x1.4. Changing one of these constants requires keeping the others
    /// consistent.
    /// </summary>
    private const float MinUserScaleFactor = 0.8f;
    private const float MaxUserScaleFactor = 1.4f;
    private const float UserScaleStep = 0.1f;
    private const int MinSliderValue = 0;
    private const int MaxSliderValue = 6;

    private Dictionary<OptionsMenuItem, OptionsMenuViewItem> Items { get; } = new();
    private GameUiManager GameUiManager { get; set; }
    /// <summary>
    /// The zoom handlers use this guard, so nothing is applied until InitItems has supplied a
    /// manager that allows interaction with the game session. EnableOption checks the same
    /// condition on its own parameter.
    /// </summary>
    private bool CanUseSession => GameUiManager != null && GameUiManager.CanInteractWithGameSession;

    /// <summary>
    /// Builds a new list on each access. Its order sets the order in which rows are instantiated in
    /// the layout. It must hold no duplicates, since InitItems adds each entry to a dictionary.
    /// </summary>
    private static List<OptionsMenuItem> OrderedItems => new()
    {
      OptionsMenuItem.SimplifiedEntry,
      OptionsMenuItem.RightClickForVerticalEntry,
      OptionsMenuItem.LettersAboveBoard,
      OptionsMenuItem.AlwaysDisplayReliquate,
      OptionsMenuItem.IncreaseHandLettersSize,
      OptionsMenuItem.KeepScreenOn,
      OptionsMenuItem.DisplayScoreOnBoard,
      OptionsMenuItem.SmoothColors,
      OptionsMenuItem.EnableAlertsSound,
      OptionsMenuItem.EnableAlertsVibration,
      OptionsMenuItem.DisplayAlphanumeric,
      OptionsMenuItem.SortLettersAlphabetically,
      OptionsMenuItem.DisplayBonusCasesText,
      OptionsMenuItem.DisplayJokerQuestionMark,
      OptionsMenuItem.FullScreen
    };

    public void InitItems(GameUiManager gameUiManager)
    {
      GameUiManager = gameUiManager;
      IsZoomSliderInteracting = false;
      HasPendingScaleUpdate = false;
      // Removes the rows from any earlier call while keeping the zoom slider layout, and Items is
      // cleared with them so the dictionary and the layout stay in step.
      LayoutTool.ClearChildren(itemsLayout, zoomSliderLayout);
      Items.Clear();
      zoomText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);

      InitSlider();

      foreach (var menuItem in OrderedItems)
      {
        Items.Add(menuItem, InitButton(gameUiManager, menuItem));
      }
    }

    private void InitSlider()
    {
      slider.minValue = MinSliderValue;
      slider.maxValue = MaxSliderValue;
      slider.wholeNumbers = true;
      // Positions the slider from the scale already in use; for example, a factor of 1.3 gives
      // position 5. The label is then computed back from the rounded position, not from the raw
      // factor, so it shows the value the slider actually represents.
      var currentScale = GlobalUiScaler.UserScaleFactor;
      var sliderValue = ConvertFromUserScaleFactor(currentScale);
      slider.value = sliderValue;
      UpdateZoomText(ConvertToUserScaleFactor(slider.value));
      ConfigureSliderReleaseEvents();
    }

    private void UpdateZoomText(float userScaleFactor)
    {
      zoomText.text = $"Zoom x{userScaleFactor:0.0}";
    }

    private OptionsMenuViewItem InitButton(GameUiManager gameUiManager, OptionsMenuItem optionsMenuItem)
    {
      var optionsMenuViewItem = InstantiateTool.InstantiatePrefab<OptionsMenuViewItem>(menuViewItemPrefab, itemsLayout);
      optionsMenuViewItem.Init(
        OptionsMenuItemHelper.IsVisible(optionsMenuItem),
        OptionsMenuItemHelper.GetDisplayName(optionsMenuItem),
        enable => EnableOption(gameUiManager, optionsMenuItem, enable),
        () => DisplayInfo(optionsMenuItem)
      );

      return optionsMenuViewItem;
    }

    private static void DisplayInfo(OptionsMenuItem optionsMenuItem)
    {
      var text = OptionsMenuItemHelper.GetExplanation(optionsMenuItem);
      ModalsManager.StaticDisplayAskModal(text, true, false, false);
    }

    /// <summary>
    /// Does nothing when the session cannot be used. By then the row has already flipped its
    /// checkbox, and the next UpdateItems call resets it from the stored value.
    /// </summary>
    private static void EnableOption(GameUiManager gameUiManager, OptionsMenuItem optionsMenuItem, bool enable)
    {
      if (gameUiManager == null || !gameUiManager.CanInteractWithGameSession)
      {
        return;
      }

      // For simplified entry the manager is notified before the new value is stored, so at that
      // moment the stored value is still the old one.
      if (optionsMenuItem == OptionsMenuItem.SimplifiedEntry)
      {
        gameUiManager.EnablingSimplifiedEntryOption();
      }

      OptionsTool.StoreOption(optionsMenuItem, enable);
      OptionsMenuItemHelper.EnableOption(gameUiManager, optionsMenuItem, enable);
    }

    /// <summary>
    /// Refreshes each checkbox from OptionsTool without invoking the row callbacks, so no option
    /// effect runs again. Throws KeyNotFoundException if InitItems has not run.
    /// </summary>
    public override void UpdateItems(GameUiManager gameUiManager)
    {
      foreach (var menuItem in OrderedItems)
      {
        UpdateItem(menuItem);
      }

      base.UpdateItems(gameUiManager);
    }

    private void UpdateItem(OptionsMenuItem optionsMenuItem)
    {
      Items[optionsMenuItem].UpdateItem(OptionsTool.IsOptionEnabled(optionsMenuItem));
    }

    protected override IEnumerable<MenuViewItem> GetVisibleViewItems()
    {
      return Items
        .Where(item => item.Value.IsVisible)
        .Select(item => item.Value);
    }

    // Zoom dragging behavior
    private bool IsZoomSliderInteracting { get; set; }
    private bool HasPendingScaleUpdate { get; set; }
    private float PendingUserScaleFactor { get; set; }

    /// <summary>
    /// While a press or drag is in progress, the new factor is only kept in PendingUserScaleFactor,
    /// so the whole UI is not rescaled on every step of a drag. IsPointerPressed also treats any
    /// held mouse button or touch as an interaction, even without the flag. Otherwise the scale is
    /// applied at once.
    /// </summary>
    public void ZoomSliderValueChanged()
    {
      if (!CanUseSession)
      {
        return;
      }

      var userScaleFactor = ConvertToUserScaleFactor(slider.value);
      UpdateZoomText(userScaleFactor);

      if (IsZoomSliderInteracting || IsPointerPressed())
      {
        PendingUserScaleFactor = userScaleFactor;
        HasPendingScaleUpdate = true;
        return;
      }

      globalUiScaler.SetUserScaleFactor(userScaleFactor);
    }

    private void OnZoomSliderInteractionStarted()
    {
      if (!CanUseSession)
      {
        return;
      }

      IsZoomSliderInteracting = true;
    }

    /// <summary>
    /// PointerUp, EndDrag and Cancel can all fire for one gesture. The first one applies the
    /// pending factor and clears HasPendingScaleUpdate, so later ones apply nothing. If the session
    /// cannot be used at release, the pending value is dropped rather than kept.
    /// </summary>
    private void OnZoomSliderInteractionEnded()
    {
      IsZoomSliderInteracting = false;

      if (CanUseSession && HasPendingScaleUpdate)
      {
        globalUiScaler.SetUserScaleFactor(PendingUserScaleFactor);
      }

      HasPendingScaleUpdate = false;
    }

    private void ConfigureSliderReleaseEvents()
    {
      var eventTrigger = slider.GetComponent<EventTrigger>();
      if (eventTrigger == null)
      {
        eventTrigger = slider.gameObject.AddComponent<EventTrigger>();
      }

      // Clearing first keeps repeated InitItems calls from stacking duplicate handlers on the same
      // EventTrigger.
      eventTrigger.triggers.Clear();

      // Handle drag events
      AddTrigger(eventTrigger, EventTriggerType.PointerDown, _ => OnZoomSliderInteractionStarted());
      AddTrigger(eventTrigger, EventTriggerType.PointerUp, _ => OnZoomSliderInteractionEnded());

      // Handle pointer events (click and release)
      AddTrigger(eventTrigger, EventTriggerType.BeginDrag, _ => OnZoomSliderInteractionStarted());
      AddTrigger(eventTrigger, EventTriggerType.EndDrag, _ => OnZoomSliderInteractionEnded());

      // Handle pointer exit to catch cases where pointer moves outside slider
      AddTrigger(eventTrigger, EventTriggerType.Cancel, _ => OnZoomSliderInteractionEnded());
    }

    private static void AddTrigger(EventTrigger trigger, EventTriggerType triggerType, Action<BaseEventData> action)
    {
      var entry = new EventTrigger.Entry { eventID = triggerType };
      entry.callback.AddListener(data => action(data));
      trigger.triggers.Add(entry);
    }

    private static bool IsPointerPressed()
    {
      // True when the left mouse button is held or any touch is active anywhere on screen, not
      // only on the slider.
      return Input.GetMouseButton(0) || Input.touchCount > 0;
    }

    private static float ConvertToUserScaleFactor(float sliderValue)
    {
      // Rounds and clamps first, so a fractional or out-of-range value still yields one of the
      // seven factors. For example, 2.6 rounds to 3 and gives 1.1, and 9 clamps to 6 and gives
      // 1.4.
      var normalized = Mathf.Clamp(Mathf.Round(sliderValue), MinSliderValue, MaxSliderValue);
      return MinUserScaleFactor + (normalized * UserScaleStep);
    }

    private static float ConvertFromUserScaleFactor(float userScaleFactor)
    {
      // Inverse of ConvertToUserScaleFactor. For example, 1.3 gives an offset of 0.5 and 5 steps,
      // and 2.0 clamps to 1.4 and gives 6. The final clamp keeps rounding from leaving the slider
      // range.
      var clamped = Mathf.Clamp(userScaleFactor, MinUserScaleFactor, MaxUserScaleFactor);
      var offset = clamped - MinUserScaleFactor;
      var steps = Mathf.Round(offset / UserScaleStep);
      return Mathf.Clamp(steps, MinSliderValue, MaxSliderValue);
    }
  }
}
