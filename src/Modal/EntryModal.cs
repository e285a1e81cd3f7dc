/*
 * A text-entry modal built on the keyboard-aware ask modal. Its positive button hands the trimmed
 * input text to the caller's callback, and finishing the edit with the keyboard's done key counts
 * as a positive click. Exposing inputField as KeyboardInputField lets the base class track this
 * field's focus.
 */
using UnityEngine;

namespace Modal
{
    public class EntryModal : MobileKeyboardAwareModal
    {
        public AdvancedInputFieldPlugin.AdvancedInputField inputField;

        protected override AdvancedInputFieldPlugin.AdvancedInputField KeyboardInputField => inputField;

        protected void InitAndDisplay(string title, string message, string negativeText, string positiveText, System.Action negativeAction, System.Action<string> positiveAction, string baseInputFieldText = null,
            bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, UiUtils.LeftOrRight displayToTheLeftOrRight = UiUtils.LeftOrRight.Default)
        {
            InitAndDisplay(title, message, negativeText, positiveText, negativeAction, () => ValidateButtonClicked(positiveAction), dismissOnButtonClicked, displayCrossToQuit, false, null, displayToTheLeftOrRight);
            UiUtils.InputFieldHelper.SetFont(inputField, Tools.TextTool.DefaultPlainTextFontType, true);
            inputField.Select();
            // An optional starting text that is null, empty or only whitespace is ignored, so the
            // field keeps its current text.
            if (!string.IsNullOrWhiteSpace(baseInputFieldText))
                inputField.Text = baseInputFieldText;
        }

        private void ValidateButtonClicked(System.Action<string> validateAction)
        {
            // Trimming happens at click time, so an entry made only of spaces reaches the callback
            // as an empty string.
            string newValue = inputField.Text.Trim();
            validateAction?.Invoke(newValue);
        }

        public void EndEdit(string arg0, AdvancedInputFieldPlugin.EndEditReason endEditReason)
        {
            if (endEditReason == AdvancedInputFieldPlugin.EndEditReason.KEYBOARD_DONE)
            {
                PositiveButtonClicked();
            }
        }
    }
}
