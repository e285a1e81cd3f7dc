/*
 * Reports text edits on a sibling AdvancedInputField as (old, new) pairs. Awake finds the field,
 * and Init hooks its begin-edit and value-changed events and records the starting text. Each
 * change is then passed on with the text remembered before it, which becomes the new baseline.
 * Init must run after Awake, since it uses Input straight away.
 */
using System;
using AdvancedInputFieldPlugin;
using UnityEngine;

namespace Utils {
    public class AdvancedInputFieldDiffListener : MonoBehaviour {
        private AdvancedInputField Input { get; set; }
        private Action<string, string> OnValueChangedWithOld { get; set; }
        private string PreviousText { get; set; }

        private void Awake() {
            if (!Input) {
                Input = GetComponent<AdvancedInputField>();
            }
        }

        /// <summary>
        /// Clears every listener already on both events, including any added elsewhere, before
        /// adding its own, so repeated calls never stack handlers.
        /// </summary>
        public void Init(Action<string, string> valueChangedAction) {
            Input.OnBeginEdit.RemoveAllListeners();
            Input.OnValueChanged.RemoveAllListeners();

            Input.OnBeginEdit.AddListener(OnBeginEdit);
            Input.OnValueChanged.AddListener(OnValueChanged);

            OnValueChangedWithOld = valueChangedAction;
            PreviousText = Input.Text ?? String.Empty;
        }

        private void OnDestroy() {
            if (!Input) {
                return;
            }

            Input.OnBeginEdit.RemoveListener(OnBeginEdit);
            Input.OnValueChanged.RemoveListener(OnValueChanged);
        }

        private void OnBeginEdit(BeginEditReason editReason) {
            PreviousText = Input.Text ?? String.Empty;
        }

        /// <summary>
        /// A null text counts as empty, and an unchanged value is dropped. Otherwise, going from
        /// "ab" to "abc" reports ("ab", "abc") and stores "abc".
        /// </summary>
        private void OnValueChanged(string newText) {
            newText ??= String.Empty;
            var previousText = PreviousText ?? String.Empty;

            if (newText == previousText) {
                return;
            }

            OnValueChangedWithOld?.Invoke(previousText, newText);
            PreviousText = newText;
        }
    }
}
