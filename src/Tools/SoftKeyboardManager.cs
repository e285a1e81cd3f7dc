/*
 * Reports the native soft keyboard's height in the units of the canvas this component sits on.
 * Awake subscribes to NativeKeyboardManager and OnDestroy unsubscribes. Each change updates the
 * static height and flag shared by all readers and raises KeyboardHeightChanged.
 */
using System;
using AdvancedInputFieldPlugin;
using UnityEngine;

namespace Tools
{
    public class SoftKeyboardManager: MonoBehaviour
    {
        private Canvas Canvas { get; set; }

        public static event Action<float> KeyboardHeightChanged;
        
        public static float KeyboardHeight { get; private set; }
        /// <summary>
        /// Set true on every height change; readers can reset it to false to detect the next one.
        /// </summary>
        public static bool KeyboardHeightUpdated { get; set; }

        private void Awake()
        {
            // Needs a Canvas on the same GameObject; its scaleFactor converts pixel heights.
            Canvas = GetComponent<Canvas>();

            NativeKeyboardManager.AddKeyboardHeightChangedListener(KeyboardHeightChangedListener);
        }

        private void OnDestroy()
        {
            NativeKeyboardManager.RemoveKeyboardHeightChangedListener(KeyboardHeightChangedListener);
        }

        private void KeyboardHeightChangedListener(int keyboardHeight)
        {
            KeyboardHeightUpdated = true;
            // Turns pixels into canvas units: 800 at a scaleFactor of 2 gives 400.
            KeyboardHeight = keyboardHeight / Canvas.scaleFactor;
            KeyboardHeightChanged?.Invoke(KeyboardHeight);
        }
    }
}
