/*
 * Builds and refreshes a one-button picker row for the additional-minute setting. Init clears the
 * layout, caches the enabled flag and penalty points, and creates the single button; UpdateButton
 * later rewrites that same button's state and subtitle. Both paths build the subtitle through
 * GetAdditionalMinuteText, so the text matches the cached values after either call.
 */
using System;
using System.Linq;
using Tools;
using UnityEngine;

namespace Modal
{
    public class AdditionalMinutePickerLayout : CustomPickerLayout
    {
        /// <summary>
        /// Throws if read before Init has added a button, because First fails on an empty sequence.
        /// </summary>
        public CustomPickerButton PickerButton => Buttons.First();
        public int CurrentPenaltyPoints { get; private set; }
        public bool IsAdditionalMinuteEnabled { get; private set; }

        public void Init(Action<CustomPickerButton> buttonClicked, bool isAdditionalMinuteEnabled, int penaltyPoints, bool isLocked)
        {
            ClearLayout();
            IsAdditionalMinuteEnabled = isAdditionalMinuteEnabled;
            CurrentPenaltyPoints = penaltyPoints;

            CustomPickerButton pickerButton = InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, gameObject);
            pickerButton.Init(buttonClicked, "Minute additionnelle", GetAdditionalMinuteText(isAdditionalMinuteEnabled, penaltyPoints), 1, 1, false, true, false, true, false, CustomPickerButton.Height.High);
            pickerButton.UpdateState(isAdditionalMinuteEnabled, isLocked);
            AddButton(pickerButton);
        }

        /// <summary>
        /// A disabled setting yields only "Désactivée". Enabled with -10 yields "Activée • -"
        /// followed by HandlePlural of 10. A zero or positive count gets no sign.
        /// </summary>
        private static string GetAdditionalMinuteText(bool isAdditionalMinuteEnabled, int penaltyPoints) =>
            $"{(isAdditionalMinuteEnabled ? "Activée" : "Désactivée")}" +
            $"{(isAdditionalMinuteEnabled ? $" • {(penaltyPoints < 0 ? "-" : "")}{Math.Abs(penaltyPoints).HandlePlural("point")}" : "")}";

        public void UpdateButton(bool isAdditionalMinuteEnabled, int penaltyPoints, bool isLocked)
        {
            IsAdditionalMinuteEnabled = isAdditionalMinuteEnabled;
            CurrentPenaltyPoints = penaltyPoints;
            PickerButton.UpdateState(isAdditionalMinuteEnabled, isLocked);
            PickerButton.UpdateSubtitle(GetAdditionalMinuteText(isAdditionalMinuteEnabled, penaltyPoints));
        }
    }
}
