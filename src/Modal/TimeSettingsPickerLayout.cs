/*
 * Lets the player pick a game clock: one preset button per time mode except NO_CHRONO, followed by
 * a custom button that is always last. On desktop the custom button has a text field for minutes;
 * on mobile it is a plain button that shows the custom value. Presets are matched to buttons by
 * position, so Buttons must keep the order of DisplayedTimeModeValues that Init builds. The
 * desktop-only input helpers cast the custom button, which works only when Init created the
 * input-field kind.
 */
using Game;
using System;
using System.Linq;
using UnityEngine;

namespace Modal
{
    public class TimeSettingsPickerLayout : CustomPickerLayout
    {
        public GameObject mobileTopLine;
        public GameObject mobileBottomLine;
        public GameObject customInputFieldPickerButtonPrefab;

        public bool IsCustomTimeSettingsButtonChecked => CustomTimeSettingsButton.IsOverallChecked;
        public CustomPickerButton CustomTimeSettingsButton => Buttons.Last();
        public CustomPickerButton FirstButton => Buttons.First();
        /// <summary>
        /// The custom button's index equals DisplayedTimeModeValues.Length, so a checked custom
        /// button yields null here. When nothing is checked, the result falls back to the default
        /// settings after logging.
        /// </summary>
        public ClassicTimeSettings CurrentSelectedTimeSettings
        {
            get
            {
                var index = GetCheckedButtonIndex();
                if (index > -1)
                {
                    return index >= DisplayedTimeModeValues.Length ? null : ClassicTimeSettings.ConvertFromTimeMode(DisplayedTimeModeValues[index]);
                }
                Utils.Logger.Log("Error : current selected time settings not found");
                return ClassicTimeSettings.DefaultValue;
            }
        }

        public static ClassicTimeMode[] DisplayedTimeModeValues => ClassicTimeModeHelper.GetValuesWithout(new ClassicTimeMode[] { ClassicTimeMode.NO_CHRONO });

        public void Init(Action<CustomPickerButton> buttonClicked, ClassicTimeSettings baseSelectedTimeSettings, ClassicTimeSettings customTimeSettings, ChronoOptions baseSelectedChronoOptions, ChronoOptions customChronoOptions, bool isLocked)
        {
            ClearLayout();
            // Records whether any preset matched, so the custom button can be forced unchecked and
            // only one button ends up checked.
            bool oneWillBeChecked = false;
            foreach (var timeMode in DisplayedTimeModeValues)
            {
                var timeSettings = ClassicTimeSettings.ConvertFromTimeMode(timeMode);
                var chronoOptions = ChronoOptions.BuildDefaultFromTimeSettings(timeSettings);
                var button = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, GetButtonParent(Buttons.Count));
                button.Init(buttonClicked, timeSettings.Abbreviation, timeSettings.DisplayExplanation, GetMaxTitleLinesNumber(timeSettings), 1, false, false, false, true, false, Tools.PlatformTool.IsMobile ? CustomPickerButton.Height.Low : CustomPickerButton.Height.Standard);
                // A preset is checked only when both its time settings and its default chrono
                // options equal the selected ones; a preset time with non-default options matches
                // no preset.
                oneWillBeChecked = UpdateButtonState(button, baseSelectedTimeSettings, timeSettings, baseSelectedChronoOptions, chronoOptions, isLocked) || oneWillBeChecked;
                AddButton(button);
            }

