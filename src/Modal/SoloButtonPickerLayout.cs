/*
 * Builds a picker layout that holds a single toggle button. It clears any previous button, creates
 * one from the prefab, sets its initial checked and locked state, and turns radio mode off so the
 * button toggles on its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class SoloButtonPickerLayout : CustomPickerLayout
    {
        public bool IsOverallChecked => PickerButton.IsOverallChecked;
        /// <summary>
        /// The layout holds only the button added by Init, so index 0 is always that button once
        /// Init has run.
        /// </summary>
        public CustomPickerButton PickerButton => GetButtonAt(0);

        public void Init(Action<CustomPickerButton> buttonClicked, string text, int maxTitleLinesNumber,
            bool baseSetChecked, bool baseSetLocked, CustomPickerButton.Height height, bool isImportant = false,
            bool forceBoldTitle = false)
        {
            ClearLayout();
            var button = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, gameObject);
            button.Init(buttonClicked, text, maxTitleLinesNumber, isImportant, true, forceBoldTitle, height);
            button.UpdateState(baseSetChecked, baseSetLocked);
            AddButton(button);
            // With radio mode off, clicking the only button can uncheck it, instead of keeping one
            // button forced on.
            IsRadioButtonMode = false;
        }
    }
}
