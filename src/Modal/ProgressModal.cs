/*
 * Shows a blocking progress dialog with a title, text, a spinning icon, an optional percent bar,
 * and an optional cancel button. The cancel button and the cross both cancel the given
 * CancellationTokenSource and run the cancel callback. As an IProgress<double>, the modal receives
 * progress fractions and applies them to the bar on the main thread. A tenacious instance ignores
 * the plain Dismiss and closes only through Dismiss(true). Display state is reported to the
 * ModalsManager.
 */
using System;
using System.Threading;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class ProgressModal : BaseModal, IProgress<double>
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI contentText;

        public Button crossToQuitButton;

        public GameObject buttonLayout;
        public LayoutElement cancelButtonLayoutElement;
        public Button cancelButton;
        public TMP_Text cancelButtonText;

        public GameObject percentProgressMainLayout;
        public Slider percentProgressSlider;
        public TextMeshProUGUI percentText;

        public Image progressImage;

        /// <summary>
        /// When true, plain Dismiss calls, including the one from the cross, leave the modal open.
        /// </summary>
        private bool IsTenacious { get; set; }
        private CancellationTokenSource CancellationTokenSource { get; set; }
        private string CancelText { get; set; }
        private Action CancelAction { get; set; }

        /// <summary>
        /// Only a cancel text makes the modal cancelable; a cancel action or token without text
        /// shows no button.
        /// </summary>
        private bool IsCancelable => CancelText != null;

        public void InitAndDisplay(string title, string text, string cancelText = null, Action cancelAction = null, CancellationTokenSource cancellationTokenSource = null,
            bool isPercentProgress = false, bool isTenacious = false, string modalId = null, bool displayCrossToQuit = false)
        {
            InitAndDisplay(false, modalId);
            InitTitle(title);
            InitText(text);
            CancelText = cancelText;
            CancelAction = cancelAction;
            CancellationTokenSource = cancellationTokenSource;
            IsTenacious = isTenacious;
            // Must come after CancelText is assigned, because IsCancelable reads it.
            InitCancelButton();
            InitCrossToQuitButton(displayCrossToQuit);
            percentProgressMainLayout.SetActive(isPercentProgress);
            // Resets the bar so a reused modal does not show the previous percentage.
            UpdatePercentProgress(0f);
            DisplayModal(true);
        }

        private void InitTitle(string title)
        {
            titleText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, true);

            UpdateTitle(title);
        }

        private void InitText(string text)
        {
            contentText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            percentText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);

            UpdateText(text);
        }

        public void InitAndDisplayTenacious(string title, string text)
        {
            // Positional arguments give a tenacious modal with no cancel button, no token and no
            // percent bar.
            InitAndDisplay(title, text, null, null, null, false, true);
        }

        public void UpdateTitle(string text)
        {
            // A null title leaves the text null instead of throwing.
            titleText.text = text?.MakeBold(TextTool.DefaultFancyFontType).InsertUnbreakableSpaces();
        }

        public void UpdateText(string text)
        {
            contentText.text = text?.MakeBold().InsertUnbreakableSpaces();
        }

        private void InitCancelButton()
        {
            buttonLayout.SetActive(IsCancelable);
            if (IsCancelable)
            {
                cancelButtonText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, true);
                cancelButtonText.text = CancelText;
                // Clearing listeners first keeps repeated inits of the same instance from stacking
                // Cancel handlers.
                cancelButton.onClick.RemoveAllListeners();
                cancelButton.onClick.AddListener(Cancel);
                cancelButtonLayoutElement.preferredHeight = 70f;
                if (PlatformTool.IsMobile)
                {
                    ButtonsModal.InitMobileButtonStyle(cancelButton, cancelButtonText, Colors.MobilePositiveDialogButtonBackgroundColor, Colors.MobilePositiveDialogButtonTextColor, true);
                }
            }
        }

        private void InitCrossToQuitButton(bool display)
        {
            crossToQuitButton.onClick.RemoveAllListeners();
            crossToQuitButton.gameObject.SetActive(display);
            if (display)
            {
                if (PlatformTool.IsMobile)
                {
                    UiTool.ApplyButtonColors(crossToQuitButton, Color.black);
                }

                crossToQuitButton.onClick.AddListener(CrossToQuitButtonClicked);
            }
        }

        private void CrossToQuitButtonClicked()
        {
            // Cancel runs first; Dismiss then respects tenacity, so a tenacious modal stays open
            // after the cross is clicked.
            Cancel();
            Dismiss();
        }

        private void UpdatePercentProgress(float progress)
        {
            // Report may be called off the main thread, so the UI update is queued there. The null
            // checks skip the update if the modal or its widgets were destroyed before it ran.
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                if (this == null || percentProgressSlider == null || percentProgressSlider.fillRect == null || percentText == null)
                {
                    return;
                }

                percentProgressSlider.value = progress;
                // The progress is multiplied by 100 for the text, so Report expects a fraction:
                // 0.25 means 25 percent.
                percentText.text = TextTool.FormatFloatToPercent(progress * 100, 1);
            });
        }

        private void Cancel()
        {
            // The token is cancelled before the callback runs, so the callback can observe the
            // cancelled state.
            CancellationTokenSource?.Cancel();
            CancelAction?.Invoke();
        }

        protected void Update()
        {
            UiTool.RotateProgressIcon(progressImage);
        }

        public override void Dismiss()
        {
            Dismiss(false);
        }

        public void Dismiss(bool includedTenacious)
        {
            if (includedTenacious || !IsTenacious)
            {
                base.Dismiss();
            }
        }

        public void Report(double value)
        {
            UpdatePercentProgress((float)value);
        }

        protected override void DisplayModal(bool display)
        {
            // Overrides the base display so the ModalsManager tracks whether a progress modal is
            // shown.
            ModalsManagerLocator.Get().SetProgressModalDisplayed(display);
        }
    }
}
