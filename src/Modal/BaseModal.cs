/*
 * Base for modal panels. It holds the root object whose active state is the modal's visibility,
 * picks a normal or wide width, aligns the panel left, centre, right or top, and applies mobile
 * styling. Subclasses call the protected InitAndDisplay before showing the modal. That call, and
 * every later size update, resizes through ModalManager and then applies any MobileFullScreenModal
 * cached from the same object in Awake.
 */
using System;
using UnityEngine;
using Managers;
using Tools;
using UiUtils;

namespace Modal
{
    public class BaseModal : MonoBehaviour
    {
        public GameObject modal;
        private bool IsWide { get; set; }
        public string ModalId { get; private set; }
        protected virtual UiUtils.ModalWidth ModalWidth => IsWide ? UiUtils.ModalWidth.WIDE : UiUtils.ModalWidth.NORMAL;
        /// <summary>
        /// activeInHierarchy is false when any parent is inactive, not only when the modal itself
        /// is hidden.
        /// </summary>
        public bool IsDisplayed => modal.activeInHierarchy;
        public UnityEngine.UI.LayoutElement mainLayoutElement;
        public UnityEngine.UI.HorizontalLayoutGroup horizontalLayoutGroup;

        private void Awake()
        {
            MobileFullScreenModal = GetComponent<MobileFullScreenModal>();
        }

        protected void InitAndDisplay(bool isWide = false, string modalId = null, UiUtils.LeftOrRight displayToTheLeftOrRight = UiUtils.LeftOrRight.Default)
        {
            IsWide = isWide;
            ModalId = modalId;

            ApplyPosition(displayToTheLeftOrRight);
            TryInitMobileStyle();
            AdjustSize();
        }

        private void TryInitMobileStyle()
        {
            if (!PlatformTool.IsMobile)
            {
                return;
            }
            
            InitMobileStyle();
        }

        private void InitMobileStyle()
        {
            UiUtils.MobileRoundedBackgroundStyle.ApplyMobileRoundedBackgroundStyle(mainLayoutElement.GetComponent<UnityEngine.UI.Image>(),
                Colors.MobileDialogBackgroundColor, pixelsPerUnitMultiplier: 3f);
        }

        private void ApplyPosition(UiUtils.LeftOrRight displayToTheLeftOrRight)
        {
            // Left, Default, Right and Top map to middle-left, middle-centre, middle-right and
            // upper-centre; any other value throws.
            horizontalLayoutGroup.childAlignment = displayToTheLeftOrRight switch
            {
                UiUtils.LeftOrRight.Left => TextAnchor.MiddleLeft,
                UiUtils.LeftOrRight.Default => TextAnchor.MiddleCenter,
                UiUtils.LeftOrRight.Right => TextAnchor.MiddleRight,
                UiUtils.LeftOrRight.Top => TextAnchor.UpperCenter,
                _ => throw new ArgumentOutOfRangeException(nameof(displayToTheLeftOrRight), displayToTheLeftOrRight, null)
            };
        }

        protected virtual void DisplayModal(bool display)
        {
            modal.SetActive(display);
        }

        public virtual void Dismiss()
        {
            DisplayModal(false);
        }

        protected virtual void AdjustSize()
        {
            // When the full-screen component is present, its adjustment runs after the width-based
            // resize.
            ModalManager.AdjustSizeByWidth(this, ModalWidth);

            if (MobileFullScreenModal != null)
            {
                MobileFullScreenModal.Apply();
            }
        }

        private MobileFullScreenModal MobileFullScreenModal { get; set; }

        public virtual void OnSizeUpdated()
        {
            AdjustSize();
        }

        public void UpdateModalWidth(float width)
        {
            mainLayoutElement.preferredWidth = width;
        }

        /// <summary>
        /// Fixed at 26 and shared by subclasses for message and label text.
        /// </summary>
        public static float GetMessageFontSize()
        {
            return 26f;
        }
    }
}
