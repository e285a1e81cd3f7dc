/*
 * On mobile, moves or enlarges an ask modal so that a chosen part stays above the soft keyboard
 * while the subclass's input field is selected. While enabled it listens for SoftKeyboardManager
 * height changes. A non-zero height, or a size update with the keyboard open, queues a coroutine
 * that applies the offset one frame later and replaces any pending one. The offset is extra bottom
 * padding on horizontalLayoutGroup, added to a cached copy of the original padding. That padding
 * is restored when the keyboard closes or the modal is disabled. Subclasses opt in by overriding
 * KeyboardInputField and MobileKeyboardPlacement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public abstract class MobileKeyboardAwareModal : AskModal
    {
        /// <summary>
        /// Each value picks what gets aligned with the keyboard top. HidePositiveButton uses the
        /// positive button's top edge and KeepPositiveButtonVisible its bottom edge.
        /// ResizeToKeepPositiveButtonVisible grows the padding until the button's bottom, plus its
        /// margin to the layout bottom, clears the keyboard. KeepModalVisible uses the main
        /// layout's bottom.
        /// </summary>
        protected enum KeyboardModalPlacement
        {
            None,
            HidePositiveButton,
            KeepPositiveButtonVisible,
            ResizeToKeepPositiveButtonVisible,
            KeepModalVisible
        }

        /// <summary>
        /// Stays null until the first offset. After that it is kept for the object's life, even
        /// across restores, so every offset is computed from the same base instead of stacking.
        /// </summary>
        private RectOffset OriginalHorizontalLayoutPadding { get; set; } = null;
        private Coroutine KeyboardOffsetCoroutine { get; set; } = null;

        protected virtual AdvancedInputFieldPlugin.AdvancedInputField KeyboardInputField => null;
        protected virtual KeyboardModalPlacement MobileKeyboardPlacement => KeyboardModalPlacement.None;
        private bool ShouldHandleMobileKeyboard =>
            Tools.PlatformTool.IsMobile
            && KeyboardInputField != null
            && MobileKeyboardPlacement != KeyboardModalPlacement.None;

        protected virtual void OnEnable()
        {
            if (!ShouldHandleMobileKeyboard)
                return;

            Tools.SoftKeyboardManager.KeyboardHeightChanged += KeyboardHeightChanged;
            // If the keyboard is already open on enable, an offset is queued at once instead of
            // waiting for the next height change.
            if (Tools.SoftKeyboardManager.KeyboardHeightUpdated
                && Tools.SoftKeyboardManager.KeyboardHeight > 0)
            {
                QueueKeyboardOffset(Tools.SoftKeyboardManager.KeyboardHeight);
            }
        }

        protected virtual void OnDisable()
        {
            if (ShouldHandleMobileKeyboard)
                Tools.SoftKeyboardManager.KeyboardHeightChanged -= KeyboardHeightChanged;

            // Cleanup runs on every platform. Both calls return early when there is nothing to
            // undo.
            StopKeyboardOffsetCoroutine();
            RestoreHorizontalLayoutPadding();
        }

        public override void OnSizeUpdated()
        {
            base.OnSizeUpdated();

            // A size update changes the layout's bounds, so the offset is recomputed, but only
            // while the field is selected.
            if (ShouldHandleMobileKeyboard
                && Tools.SoftKeyboardManager.KeyboardHeight > 0
                && KeyboardInputField.Selected)
            {
                QueueKeyboardOffset(Tools.SoftKeyboardManager.KeyboardHeight);
            }
        }

        private void KeyboardHeightChanged(float keyboardHeight)
        {
            // A height of 0 means the keyboard closed: cancel any pending offset and put back the
            // original padding.
            if (keyboardHeight == 0)
            {
                StopKeyboardOffsetCoroutine();
                RestoreHorizontalLayoutPadding();
                return;
            }

            if (KeyboardInputField.Selected)
                QueueKeyboardOffset(keyboardHeight);
        }

        private void QueueKeyboardOffset(float keyboardHeight)
        {
            StopKeyboardOffsetCoroutine();
            // Restarting the coroutine means only the latest height gets applied.
            KeyboardOffsetCoroutine = StartCoroutine(ApplyKeyboardOffsetNextFrame(keyboardHeight));
        }

        private System.Collections.IEnumerator ApplyKeyboardOffsetNextFrame(float keyboardHeight)
        {
            // Waits one frame, then clears the handle first so a later stop call does not touch a
            // finished coroutine. Activity, focus and height are checked again because they can
            // change during the wait.
            yield return null;
            KeyboardOffsetCoroutine = null;

            if (!isActiveAndEnabled || !KeyboardInputField.Selected || keyboardHeight == 0)
                yield break;

            ApplyKeyboardOffset(keyboardHeight);
        }

        private void ApplyKeyboardOffset(float keyboardHeight)
        {
            // Resets to the original padding and rebuilds before measuring. Without this, each
            // call would measure an already shifted layout and add its offset on top.
            CacheOriginalHorizontalLayoutPadding();
            horizontalLayoutGroup.padding = CopyPadding(OriginalHorizontalLayoutPadding);
            RebuildLayout();

            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransform canvasTransform = canvas != null ? canvas.transform as RectTransform : null;
            if (canvasTransform == null)
                return;

            RectTransform keyboardAlignmentTarget = GetKeyboardAlignmentTarget();

            Bounds targetBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasTransform, keyboardAlignmentTarget);
            float targetYAboveKeyboard = canvasTransform.rect.yMin + keyboardHeight;
            float targetY = MobileKeyboardPlacement == KeyboardModalPlacement.HidePositiveButton
                ? targetBounds.max.y
                : targetBounds.min.y;
            float desiredTargetY = targetYAboveKeyboard;
            if (MobileKeyboardPlacement == KeyboardModalPlacement.ResizeToKeepPositiveButtonVisible)
                desiredTargetY += GetPositiveButtonBottomMargin(canvasTransform, targetBounds);
            // The keyboard top in canvas space is the canvas bottom plus the keyboard height. For
            // example, yMin -960 with height 600 gives -360, and a button bottom at -500 then
            // needs 140. A value of 0 or less means the target is already clear, so nothing
            // changes.
            float neededOffset = desiredTargetY - targetY;

            if (neededOffset <= 0)
                return;

            if (MobileKeyboardPlacement == KeyboardModalPlacement.ResizeToKeepPositiveButtonVisible)
            {
                ResizeModalToKeepPositiveButtonVisible(canvasTransform, keyboardAlignmentTarget, desiredTargetY, neededOffset);
                return;
            }

            Bounds mainLayoutBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasTransform, mainLayoutElement.transform as RectTransform);
            // The offset is capped by the space between the main layout's top and the canvas top,
            // so the modal is not pushed past the top edge.
            float availableBottomSpace = Mathf.Max(0, canvasTransform.rect.yMax - mainLayoutBounds.max.y);
            float actualOffset = Mathf.Min(neededOffset, availableBottomSpace);

            RectOffset movedPadding = CopyPadding(OriginalHorizontalLayoutPadding);
            // Padding grows by twice the offset, rounded up; for example, an offset of 140 becomes
            // 280.
            movedPadding.bottom += Mathf.CeilToInt(actualOffset * 2f);
            horizontalLayoutGroup.padding = movedPadding;
            RebuildLayout();
        }

        private void ResizeModalToKeepPositiveButtonVisible(
            RectTransform canvasTransform,
            RectTransform targetTransform,
            float targetYAboveKeyboard,
            float neededOffset)
        {
            // Starts with the full needed offset as padding. Each of up to three passes rebuilds,
            // measures the target again and adds whatever gap remains, rounded up. After the third
            // pass it stops even if the target is still low.
            int growthAmount = Mathf.CeilToInt(neededOffset);

            for (int attempt = 0; attempt < 3; attempt++)
            {
                RectOffset movedPadding = CopyPadding(OriginalHorizontalLayoutPadding);
                movedPadding.bottom += growthAmount;
                horizontalLayoutGroup.padding = movedPadding;
                RebuildLayout();

                Bounds targetBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasTransform, targetTransform);
                float stillNeededOffset = targetYAboveKeyboard - targetBounds.min.y;
                if (stillNeededOffset <= 0)
                    return;

                growthAmount += Mathf.CeilToInt(stillNeededOffset);
            }
        }

        private float GetPositiveButtonBottomMargin(RectTransform canvasTransform, Bounds positiveButtonBounds)
        {
            Bounds mainLayoutBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(canvasTransform, mainLayoutElement.transform as RectTransform);
            // The distance from the button's bottom to the main layout's bottom, floored at 0.
            // Adding it to the target keeps that same space visible below the button.
            return Mathf.Max(0, positiveButtonBounds.min.y - mainLayoutBounds.min.y);
        }

        private RectTransform GetKeyboardAlignmentTarget()
        {
            return (MobileKeyboardPlacement == KeyboardModalPlacement.KeepModalVisible
                    ? mainLayoutElement.transform
                    : positiveButton.transform) as RectTransform;
        }

        private void CacheOriginalHorizontalLayoutPadding()
        {
            // `??=` keeps only the first snapshot, taken before any keyboard padding was applied.
            OriginalHorizontalLayoutPadding ??= CopyPadding(horizontalLayoutGroup.padding);
        }

        private void RestoreHorizontalLayoutPadding()
        {
            if (OriginalHorizontalLayoutPadding == null)
                return;

            horizontalLayoutGroup.padding = CopyPadding(OriginalHorizontalLayoutPadding);
            RebuildLayout();
        }

        private void StopKeyboardOffsetCoroutine()
        {
            if (KeyboardOffsetCoroutine == null)
                return;

            StopCoroutine(KeyboardOffsetCoroutine);
            KeyboardOffsetCoroutine = null;
        }

        private void RebuildLayout()
        {
            // When inactive, the padding is still assigned but the layout is not rebuilt.
            if (!isActiveAndEnabled)
                return;

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
            Canvas.ForceUpdateCanvases();
        }

        private static RectOffset CopyPadding(RectOffset padding)
        {
            // RectOffset is a reference type, so the copy keeps the later `bottom +=` edits from
            // changing the cached original.
            return new RectOffset(padding.left, padding.right, padding.top, padding.bottom);
        }
    }
}
