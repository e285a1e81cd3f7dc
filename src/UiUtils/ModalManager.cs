/*
 * Turns a ModalWidth preset into a pixel width and applies it to a modal. Each preset is a
 * minimum, a maximum and a fraction of the current canvas width taken from CanvasManagerLocator.
 * The fraction is applied first and the result is then clamped to the bounds, so the width follows
 * the screen but stays within the preset's range.
 */
using System;
using Game;
using Modal;
using UnityEngine;

namespace UiUtils
{
    public static class ModalManager
    {
        private static int DefaultDialogMaxWidth => 700;
        private static int DefaultMidWideDialogMaxWidth => 1000;
        private static int DefaultPrettyWideDialogMaxWidth => 1300;
        private static int DefaultWideDialogMaxWidth => Int32.MaxValue;
        private static int DefaultVeryWideDialogMaxWidth => Int32.MaxValue;
        private static int DefaultDialogMinWidth => 600;
        private static int DefaultMidWideDialogMinWidth => 900;
        private static int DefaultPrettyWideDialogMinWidth => 1200;
        private static float DefaultDialogWidthFactor => 0.4f;
        private static float DefaultMidWideDialogWidthFactor => 0.6f;
        private static float DefaultPrettyWideDialogWidthFactor => 0.6f;
        private static float DefaultWideDialogWidthFactor => 0.7f;
        private static float DefaultVeryWideDialogWidthFactor => 0.9f;
        
        public static float GetSizeByWidth(ModalWidth modalWidth = ModalWidth.NORMAL)
        {
            // WIDE and VERY_WIDE reuse the normal 600 minimum with no practical maximum.
            // FULL_SCREEN sets both bounds to Int32.MaxValue, so the clamp returns that value
            // whatever the canvas size. Any other enum value throws.
            return modalWidth switch
            {
                ModalWidth.NORMAL => GetModalWidth(DefaultDialogMinWidth, DefaultDialogMaxWidth, DefaultDialogWidthFactor),
                ModalWidth.MID_WIDE => GetModalWidth(DefaultMidWideDialogMinWidth, DefaultMidWideDialogMaxWidth, DefaultMidWideDialogWidthFactor),
                ModalWidth.PRETTY_WIDE => GetModalWidth(DefaultPrettyWideDialogMinWidth, DefaultPrettyWideDialogMaxWidth, DefaultPrettyWideDialogWidthFactor),
                ModalWidth.WIDE => GetModalWidth(DefaultDialogMinWidth, DefaultWideDialogMaxWidth, DefaultWideDialogWidthFactor),
                ModalWidth.VERY_WIDE => GetModalWidth(DefaultDialogMinWidth, DefaultVeryWideDialogMaxWidth, DefaultVeryWideDialogWidthFactor),
                ModalWidth.FULL_SCREEN => GetModalWidth(Int32.MaxValue, Int32.MaxValue, 1),
                _ => throw new ArgumentOutOfRangeException(nameof(modalWidth), modalWidth, null)
            };
        }

        public static void AdjustSizeByWidth(BaseModal modal, ModalWidth modalWidth = ModalWidth.NORMAL)
        {
            modal.UpdateModalWidth(GetSizeByWidth(modalWidth));
        }
        
        // This method calculates the appropriate width of a view based on the provided min, max, and width factor.
        private static float GetModalWidth(int dialogMinWidth, int dialogMaxWidth, float dialogWidthFactor) {
            // With a 1920-wide canvas, NORMAL gives 1920 × 0.4 = 768, clamped down to 700. A 1280
            // canvas gives 512, raised to 600.
            return Math.Clamp(CanvasManagerLocator.Get().CanvasSize.x * dialogWidthFactor, dialogMinWidth, dialogMaxWidth);
        }
    }
}
