/*
 * Core dialog with a title bar, a scroll-clamped message, an optional close cross and up to two
 * buttons. The InitAndDisplay overloads all lead into the full version. That version positions and
 * sizes the modal through BaseModal, fills the texts, and wraps each action so it can dismiss
 * afterwards. It then arranges the buttons vertically on mobile and horizontally elsewhere,
 * measures the scroll clamp and finally shows the modal. Dismiss both hides the modal and pops it
 * from ModalsManager. KeyPressed maps keyboard input to the same paths as the buttons.
 */
using System;
using Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UiUtils;
using Managers;

namespace Modal
{
    public class ButtonsModal : BaseModal
    {
        public GameObject topBarLayout;
        public TextMeshProUGUI titleText;
        public UiUtils.ScrollClamp scrollClamp;
        public TextMeshProUGUI contentText;
        public Button crossToQuitButton;
        public RectTransform buttonsLayoutTransform;
        public Button negativeButton;
        public Button positiveButton;
        public TextMeshProUGUI negativeButtonText;
        public TextMeshProUGUI positiveButtonText;
        private Action PositiveAction { get; set; }
        private Action NegativeAction { get; set; }
        /// <summary>
        /// Also used as the base height of the area outside the scroll clamp, not only for the
        /// button rows.
        /// </summary>
        public const int ButtonsHeight = 70;
        public const int ModalInsidePadding = 15;
        private const int BUTTONS_SPACING = 10;

        /// <summary>
        /// Shows a single "OK" button. A null okAction still dismisses when dismissOnButtonClicked
        /// is true.
        /// </summary>
        public void InitAndDisplay(string title, string message, Action okAction = null,
            bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            InitAndDisplay(title, message, "OK", okAction,
                dismissOnButtonClicked: dismissOnButtonClicked, displayCrossToQuit: displayCrossToQuit, isWide: isWide, modalId: modalId);
        }

        public void InitAndDisplay(string title, string message, string positiveText, Action positiveAction,
            bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            // Passing null as the negative text hides the negative button.
            InitAndDisplay(title, message, null, positiveText, null, positiveAction,
                dismissOnButtonClicked: dismissOnButtonClicked, displayCrossToQuit: displayCrossToQuit, isWide: isWide, modalId: modalId);
        }

        public void InitAndDisplay(string title, string message, string negativeText, string positiveText, Action negativeAction, Action positiveAction,
            bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null, UiUtils.LeftOrRight displayToTheLeftOrRight = UiUtils.LeftOrRight.Default)
        {
            // Width and position are set first because the scroll-clamp measurement below reads
            // the modal width.
            InitAndDisplay(isWide, modalId, displayToTheLeftOrRight);
            InitTitle(title);
            // A null title hides the whole top bar, not just the text.
            topBarLayout.SetActive(title != null);
            InitContentText(message);
            InitCrossToQuitButton(displayCrossToQuit);

            // Both actions are wrapped even when null, so PositiveAction and NegativeAction are
            // never null after this point.
            PositiveAction = BuildAction(positiveAction, dismissOnButtonClicked);
            NegativeAction = BuildAction(negativeAction, dismissOnButtonClicked);

            InitButton(negativeButton, negativeButtonText, negativeText, NegativeAction);
            InitButton(positiveButton, positiveButtonText, positiveText, PositiveAction);
            TryInitButtonsLayout();
            InitMobileButtonsStyle();
            InitCloseButton(displayCrossToQuit);
            // Measured after the buttons and message are set, since its heights count the visible
            // buttons and the text.
            InitScrollClamp();
            DisplayModal(true);
        }

        private void InitCrossToQuitButton(bool displayCrossToQuit)
        {
            crossToQuitButton.gameObject.SetActive(displayCrossToQuit);

            if (PlatformTool.IsMobile)
            {
                crossToQuitButton.ApplyMobileWhiteButtonColor();
            }
        }

        private void TryInitButtonsLayout()
        {
            // Unity's implicit bool check makes a missing or destroyed transform skip the whole
            // layout step.
            if (buttonsLayoutTransform)
            {
                bool useVerticalLayout = PlatformTool.IsMobile;
                EnsureButtonsLayoutGroup(useVerticalLayout);

                // In both branches the negative button ends up as the first child and the positive
                // as the last. The negative button therefore sits on top on mobile and on the left
                // elsewhere.
                if (useVerticalLayout)
                {
                    if (positiveButton != null)
                    {
                        positiveButton.transform.SetAsLastSibling();
                    }

                    if (negativeButton != null)
                    {
                        negativeButton.transform.SetAsFirstSibling();
                    }
                }
                else
                {
                    if (negativeButton != null)
                    {
                        negativeButton.transform.SetAsFirstSibling();
                    }

                    if (positiveButton != null)
                    {
                        positiveButton.transform.SetAsLastSibling();
                    }
                }
            }
        }

