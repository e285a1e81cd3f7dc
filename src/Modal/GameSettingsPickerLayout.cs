/*
 * Builds a picker with one button per standard game mode plus a final custom-settings button, and
 * reports which settings the checked button stands for. Init clears the layout, then creates the
 * mode buttons in DisplayedGameModeValues order and adds the custom button last. It checks the
 * button whose settings match the base settings; if none match, it checks the first enabled
 * button. Button index i below the mode count always means mode i, and CurrentSelectedGameSettings
 * and GetButtonFromGameSettings depend on that order. On desktop the buttons sit directly under
 * this object; otherwise they are split across two row objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Modal
{
    public class GameSettingsPickerLayout : CustomPickerLayout
    {
        /// <summary>
        /// Depends on Init having added the custom button last; LINQ's Last() throws on an empty
        /// Buttons list.
        /// </summary>
        public CustomPickerButton CustomGameSettingsButton => Buttons.Last();

        public GameObject mobileTopLine;
        public GameObject mobileBottomLine;

        public Game.GameSettings CurrentSelectedGameSettings
        {
            get
            {
                // -1 means no button is checked. That case falls through to the default settings
                // and writes a log entry.
                int selectedButtonIndex = GetCheckedButtonIndex();
                if (selectedButtonIndex > -1)
                {
                    // An index equal to the mode count is the custom button. For example, with
                    // three modes, indexes 0 to 2 map to modes and 3 is custom. A null result
                    // tells callers to read the custom settings themselves.
                    if (selectedButtonIndex >= DisplayedGameModeValues.Length)
                    {
                        // There's no default settings : it's a custom one
                        return null;
                    }
                    else
                    {
                        return Game.GameSettings.ConvertFromGameMode(DisplayedGameModeValues[selectedButtonIndex]);
                    }
                }
                else
                {
                    Utils.Logger.Log("current_selected_game_settings_not_found");
                    return Game.GameSettings.DefaultValue;
                }
            }
        }

        public void Init(System.Action<CustomPickerButton> buttonClicked, Game.GameSettings baseSelectedGameSettings,
            Game.GameSettings customGameSettings, bool isLocked, IEnumerable<GameSettingsButtonType> disabledGameSettings)
        {
            ClearLayout();
            bool foundADefaultMode = false;
            Game.GameMode[] displayedGameModes = DisplayedGameModeValues;
            for (int buttonIndex = 0; buttonIndex < displayedGameModes.Length; buttonIndex++)
            {
                Game.GameMode displayedGameMode = displayedGameModes[buttonIndex];
                Game.GameSettings displayedGameSettings = Game.GameSettings.ConvertFromGameMode(displayedGameMode);
                // Only these three modes can be disabled through the list. Any other mode returned
                // by AllValues is never treated as disabled here.
                bool isDisplayedGameModeDisabled = (displayedGameMode == Game.GameMode.NORMAL && disabledGameSettings.Contains(GameSettingsButtonType.NORMAL))
                    || (displayedGameMode == Game.GameMode._7_ON_8 && disabledGameSettings.Contains(GameSettingsButtonType._7_ON_8))
                    || (displayedGameMode == Game.GameMode._7_AND_8 && disabledGameSettings.Contains(GameSettingsButtonType._7_AND_8));

                CustomPickerButton button = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, GetButtonParent(buttonIndex));
                button.Init(buttonClicked, displayedGameSettings.GetDisplayName(), 1, isImportant: false, false, false, height: Tools.PlatformTool.IsMobile ? CustomPickerButton.Height.Low : CustomPickerButton.Height.Standard);
                // A disabled mode is forced unchecked and locked. Other modes are checked by
                // comparing with the base settings. The call sits before `|| foundADefaultMode` so
                // that it still runs for every button after a match has been found.
                foundADefaultMode = UpdateButtonState(button, baseSelectedGameSettings, displayedGameSettings, isLocked || isDisplayedGameModeDisabled, isDisplayedGameModeDisabled ? false : (bool?)null) || foundADefaultMode;

                AddButton(button);
            }
            // Custom button
            bool customButtonDisabled = disabledGameSettings.Contains(GameSettingsButtonType.CUSTOM);
            CustomPickerButton customButton = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, GetButtonParent(displayedGameModes.Length));
            // This subtitle format matches UpdateCustomButtonText: a bullet separator on mobile, a
            // newline elsewhere.
            customButton.Init(buttonClicked, "Personnalisé", customGameSettings.GetDisplayName() + (Tools.PlatformTool.IsMobile ? " • " : "\n") + customGameSettings.BonusText, 1, Tools.PlatformTool.IsMobile ? 1 : 2,
                false, false, isCustom: true, height: Tools.PlatformTool.IsMobile ? CustomPickerButton.Height.Low : CustomPickerButton.Height.Standard);
            customButton.SubtitleFontSizeOffset = -3;
            // The custom button is compared with the base settings only when no standard mode
            // matched and it is enabled. Base settings equal to a standard mode therefore check
            // just that mode.
            foundADefaultMode = UpdateButtonState(customButton, baseSelectedGameSettings, customGameSettings, isLocked || customButtonDisabled, (foundADefaultMode || customButtonDisabled) ? false : (bool?)null) || foundADefaultMode;

            AddButton(customButton);

            // The fallback checks the first enabled button, unlocked, in creation order. If every
            // button is disabled, nothing is checked.
            if (!foundADefaultMode)
            {
                foreach (CustomPickerButton button in Buttons)
                {
                    if (button.IsButtonEnabled)
                    {
                        button.UpdateState(true, false);
                        break;
                    }
                }
            }
        }

        private GameObject GetButtonParent(int index)
        {
            // Outside desktop, buttons 0 and 1 go in the top row, and button 2 onward, including
            // custom, goes in the bottom row.
            return Tools.PlatformTool.IsDesktop ? gameObject : index >= 2 ? mobileBottomLine : mobileTopLine;
        }

        private static bool UpdateButtonState(CustomPickerButton button, Game.GameSettings selectedGameSettings, Game.GameSettings buttonGameSettings,
            bool isLocked, bool? forceCheck = null)
        {
            // The returned check state lets Init track whether any button ended up checked.
            bool check = forceCheck ?? selectedGameSettings.Equals(buttonGameSettings, compareOnlyAvailableBonuses: true);
            button.UpdateState(check, isLocked);
            return check;
        }

        /// <summary>
        /// Searches only the standard modes, using the same comparison as Init. Settings that match
        /// none of them, such as custom-only settings, give null.
        /// </summary>
        public CustomPickerButton GetButtonFromGameSettings(Game.GameSettings gameSettings)
        {
            Game.GameMode[] gameModes = DisplayedGameModeValues;

            for (int i = 0; i < gameModes.Length; i++)
            {
                if (Game.GameSettings.ConvertFromGameMode(gameModes[i]).Equals(gameSettings, compareOnlyAvailableBonuses: true))
                {
                    return Buttons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// This order fixes both the order in which buttons are created and the index mapping used
        /// by the other members.
        /// </summary>
        public static Game.GameMode[] DisplayedGameModeValues => Game.GameModeHelper.AllValues();

        public enum GameSettingsButtonType
        {
            NORMAL,
            _7_ON_8,
            _7_AND_8,
            CUSTOM
        }

        public void UpdateCustomButtonText(Game.GameSettings customGameSettings)
        {
            CustomGameSettingsButton.UpdateSubtitle(customGameSettings.GetDisplayName() + (Tools.PlatformTool.IsMobile ? " • " : "\n") + customGameSettings.BonusText);
        }

        /// <summary>
        /// On mobile the buttons are children of the two row objects, so they are destroyed there
        /// instead of under this object.
        /// </summary>
        protected override void DestroyPickerButtons()
        {
            if (Tools.PlatformTool.IsMobile)
            {
                foreach (Transform button in mobileTopLine.transform)
                {
                    Destroy(button.gameObject);
                }
                foreach (Transform button in mobileBottomLine.transform)
                {
                    Destroy(button.gameObject);
                }
            }
            else
            {
                base.DestroyPickerButtons();
            }
        }
    }
}
