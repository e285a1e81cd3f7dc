/*
 * Drives one action button that shows a base label, an optional secondary left text and an
 * optional icon. Init must run first: it sets fonts and sizes, stores the base label and replaces
 * the click listener. Later calls swap the label for a timer or a custom title, recolor the
 * background by platform, and bring the base label back through ResetActionText. Text and icon
 * colors come from button.interactable, and leftText and iconImage may be unassigned, so every use
 * of them is guarded.
 */
using System;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class ActionButton : MonoBehaviour
    {
        public Button button;
        public Image iconImage;
        public TMP_Text actionText;
        public TMP_Text leftText;

        /// <summary>
        /// The label written back by Init, ResetTimer and ResetActionText after a timer or a custom
        /// title has replaced it.
        /// </summary>
        private string BaseAction { get; set; }

        /// <summary>
        /// Steps run in this order: fonts and sizes first, then the left text is shown or hidden,
        /// then BaseAction is written and colored from the current interactable state. Clearing the
        /// listeners means a second Init call does not stack click handlers.
        /// </summary>
        public void Init(string baseAction, Action clickAction, bool displayLeftText = false, bool isBold = true)
        {
            BaseAction = baseAction;
            InitActionText(isBold);
            InitLeftText(displayLeftText);
            ResetActionText();
            InitClickAction(clickAction);
        }

        /// <summary>
        /// On mobile the background ignores enable: the play button gets BoardDoubleWordTileColor
        /// and the others get MobileActionButtonsBackgroundColor. On desktop, disabled gives
        /// BaseButtonColor and enabled gives HighlightPaleYellowColor. Interactable is set first
        /// because UpdateIconAndTextColor reads it.
        /// </summary>
        public void SetEnabled(bool enable, bool isPlayButton = false)
        {
            button.interactable = enable;
            ApplyBackgroundColor(GetEnabledBackgroundColor(enable, isPlayButton));
            UpdateIconAndTextColor();
        }

        public void UpdateButton(string title, Color textColor, Color backgroundColor)
        {
            SetActionTextAndColor(title, textColor);
            ApplyBackgroundColor(backgroundColor);
        }

        /// <summary>
        /// On mobile the countdown goes into leftText at size 22 and the base label stays; on
        /// desktop it replaces the action text itself.
        /// </summary>
        public void SetTimer(string text, Color textColor)
        {
            if (PlatformTool.IsMobile)
            {
                SetMobileTimer(text, textColor);
                return;
            }

            SetDesktopTimer(text, textColor);
        }

        /// <summary>
        /// Both platforms get the base label back; only mobile also hides leftText and restores
        /// size 26, since only SetMobileTimer changed them.
        /// </summary>
        public void ResetTimer()
        {
            ResetActionText();

            if (!PlatformTool.IsMobile)
            {
                return;
            }

            HideLeftText();
            UseDefaultFontSize();
        }

        public void SetText(string text)
        {
            actionText.text = text;
        }
        
        public void SetLeftNum(int leftNum)
        {
            SetLeftText(leftNum.ToString());
        }

        private static float ActionButtonsFontSize => 26f;

        public bool IsButtonEnabled => button.interactable;

        /// <summary>
        /// Loads the sprite from a Resources path; the call is ignored when no icon image is
        /// assigned.
        /// </summary>
        public void SetIcon(string imageFilename)
        {
            if (!HasIcon) return;

            iconImage.sprite = Resources.Load<Sprite>(imageFilename);
        }

        public void SetActive(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        private void InitActionText(bool isBold)
        {
            actionText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, isBold);
            UseDefaultFontSize(actionText);
        }

        private void InitLeftText(bool displayLeftText)
        {
            if (!HasLeftText)
            {
                return;
            }

            leftText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, false);
            UseDefaultFontSize(leftText);
            leftText.gameObject.SetActive(displayLeftText);
        }

        private void InitClickAction(Action clickAction)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => clickAction());
        }

        private static Color GetEnabledBackgroundColor(bool enable, bool isPlayButton)
        {
            if (PlatformTool.IsMobile)
            {
                return isPlayButton
                    ? Colors.BoardDoubleWordTileColor
                    : Colors.MobileActionButtonsBackgroundColor;
            }

            return !enable
                ? Colors.BaseButtonColor
                : Colors.HighlightPaleYellowColor;
        }

        private void ApplyBackgroundColor(Color color)
        {
            UiTool.ApplyButtonColors(button, color);
        }

        private void SetMobileTimer(string text, Color textColor)
        {
            SetLeftText(text, textColor);
            UseTinyFontSize();
        }

        private void SetDesktopTimer(string text, Color textColor)
        {
            SetActionTextAndColor(text, textColor);
        }

        private void SetActionTextAndColor(string text, Color textColor)
        {
            SetText(text);
            SetActionTextColor(textColor);
        }

        private void ResetActionText()
        {
            SetText(BaseAction);
            
            UpdateIconAndTextColor();
        }
        
        /// <summary>
        /// The disabled or enabled color is chosen from button.interactable and shared by the
        /// action text, the left text and the icon.
        /// </summary>
        private void UpdateIconAndTextColor()
        {
            var color = IsButtonEnabled ? Colors.DefaultTextColor : Colors.DisabledTextColor;
            
            SetActionTextColor(color);

            if (HasLeftText)
            {
                leftText.color = color;
            }

            if (HasIcon)
            {
                iconImage.color = color;
            }
        }

        private void SetActionTextColor(Color textColor)
        {
            actionText.color = textColor;
        }

        /// <summary>
        /// Every call makes leftText visible; its color is left unchanged when none is passed, as
        /// in SetLeftNum.
        /// </summary>
        private void SetLeftText(string text, Color? color = null)
        {
            if (!HasLeftText)
            {
                return;
            }

            leftText.gameObject.SetActive(true);
            leftText.text = text;

            if (color != null)
            {
                leftText.color = (Color)color;
            }
        }

        private void HideLeftText()
        {
            if (HasLeftText)
            {
                leftText.gameObject.SetActive(false);
            }
        }

        private void UseTinyFontSize()
        {
            SetFontSize(22f);
        }

        private void UseDefaultFontSize()
        {
            SetFontSize(ActionButtonsFontSize);
        }

        private static void UseDefaultFontSize(TMP_Text text)
        {
            text.fontSize = ActionButtonsFontSize;
        }

        /// <summary>
        /// The action text and the left text always share one size: 26 by default, 22 for a mobile
        /// timer.
        /// </summary>
        private void SetFontSize(float fontSize)
        {
            actionText.fontSize = fontSize;
            
            if (HasLeftText)
            {
                leftText.fontSize = fontSize;
            }
        }

        /// <summary>
        /// leftText and iconImage are optional references; these checks guard each use.
        /// </summary>
        private bool HasLeftText => leftText != null;

        private bool HasIcon => iconImage != null;
    }
}