        private void InitMobileButtonsStyle()
        {
            if (!PlatformTool.IsMobile)
            {
                return;
            }

            InitMobileButtonStyle(negativeButton, negativeButtonText, Colors.MobileNeutralDialogButtonBackgroundColor, Colors.DefaultTextColor, false);
            InitMobileButtonStyle(positiveButton, positiveButtonText, Colors.MobilePositiveDialogButtonBackgroundColor, Colors.MobilePositiveDialogButtonTextColor, true);
        }

        /// <summary>
        /// Public and static so other modals can style their own buttons the same way. A missing
        /// button or text is ignored.
        /// </summary>
        public static void InitMobileButtonStyle(Button button, TMP_Text buttonText, Color backgroundColor, Color textColor, bool isBold)
        {
            if (button == null || buttonText == null)
            {
                return;
            }

            buttonText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, isBold, false);
            buttonText.color = textColor;
            UiUtils.MobileRoundedBackgroundStyle.ApplyMobileRoundedBackgroundStyle(button,
                backgroundColor, pixelsPerUnitMultiplier: 3f);
        }

        private void EnsureButtonsLayoutGroup(bool useVerticalLayout)
        {
            HorizontalOrVerticalLayoutGroup currentLayoutGroup = buttonsLayoutTransform.GetComponent<HorizontalOrVerticalLayoutGroup>();
            // For example, on mobile an existing HorizontalLayoutGroup fails this check. Its
            // settings are copied, it is removed, and a new VerticalLayoutGroup receives them.
            bool hasRequestedLayoutGroup = useVerticalLayout
                ? currentLayoutGroup is VerticalLayoutGroup
                : currentLayoutGroup is HorizontalLayoutGroup;

            if (hasRequestedLayoutGroup)
            {
                return;
            }

            // Settings are captured before the old component is destroyed so its configuration can
            // be applied to the replacement.
            UiUtils.ButtonsLayoutSettings currentSettings = UiUtils.ButtonsLayoutSettings.From(currentLayoutGroup);
            if (currentLayoutGroup != null)
            {
                // DestroyImmediate removes the old group before AddComponent runs; Destroy would
                // remove it only at the end of the frame.
                DestroyImmediate(currentLayoutGroup);
            }

            HorizontalOrVerticalLayoutGroup newLayoutGroup = useVerticalLayout
                ? buttonsLayoutTransform.gameObject.AddComponent<VerticalLayoutGroup>()
                : buttonsLayoutTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
            currentSettings.ApplyTo(newLayoutGroup);
        }

        private Action BuildAction(Action action, bool dismissOnButtonClick)
        {
            // The caller's action runs before dismissal, so it still sees the modal as displayed.
            return () =>
            {
                action?.Invoke();
                if (dismissOnButtonClick)
                {
                    Dismiss();
                }
            };
        }

        private void InitScrollClamp()
        {
            if (scrollClamp != null)
            {
                scrollClamp.RecomputeNow(GetScrollableContentHeight(), GetOutsideScrollClampHeight());
            }
        }

        protected void RefreshScrollClamp()
        {
            InitScrollClamp();
        }

        public override void OnSizeUpdated()
        {
            base.OnSizeUpdated();
            TryInitButtonsLayout();
            RefreshScrollClamp();
        }

        protected virtual float GetOutsideScrollClampHeight()
        {
            // On mobile with a title and two buttons: 70 + 65 + (20 + 2×70 + 10) = 305. On desktop
            // the buttons part is 20 + 70, giving 225.
            int titleHeight = titleText != null && titleText.gameObject.activeInHierarchy ? 65 : 0;
            int activeButtonsNumber = GetActiveButtonsNumber();
            int buttonsLayoutHeight =
                activeButtonsNumber > 0
                    ? 20 + GetButtonsLayoutHeight(activeButtonsNumber)
                    : 0;
            return ButtonsHeight + titleHeight + buttonsLayoutHeight;
        }

        private int GetActiveButtonsNumber()
        {
            int activeButtonsNumber = 0;
            if (negativeButton != null && negativeButton.gameObject.activeInHierarchy)
            {
                activeButtonsNumber++;
            }
            if (positiveButton != null && positiveButton.gameObject.activeInHierarchy)
            {
                activeButtonsNumber++;
            }

            return activeButtonsNumber;
        }

