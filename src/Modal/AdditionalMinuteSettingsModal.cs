/*
 * Lets the user switch the additional minute and its point penalty on or off, then hands the
 * choice back to the GameStartModal that opened it. The penalty toggle is tied to the main one in
 * three ways: it is forced off when the minute starts disabled, it follows the main toggle
 * whenever that changes, and it is greyed out while the minute is off. Validating passes the
 * enabled flag plus either -10 or 0 points, and the base modal then dismisses itself.
 */
using System;
using ClientServer;
using Game;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class AdditionalMinuteSettingsModal : AskModal
    {
        /// <summary>
        /// Passed as-is on validation; the label shows its absolute value after a literal minus
        /// sign.
        /// </summary>
        private const int AdditionalMinutePenaltyPoints = -10;
        private bool IsAdditionalMinuteEnabled { get; set; }
        private bool IsAnyPointsPenalty { get; set; }
        public Toggle isAdditionalMinuteEnabledToggle;
        public Toggle isAnyPointsPenaltyToggle;
        public TextMeshProUGUI isAdditionalMinuteEnabledText;
        public TextMeshProUGUI penaltyPointsText;
        internal GameStartModal GameStartModal { get; private set; }

        public void InitAndDisplay(GameStartModal gameStartModal, bool isAdditionalMinuteEnabled, bool isAnyPointsPenalty)
        {
            GameStartModal = gameStartModal;
            IsAdditionalMinuteEnabled = isAdditionalMinuteEnabled;
            // A penalty cannot be on while the minute is off, whatever the caller passed.
            IsAnyPointsPenalty = isAnyPointsPenalty && isAdditionalMinuteEnabled;

            InitUi();
            // The negative text is null, so only the validate button and the close cross are
            // shown.
            InitAndDisplay(title: "Minute additionnelle",
                message: null,
                negativeText: null,
                positiveText: "Valider",
                negativeAction: null,
                positiveAction: ValidateButtonClicked,
                displayCrossToQuit: true);
        }

        #region UI

        private void InitUi()
        {
            InitToggles();
            UpdateUi();
        }

        private void InitToggles()
        {
            isAdditionalMinuteEnabledText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            penaltyPointsText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            isAdditionalMinuteEnabledText.fontSize = GetMessageFontSize();
            penaltyPointsText.fontSize = GetMessageFontSize();

            isAdditionalMinuteEnabledToggle.isOn = IsAdditionalMinuteEnabled;
            isAnyPointsPenaltyToggle.isOn = IsAnyPointsPenalty;
            // Clearing first keeps a reopened modal from stacking duplicate handlers on the same
            // toggle.
            isAdditionalMinuteEnabledToggle.onValueChanged.RemoveAllListeners();
            isAdditionalMinuteEnabledToggle.onValueChanged.AddListener(IsContestManualToggleValueChanged);
            isAnyPointsPenaltyToggle.onValueChanged.RemoveAllListeners();
            isAnyPointsPenaltyToggle.onValueChanged.AddListener(IsAnyPointsPenaltyToggleValueChanged);

            isAdditionalMinuteEnabledText.fontSize = GetMessageFontSize();
            penaltyPointsText.fontSize = GetMessageFontSize();
            penaltyPointsText.text = $"-{Math.Abs(AdditionalMinutePenaltyPoints).HandlePlural("point")} de pénalité";
        }

        #endregion

        #region Logic

        private void ValidateButtonClicked()
        {
            // With the penalty toggle off, zero points are sent instead of the constant.
            GameStartModal.ValidateAdditionalMinuteSetting(IsAdditionalMinuteEnabled, IsAnyPointsPenalty ? AdditionalMinutePenaltyPoints : 0);
        }

        private void IsContestManualToggleValueChanged(bool value)
        {
            IsAdditionalMinuteEnabled = value;
            // Turning the minute on also turns the penalty on, and turning it off clears it. Both
            // the toggle and the flag are set so they stay in step.
            isAnyPointsPenaltyToggle.isOn = IsAdditionalMinuteEnabled;
            IsAnyPointsPenalty = IsAdditionalMinuteEnabled;
            UpdateUi();
        }
        
        private void IsAnyPointsPenaltyToggleValueChanged(bool value)
        {
            IsAnyPointsPenalty = value;
            UpdateUi();
        }

        private void UpdateUi()
        {
            // Only the main flag drives interactivity, so the penalty label stays visible but is
            // greyed and locked while the minute is off.
            bool interactable = IsAdditionalMinuteEnabled;
            isAnyPointsPenaltyToggle.interactable = interactable;
            penaltyPointsText.color = interactable ? Colors.DefaultTextColor : Colors.DisabledTextColor;
        }

        #endregion
    }
}
