/*
 * Provides the shared behaviour of form-style modals built from a list of AdvancedInputField
 * entries: label and field fonts, Next/Done keyboard chaining, submit on Done, a
 * request-in-progress lock and keeping the focused field scrolled into view. A subclass supplies
 * its fields through InputFields, calls InitInputFields before displaying, and wraps each server
 * call in TryBeginRequest, after which CompleteRequest must be called to unlock the form. While a
 * request is in progress the three modal buttons, every input field and every additional control
 * are non-interactable, and the back key does nothing. LateUpdate compares the focused field and
 * viewport size with the previous frame, so scrolling happens only when one of them changes.
 */
using AdvancedInputFieldPlugin;
using System.Collections.Generic;
using System.Linq;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{

    public abstract class AccountFormModal : MobileKeyboardAwareModal
    {

        public RectTransform formContentTransform;
        /// <summary>
        /// Labels that get the font variant selected by passing true in InitInputFields; the empty
        /// default means the loop does nothing when none are assigned.
        /// </summary>
        public TMPro.TMP_Text[] fieldLabels = System.Array.Empty<TMPro.TMP_Text>();

        /// <summary>
        /// Fields in entry order: InitInputFields links each to the next, so the order decides
        /// where Next moves focus. SetRequestInProgress and UnfocusInputFields skip null entries,
        /// but InitInputFields does not.
        /// </summary>
        protected abstract AdvancedInputField[] InputFields
        {
            get;
        }

        public bool IsRequestInProgress
        {
            get;
            private set;
        }

        /// <summary>
        /// Focus snapshot from the previous LateUpdate; OnDisable resets it so the next enable
        /// scrolls again.
        /// </summary>
        private AdvancedInputField LastFocusedInputField
        {
            get;
            set;
        }

        /// <summary>
        /// Viewport size snapshot from the previous LateUpdate, compared to detect a resize such as
        /// the form shrinking.
        /// </summary>
        private UnityEngine.Vector2 LastViewportSize
        {
            get;
            set;
        }

        protected virtual IEnumerable<Selectable> AdditionalControls => Enumerable.Empty<Selectable>();

        /// <summary>
        /// Prefers the field that has focus and falls back to the first non-null field; returns
        /// null when every entry is null.
        /// </summary>
        protected override AdvancedInputField KeyboardInputField
        {
            get
            {
                var focusedField = InputFields.FirstOrDefault(@field => @field != null && @field.Selected);
                return focusedField != null ? focusedField : InputFields.FirstOrDefault(@field => @field != null);
            }
        }

        protected override KeyboardModalPlacement MobileKeyboardPlacement => KeyboardModalPlacement.ResizeToKeepPositiveButtonVisible;

        protected override ModalWidth ModalWidth => PlatformTool.IsPhone
            ? ModalWidth.FULL_SCREEN
            : ModalWidth.NORMAL;

        /// <summary>
        /// Runs after the frame's updates. The scroll rect's own transform stands in for the
        /// viewport when none is set.
        /// </summary>
        private void LateUpdate()
        {
            if (scrollClamp == null)
            {
                return;
            }

            AdvancedInputField focusedInputField = InputFields.FirstOrDefault(field => field != null && field.Selected);

            var scrollRect = scrollClamp.scrollRect;
            UnityEngine.Vector2 currentViewportSize = (scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform)
                .rect.size;

            // An unchanged focus and size skips scrolling, so the user can scroll away afterwards
            // without being pulled back every frame.
            if (focusedInputField == LastFocusedInputField && currentViewportSize == LastViewportSize)
            {
                return;
            }

            LastFocusedInputField = focusedInputField;
            LastViewportSize = currentViewportSize;

            // Losing focus still updates the snapshot but scrolls nothing.
            if (focusedInputField != null)
            {
                scrollClamp.EnsureVisible(focusedInputField.transform as RectTransform);
            }
        }

        protected override void OnDisable()
        {
            LastFocusedInputField = null;
            LastViewportSize = UnityEngine.Vector2.zero;
            base.OnDisable();
        }

        /// <summary>
        /// Needs at least one input field: the final listener registration indexes the last element
        /// and throws on an empty array.
        /// </summary>
        protected void InitInputFields()
        {
            TMPro.TMP_FontAsset plainTextFont = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            // Every label under the form, inactive ones included, gets the false variant of the
            // plain-text font first; fieldLabels are then overridden.
            foreach (TMPro.TMP_Text label in formContentTransform.GetComponentsInChildren<TMPro.TMP_Text>(true))
            {
                label.font = plainTextFont;
            }

            foreach (TMPro.TMP_Text fieldLabel in fieldLabels)
            {
                fieldLabel.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
                fieldLabel.fontStyle = TMPro.FontStyles.Normal;
            }

            AdvancedInputField[] inputFields = InputFields;
            for (int i = 0; i < inputFields.Length; i++)
            {
                InputFieldHelper.SetFont(inputFields[i], TextTool.DefaultPlainTextFontType, false);
                bool hasNext = i + 1 < inputFields.Length;
                inputFields[i].LineType = LineType.SINGLE_LINE;
                inputFields[i].NextInputField = hasNext ? inputFields[i + 1] : null;
                inputFields[i].ReturnKeyType = hasNext ? ReturnKeyType.NEXT : ReturnKeyType.DONE;
                // Removing EndEdit from every field first stops repeated calls from stacking
                // listeners and clears it from a field that is no longer last.
                inputFields[i].OnEndEdit.RemoveListener(EndEdit);
            }

            // Only the last field submits on Done; earlier fields pass focus on through
            // NextInputField.
            inputFields[inputFields.Length - 1].OnEndEdit.AddListener(EndEdit);
        }

        /// <summary>
        /// Submits only when the keyboard's Done key ended editing. Programmatic deselects, such as
        /// those from UnfocusInputFields, are ignored. A running request or a disabled positive
        /// button also blocks the submit.
        /// </summary>
        private void EndEdit(string text, EndEditReason reason)
        {
            if (reason == EndEditReason.KEYBOARD_DONE &&
                !IsRequestInProgress &&
                positiveButton.interactable)
            {
                PositiveButtonClicked();
            }
        }

        /// <summary>
        /// Null means the input is valid and returns false. Any message is toasted and returns
        /// true, so callers can stop with a single if.
        /// </summary>
        protected bool ShowValidationError(string errorMessage)
        {
            if (errorMessage == null)
            {
                return false;
            }

            ToastManagerLocator.Get().ShowToast(
                errorMessage, false, false, false, null);
            return true;
        }

        /// <summary>
        /// Returns false when a request is already running. Otherwise it first deselects fields,
        /// whose EndEdit carries PROGRAMMATIC_DESELECT and is ignored, and then locks the form.
        /// </summary>
        protected bool TryBeginRequest()
        {
            if (IsRequestInProgress)
            {
                return false;
            }

            UnfocusInputFields();
            SetRequestInProgress(true);
            return true;
        }

        /// <summary>
        /// Public so the code that handles the server response can unlock the form; nothing in this
        /// class calls it.
        /// </summary>
        public void CompleteRequest()
        {
            SetRequestInProgress(false);
        }

        private void SetRequestInProgress(bool value)
        {
            IsRequestInProgress = value;
            positiveButton.interactable = !value;
            negativeButton.interactable = !value;
            crossToQuitButton.interactable = !value;

            // Null entries are skipped, which covers optional controls a subclass leaves
            // unassigned.
            foreach (Selectable control in InputFields.Cast<Selectable>().Concat(AdditionalControls))
            {
                if (control != null)
                {
                    control.interactable = !value;
                }
            }
        }

        protected void UnfocusInputFields()
        {
            foreach (AdvancedInputField inputField in InputFields)
            {
                if (inputField != null && inputField.Selected)
                {
                    inputField.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
                }
            }
        }

        /// <summary>
        /// Back is ignored while a request runs, so the modal cannot close mid-request this way.
        /// </summary>
        protected override void BackKeyPressed()
        {
            if (!IsRequestInProgress)
            {
                Dismiss();
            }
        }

        protected override float GetScrollableContentHeight()
        {
            if (formContentTransform == null)
            {
                return base.GetScrollableContentHeight();
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(formContentTransform);
            // Forces a layout pass first so the preferred height reflects text set this frame,
            // then adds a 4-unit margin.
            return LayoutUtility.GetPreferredHeight(formContentTransform) + 4f;
        }

        /// <summary>
        /// Ends editing on any focused field before the base dismissal.
        /// </summary>
        public override void Dismiss()
        {
            UnfocusInputFields();
            base.Dismiss();
        }
    }
}
