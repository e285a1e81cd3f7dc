/*
 * A picker button whose subtitle is an editable minutes field, used to enter a custom time. Init
 * formats the time settings with TimeSettingsPickerLayout.GetDisplayValue and passes the result to
 * the base picker as its subtitle. The overrides then send subtitle text into the input field and
 * subtitle coloring onto the minutes label. Input is filtered to digits and read back as minutes
 * by GetEnteredTimeMin.
 */
using AdvancedInputFieldPlugin;
using System;
using Tools;
using UiUtils;
using UnityEngine;

namespace Modal
{
    public class CustomInputFieldPickerButton : CustomPickerButton
    {
        public AdvancedInputField inputField;
        public TMPro.TextMeshProUGUI timeText;

        public void Init(Action<CustomPickerButton> buttonClicked, string title,
            Game.ClassicTimeSettings customTimeSettings, int maxTitleLinesNumber, int maxSubtitleLinesNumber = 1)
        {
            string subtitle = TimeSettingsPickerLayout.GetDisplayValue(customTimeSettings);
            Init(buttonClicked, title, subtitle, maxTitleLinesNumber, maxSubtitleLinesNumber,
                isImportant: false, isSolo: false, forceBoldTitle: false, isCheckable: true, true, Height.High);
        }

        protected override void InitUi(string title, string subtitle, bool forceBoldTitle, Height height)
        {
            base.InitUi(title, subtitle, forceBoldTitle, height);
            inputField.OnValueChanged.RemoveAllListeners();
            // Every edit passes through the shared digit-only filter.
            inputField.OnValueChanged.AddListener(InputFieldValuedChanged);
            timeText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            timeText.text = "min.";
            timeText.fontSize = GetBaseTextSize(false);
            InputFieldHelper.SetFont(inputField, TextTool.DefaultPlainTextFontType);
            inputField.TextRenderer.FontSize = GetBaseTextSize(false);
            // The field keeps this dark green, because subtitle coloring is applied only to the
            // "min." label.
            inputField.TextRenderer.Color = Colors.DarkGreenColor;
        }

        protected override void InitSubtitle(string subtitle)
        {
            // The subtitle is written into the input field instead of a label.
            UpdateSubtitleText(subtitle);
        }

        private void InputFieldValuedChanged(string value)
        {
            CustomGameSettingsBonusLayout.IntegerInputFieldValueChanged(inputField, value);
        }

        protected override void UpdateSubtitleTextColor()
        {
            UpdateTextColor(timeText);
        }

        protected override void UpdateSubtitleText(string text)
        {
            inputField.Text = text;
        }

        public void EnableEntry(bool enable)
        {
            inputField.interactable = enable;
        }

        public int? GetEnteredTimeMin()
        {
            bool found = int.TryParse(inputField.Text, out int resp);
            // Empty text gives null, and so does a digit run too long to fit in an int.
            return found ? resp : null as int?;
        }

        public void SetInputFieldCallbacks(Action focusCustomTimeEntryAction, Action unfocusCustomTimeEntryAction)
        {
            // These listeners are added without clearing, so each call adds another pair of
            // callbacks.
            inputField.OnBeginEdit.AddListener(_ => focusCustomTimeEntryAction());
            inputField.OnEndEdit.AddListener((_, _) => unfocusCustomTimeEntryAction());
        }

        public void FocusInputField()
        {
            inputField.Select();
        }
    }
}
