// Stand-in for the Asset-Store plug-in "Advanced Input Field" (namespace AdvancedInputFieldPlugin): AdvancedInputField, its events and enums, NativeKeyboardManager.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AdvancedInputFieldPlugin
{
    public enum BeginEditReason { USER_SELECT, PROGRAMMATIC_SELECT }

    public enum EndEditReason { USER_DESELECT, KEYBOARD_DONE, PROGRAMMATIC_DESELECT }

    public enum ContentType { STANDARD, EMAIL_ADDRESS, PASSWORD }

    public enum LineType { SINGLE_LINE, MULTI_LINE_NEWLINE }

    public enum ReturnKeyType { DEFAULT, NEXT, DONE }

    public enum KeyboardState { HIDDEN, VISIBLE }

    /// <summary>What the field draws its text with: only the look settings the code changes.</summary>
    public class TextRenderer
    {
        public Color Color { get; set; } = Color.black;
        public float FontSize { get; set; } = 36f;
    }

    public class AdvancedInputField : Selectable
    {
        public class ValueChangedEvent : UnityEvent<string> { }

        public class BeginEditEvent : UnityEvent<BeginEditReason> { }

        public class EndEditEvent : UnityEvent<string, EndEditReason> { }

        /// <summary>The field being edited, if any: selecting another field ends its edit.</summary>
        private static AdvancedInputField current;

        private string text = string.Empty;
        private int caretPosition;

        public ValueChangedEvent OnValueChanged { get; } = new ValueChangedEvent();
        public BeginEditEvent OnBeginEdit { get; } = new BeginEditEvent();
        public EndEditEvent OnEndEdit { get; } = new EndEditEvent();
        public TextRenderer TextRenderer { get; } = new TextRenderer();

        public ContentType ContentType { get; set; }
        public LineType LineType { get; set; }
        public ReturnKeyType ReturnKeyType { get; set; }
        public AdvancedInputField NextInputField { get; set; }
        public bool ReadOnly { get; }
        public string PlaceHolderText { get; set; } = string.Empty;
        public bool EmojisAllowed { get; set; }
        public bool KeepKeyboardOpenOnDone { get; set; }
        public bool Selected { get; private set; }
        public RectTransform RectTransform => transform as RectTransform;

        /// <summary>0 means no limit; a positive limit cuts longer text.</summary>
        public int CharacterLimit { get; set; }

        /// <summary>Setting it moves the caret to the end and raises OnValueChanged when the text changes.</summary>
        public string Text
        {
            get => text;
            set
            {
                string newText = value ?? string.Empty;
                if (CharacterLimit > 0 && newText.Length > CharacterLimit) newText = newText.Substring(0, CharacterLimit);
                caretPosition = newText.Length;
                if (newText == text) return;
                text = newText;
                OnValueChanged.Invoke(text);
            }
        }

        public int CaretPosition
        {
            get => caretPosition;
            set => caretPosition = Math.Clamp(value, 0, text.Length);
        }

        public override void Select()
        {
            base.Select();
            ManualSelect(BeginEditReason.USER_SELECT);
        }

        public void ManualSelect(BeginEditReason reason = BeginEditReason.USER_SELECT)
        {
            if (Selected) return;
            if (current != null && current != this) current.ManualDeselect(EndEditReason.USER_DESELECT);
            current = this;
            Selected = true;
            OnBeginEdit.Invoke(reason);
        }

        public void ManualDeselect(EndEditReason reason = EndEditReason.USER_DESELECT)
        {
            if (!Selected) return;
            Selected = false;
            if (current == this) current = null;
            OnEndEdit.Invoke(text, reason);
        }

        protected override void OnDisable()
        {
            ManualDeselect(EndEditReason.USER_DESELECT);
            base.OnDisable();
        }
    }

    public class NativeKeyboard
    {
        /// <summary>
        /// Stays HIDDEN unless code sets it, whereas in the plugin it follows the on-screen
        /// keyboard as it opens and closes.
        /// </summary>
        public KeyboardState State { get; set; } = KeyboardState.HIDDEN;
    }

    /// <summary>There is no on-screen keyboard here: it stays hidden and its height never changes from 0.</summary>
    public static class NativeKeyboardManager
    {
        /// <summary>
        /// Nothing here raises this event, so added listeners never run; in the plugin they are
        /// called with the new height whenever the on-screen keyboard's height changes.
        /// </summary>
        private static event Action<int> KeyboardHeightChanged;

        public static NativeKeyboard Keyboard { get; } = new NativeKeyboard();

        public static void AddKeyboardHeightChangedListener(Action<int> listener) => KeyboardHeightChanged += listener;

        public static void RemoveKeyboardHeightChangedListener(Action<int> listener) => KeyboardHeightChanged -= listener;
    }
}