            CustomPickerButton customTimeSettingsButton;
            if (Tools.PlatformTool.IsMobile)
            {
                var customButton = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, GetButtonParent(Buttons.Count));
                customButton.Init(buttonClicked, "Personnalisé", GetDisplayValue(customTimeSettings), 1, 1, false, false, false, true, true);
                customTimeSettingsButton = customButton;
            }
            else
            {
                var customButton = Tools.InstantiateTool.InstantiatePrefab<CustomInputFieldPickerButton>(customInputFieldPickerButtonPrefab, GetButtonParent(Buttons.Count));
                customButton.Init(buttonClicked, "Personnalisé", customTimeSettings, 1, 1);
                customTimeSettingsButton = customButton;
            }
            // Passing false forces the custom button off after a preset matched; passing null lets
            // it be checked by comparing its own settings and options.
            UpdateButtonState(customTimeSettingsButton, baseSelectedTimeSettings, customTimeSettings, baseSelectedChronoOptions, customChronoOptions, isLocked, oneWillBeChecked ? false : null);
            AddButton(customTimeSettingsButton);
        }

        private GameObject GetButtonParent(int index)
        {
            if (Tools.PlatformTool.IsDesktop)
            {
                return gameObject;
            }
            // On mobile, the first two buttons go on the top line and the rest on the bottom line;
            // on desktop, every button sits directly in this layout.
            return index < 2 ? mobileTopLine : mobileBottomLine;
        }

        /// <summary>
        /// Titles use one line except on a tiny screen in portrait, where the time mode's own line
        /// limit applies.
        /// </summary>
        private static int GetMaxTitleLinesNumber(TimeSettings timeSettings) => Tools.DeviceTool.IsLandscape || !Tools.DeviceTool.IsTinyScreen ? 1 : timeSettings.TimeModeMaxLinesNumber;

        private static bool UpdateButtonState(CustomPickerButton button, ClassicTimeSettings selectedTimeSettings, ClassicTimeSettings buttonTimeSettings, ChronoOptions selectedChronoOptions, ChronoOptions buttonChronoOptions, bool isLocked, bool? forceCheck = null)
        {
            var isChecked = forceCheck ?? (selectedTimeSettings.Equals(buttonTimeSettings) && selectedChronoOptions.Equals(buttonChronoOptions));
            button.UpdateState(isChecked, isLocked);
            return isChecked;
        }

        public CustomPickerButton GetButtonFromTimeSettings(ClassicTimeSettings timeSettings)
        {
            var timeModes = DisplayedTimeModeValues;
            for (var i = 0; i < timeModes.Length; i++)
            {
                if (ClassicTimeSettings.ConvertFromTimeMode(timeModes[i]).Equals(timeSettings))
                {
                    // Returns the preset button at the same position as the matching mode, or null
                    // when no preset matches, for example custom settings.
                    return Buttons[i];
                }
            }
            return null;
        }

        public void FocusCustomTimeButtonEntry()
        {
            if (!Tools.PlatformTool.IsMobile)
            {
                ((CustomInputFieldPickerButton)CustomTimeSettingsButton).FocusInputField();
            }
            // Marks the custom button as both checked and locked while its value is being entered;
            // UnlockCustomButton later clears both.
            CustomTimeSettingsButton.UpdateState(true, true);
        }

        public void UpdateCustomButtonText(TimeSettings customTimeSettings)
        {
            CustomTimeSettingsButton.UpdateSubtitle(GetDisplayValue(customTimeSettings));
        }

        /// <summary>
        /// Converts the time in seconds to minutes through the time tool and, unless told not to,
        /// adds the " min." suffix.
        /// </summary>
        public static string GetDisplayValue(TimeSettings timeSettings, bool includeMinText = true) => Tools.TimeTool.SecToMin(timeSettings.Time) + (includeMinText ? " min." : "");

        public void UnlockCustomButton()
        {
            CustomTimeSettingsButton.UpdateState(false, false);
        }

        public void EnableEntry(bool enable)
        {
            if (!Tools.PlatformTool.IsMobile)
            {
                ((CustomInputFieldPickerButton)CustomTimeSettingsButton).EnableEntry(enable);
            }
        }

        public int? GetCustomEnteredTimeMin()
        {
            return ((CustomInputFieldPickerButton)CustomTimeSettingsButton).GetEnteredTimeMin();
        }

        public void SetCustomTimeInputFieldCallbacks(Action focusCustomTimeEntryAction, Action unfocusCustomTimeEntryAction)
        {
            ((CustomInputFieldPickerButton)CustomTimeSettingsButton).SetInputFieldCallbacks(focusCustomTimeEntryAction, unfocusCustomTimeEntryAction);
        }

        /// <summary>
        /// On mobile the buttons sit under the two line containers instead of this object, so the
        /// children of those containers are destroyed.
        /// </summary>
        protected override void DestroyPickerButtons()
        {
            if (Tools.PlatformTool.IsMobile)
            {
                foreach (Transform child in mobileTopLine.transform)
                {
                    Destroy(child.gameObject);
                }
                foreach (Transform child in mobileBottomLine.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            else
            {
                base.DestroyPickerButtons();
            }
        }
    }
}
