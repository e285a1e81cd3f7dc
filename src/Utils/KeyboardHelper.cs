/*
 * Hooks an input field's end-of-edit event so the given action runs only when editing ends through
 * the keyboard's done key. All earlier end-of-edit listeners are removed first, so repeated calls
 * don't stack handlers.
 */
using System;
using AdvancedInputFieldPlugin;

namespace Utils
{
    public static class KeyboardHelper
    {
        public static void SetOnDoneButtonAction(AdvancedInputField inputField, Action endEditAction)
        {
            inputField.OnEndEdit.RemoveAllListeners();
            inputField.OnEndEdit.AddListener((_, endEditReason) =>
            {
                if (endEditReason == AdvancedInputFieldPlugin.EndEditReason.KEYBOARD_DONE)
                {
                    endEditAction?.Invoke();
                }
            });
        }
    }
}