        private static int GetButtonsLayoutHeight(int activeButtonsNumber)
        {
            if (!PlatformTool.IsMobile)
            {
                return ButtonsHeight;
            }

            // Mobile stacks the buttons, so their heights add up with one spacing between each
            // pair: one button is 70, two buttons are 150.
            return (activeButtonsNumber * ButtonsHeight) + Math.Max(0, activeButtonsNumber - 1) * BUTTONS_SPACING;
        }

        protected virtual float GetScrollableContentHeight()
        {
            if (contentText != null)
            {
                const int paddingSize = 27;
                // The text is measured at the modal width less 27 on each side, and 4 is added to
                // the measured height.
                float width = ModalManager.GetSizeByWidth(ModalWidth) - (2 * paddingSize);
                return contentText.GetTextHeight(width) + 4;
            }

            return 0;
        }

        protected void UpdateTitle(string title)
        {
            titleText.text = title;
        }

        private void InitTitle(string title)
        {
            if (titleText != null)
            {
                titleText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, true, false);
                titleText.fontSize = GetTitleFontSize();
                UpdateTitle(title);
            }
        }

        private void InitContentText(string message)
        {
            if (contentText != null)
            {
                // A null message hides the content text, and UpdateMessage then sets its text to
                // null.
                contentText.gameObject.SetActive(message != null);
                contentText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
                contentText.fontSize = GetMessageFontSize();
                UpdateMessage(message);
            }
        }

        public static float GetTitleFontSize()
        {
            return 26f;
        }

        private static void InitButton(Button button, TextMeshProUGUI buttonText, string text, Action action)
        {
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                // A button is shown only when it has text, and its listener is attached only then.
                // Clearing first avoids stacking handlers across repeated displays.
                button.gameObject.SetActive(text != null);
                buttonText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, true, false);
                buttonText.text = text;
                if (text != null)
                {
                    button.onClick.AddListener(() =>
                    {
                        // This is the wrapper built by BuildAction, so it is never null here.
                        action();
                    });
                }
            }
        }

        private void InitCloseButton(bool display)
        {
            // Cleared each time so repeated displays do not stack CrossButtonClicked.
            crossToQuitButton.onClick.RemoveAllListeners();
            crossToQuitButton.gameObject.SetActive(display);
            if (display)
            {
                if (PlatformTool.IsMobile)
                {
                    crossToQuitButton.ApplyButtonColors(Color.black, null, true);
                }

                crossToQuitButton.onClick.AddListener(CrossButtonClicked);
            }
        }

        /// <summary>
        /// Public, so the Enter key and outside callers can use it too. It does nothing before the
        /// first InitAndDisplay.
        /// </summary>
        public void PositiveButtonClicked()
        {
            PositiveAction?.Invoke();
        }

        public void NegativeButtonClicked()
        {
            NegativeAction?.Invoke();
        }

        /// <summary>
        /// Overridable so subclasses can run their own logic on close; the default just dismisses.
        /// </summary>
        protected virtual void CrossButtonClicked()
        {
            Dismiss();
        }

        public override void Dismiss()
        {
            base.Dismiss();
            // Unlike BaseModal.Dismiss, this also pops the modal from ModalsManager.
            ModalsManager.PopModal(this);
        }

        public void UpdateMessage(string newMessage)
        {
            // The text height changes with the message, so the scroll clamp is recomputed right
            // after.
            contentText.text = newMessage != null ? newMessage.MakeBold().InsertUnbreakableSpaces() : null;
            RefreshScrollClamp();
        }

        public void KeyPressed(KeyPressedType keyType)
        {
            switch (keyType)
            {
                case KeyPressedType.Enter:
                    EnterKeyPressed();
                    break;
                case KeyPressedType.Back:
                    BackKeyPressed();
                    break;
                case KeyPressedType.Space:
                    SpaceKeyPressed();
                    break;
                case KeyPressedType.InterrogationPoint:
                    InterrogationPointEntered();
                    break;
                default:
                    // Any key type without a case throws.
                    throw new ArgumentOutOfRangeException(nameof(keyType), keyType, null);
            }
        }

        protected virtual void BackKeyPressed()
        {
            // Back closes the modal only when the cross is visible, so modals without a cross
            // ignore it.
            if (crossToQuitButton.gameObject.activeInHierarchy)
                Dismiss();
        }

        protected virtual void EnterKeyPressed()
        {
            // Enter follows the positive button's interactable flag and behaves like a click,
            // including any dismissal.
            if (positiveButton.interactable)
            {
                PositiveButtonClicked();
            }
        }

        /// <summary>
        /// Empty hooks for subclasses that react to the space key or a question mark.
        /// </summary>
        public virtual void SpaceKeyPressed()
        {
        }

        public virtual void InterrogationPointEntered()
        {
        }
    }
}
