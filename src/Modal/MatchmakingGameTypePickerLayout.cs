/*
 * Builds one toggle button per MatchmakingGameType value and reads the selection back by button
 * position. Init creates the buttons from DisplayedGameModeValues, and CurrentSelectedType indexes
 * the same list, so both depend on its order.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;

namespace Modal
{
    public class MatchmakingGameTypePickerLayout : CustomPickerLayout
    {
        public MatchmakingGameType CurrentSelectedType
        {
            get
            {
                // An index of -1 means no button is checked, which maps to NORMAL.
                var checkedIndex = GetCheckedButtonIndex();
                if (checkedIndex > -1)
                {
                    return DisplayedGameModeValues[checkedIndex];
                }

                return MatchmakingGameType.NORMAL;
            }
        }

        public void Init(System.Action<CustomPickerButton> buttonClicked, MatchmakingGameType baseSelectedGameType)
        {
            ClearLayout();

            var anyChecked = false;
            foreach (var buttonGameType in DisplayedGameModeValues)
            {
                var newButton = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, gameObject);
                newButton.Init(buttonClicked, MatchmakingGameTypeHelper.GetDisplayName(buttonGameType), 1);
                anyChecked = UpdateButtonState(newButton, baseSelectedGameType, buttonGameType) || anyChecked;
                AddButton(newButton);
            }
        }

        private static bool UpdateButtonState(CustomPickerButton button, MatchmakingGameType selectedGameType, MatchmakingGameType buttonGameType, bool? forceCheck = null)
        {
            // A non-null forceCheck overrides the comparison; the return value is the state the
            // button was set to.
            var isChecked = forceCheck ?? selectedGameType == buttonGameType;
            button.UpdateState(isChecked, false);
            return isChecked;
        }

        public static List<MatchmakingGameType> DisplayedGameModeValues
        {
            get
            {
                // Returns a new list of every enum value, in declaration order, on each call.
                return ((MatchmakingGameType[])System.Enum.GetValues(typeof(MatchmakingGameType))).ToList();
            }
        }
    }
}
