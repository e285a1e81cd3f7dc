/*
 * Lets the user choose whether contestation is manual and whether it costs a penalty, then reports
 * both choices back to the calling GameStartModal. InitAndDisplay stores the caller and the
 * starting flags, builds the toggles, and opens the ask modal with a single validate action. The
 * toggle listeners keep the private flags in step with the UI. The penalty option only applies
 * while manual contestation is on, so the penalty toggle is disabled and greyed whenever manual
 * mode is off.
 */
using System;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class ContestSettingsModal : AskModal
    {
        public Toggle isContestManualToggle;
        public Toggle isAnyPointsPenaltyToggle;
        public TMPro.TextMeshProUGUI isContestManualText;
        public TMPro.TextMeshProUGUI penaltyPointsText;

        internal GameStartModal GameStartModal { get; private set; }

        private bool IsContestManual { get; set; }
        private bool IsAnyPointsPenalty { get; set; }

        public void InitAndDisplay(GameStartModal gameStartModal, bool isContestManual, bool isAnyPointsPenalty)
        {
            GameStartModal = gameStartModal;
            IsContestManual = isContestManual;
            // The penalty flag is forced false when manual contestation is off, so (false, true)
            // starts with no penalty.
            IsAnyPointsPenalty = isAnyPointsPenalty && isContestManual;
            InitUi();
            InitAndDisplay("Contestation", null, null, "Valider", null, ValidateButtonClicked,
                true, true, false, null, LeftOrRight.Default);
        }

        private void InitUi()
        {
            InitToggles();
            UpdateUi();
        }

        private void InitToggles()
        {
            isContestManualText.fontSize = GetMessageFontSize();
            penaltyPointsText.fontSize = GetMessageFontSize();
            isContestManualText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            penaltyPointsText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            isContestManualToggle.isOn = IsContestManual;
            isAnyPointsPenaltyToggle.isOn = IsAnyPointsPenalty;
            // Add the listeners
            isContestManualToggle.onValueChanged.RemoveAllListeners();
            isContestManualToggle.onValueChanged.AddListener(IsContestManualToggleValueChanged);
            isAnyPointsPenaltyToggle.onValueChanged.RemoveAllListeners();
            isAnyPointsPenaltyToggle.onValueChanged.AddListener(IsAnyPointsPenaltyToggleValueChanged);
            isContestManualText.fontSize = GetMessageFontSize();
            penaltyPointsText.fontSize = GetMessageFontSize();
            penaltyPointsText.text = $"-{TextTool.HandlePlural(Math.Abs(-5), "point")} de pénalité";
        }

        private void ValidateButtonClicked()
        {
            // The penalty is sent as a points delta: -5 when the penalty toggle is on, otherwise
            // 0.
            GameStartModal.ValidateContestSetting(IsContestManual, IsAnyPointsPenalty ? -5 : 0);
        }

        private void IsContestManualToggleValueChanged(bool value)
        {
            IsContestManual = value;
            // Turning manual mode on also checks the penalty toggle, and turning it off unchecks
            // it. The next line sets the flag directly, so it holds even when isOn already had
            // that value and no change event fired.
            isAnyPointsPenaltyToggle.isOn = IsContestManual;
            IsAnyPointsPenalty = IsContestManual;
            UpdateUi();
        }

        private void IsAnyPointsPenaltyToggleValueChanged(bool value)
        {
            IsAnyPointsPenalty = value;
            UpdateUi();
        }

        private void UpdateUi()
        {
            bool canChangePoints = IsContestManual;
            // Only interactivity and label color change here; the penalty toggle's isOn is left as
            // it is.
            isAnyPointsPenaltyToggle.interactable = canChangePoints;
            penaltyPointsText.color = canChangePoints ? Colors.DefaultTextColor : Colors.DisabledTextColor;
        }
    }
}
