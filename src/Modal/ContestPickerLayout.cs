/*
 * Holds a single picker button that shows the contest setting, manual or automatic, with its
 * penalty points, and keeps the last values in properties. Init clears the layout and adds that
 * one button. UpdateButton changes the same button in place, so it relies on Init having run
 * first.
 */
using System;
using System.Linq;
using UiUtils;
using UnityEngine;
using Tools;

namespace Modal
{
    public class ContestPickerLayout : CustomPickerLayout
    {
        public CustomPickerButton PickerButton => Buttons.First();

        public int CurrentPenaltyPoints { get; private set; }

        public bool IsContestManual { get; private set; }

        public void Init(Action<CustomPickerButton> buttonClicked, bool isContestManual, int penaltyPoints, bool isLocked)
        {
            ClearLayout();
            IsContestManual = isContestManual;
            CurrentPenaltyPoints = penaltyPoints;

            var pickerButton = InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, gameObject);
            pickerButton.Init(buttonClicked, "Contestation", GetContestText(isContestManual, penaltyPoints), 1, 1, false, true, false, true, false, CustomPickerButton.Height.High);
            pickerButton.UpdateState(isContestManual, isLocked);

            AddButton(pickerButton);
        }

        /// <summary>
        /// The sign is written separately from the absolute count. For example, -3 manual gives
        /// 'Manuelle • -' followed by the plural helper's text for 3.
        /// </summary>
        private static string GetContestText(bool isContestManual, int penaltyPoints) =>
            (isContestManual ? "Manuelle" : "Auto.") + " • " + (penaltyPoints < 0 ? "-" : "") + TextTool.HandlePlural(Math.Abs(penaltyPoints), new[] { "point" });

        public void UpdateButton(bool isContestManual, int penaltyPoints, bool isLocked)
        {
            IsContestManual = isContestManual;
            CurrentPenaltyPoints = penaltyPoints;
            PickerButton.UpdateState(isContestManual, isLocked);
            PickerButton.UpdateSubtitle(GetContestText(isContestManual, penaltyPoints));
        }
    }
}
