/*
 * Sets the canvas scale from the display's shorter side relative to 1080 px. That ratio is
 * multiplied by a small-or-large screen modifier and the user preference, then rounded to eighths.
 * Apply runs on Awake, when the user setting changes, and whenever Update sees the system
 * resolution change. A scale change starts a coroutine that waits one frame and then raises
 * OnScaleFactorChanged with the canvas's applied factor; a newer change restarts the wait, so only
 * the latest factor is reported.
 */
using System;
using System.Collections;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public sealed class GlobalUiScaler : MonoBehaviour
    {
        [SerializeField] private CanvasScaler canvasScaler;

        [SerializeField] private Canvas canvas;

        private int   LastSystemW { get; set; }
        private int   LastSystemH { get; set; }
        private float LastScaleFactor { get; set; }
        private float LastNotifiedCanvasScaleFactor { get; set; }
        private Coroutine PendingScaleFactorNotification { get; set; }
        /// <summary>
        /// Subscribers receive the canvas's applied scale factor, not the raw computed one.
        /// </summary>
        public static event Action<float> OnScaleFactorChanged;

        private const float ReferenceShortSidePx = 1080f;
        private const float TinyScreenScaleModifier = 1.6f;
        private const float BigScreenScaleModifier = 0.8f;

        public static float UserScaleFactor
        {
            // Stored through PlayerPrefsTool and defaulting to 1 when unset; it multiplies the
            // device modifier.
            get => PlayerPrefsTool.GetFloat("user_scale_factor", 1f);
            private set => PlayerPrefsTool.SetFloat("user_scale_factor", value);
        }

        public void SetUserScaleFactor(float userScaleFactor)
        {
            UserScaleFactor = userScaleFactor;
            Apply();
        }

        private void Awake()
        {
            Apply();
        }

        private void Update()
        {
            if (Display.main.systemWidth != LastSystemW ||
                Display.main.systemHeight != LastSystemH)
            {
                Apply();
            }
        }

        private void Apply()
        {
            LastSystemW = Display.main.systemWidth;
            LastSystemH = Display.main.systemHeight;
            // Example: a tiny screen at 1440 by 2560 with user scale 1 gives 1440 / 1080 × 1.6 ≈
            // 2.133, which is quantized to 2.125.
            float rawScaleFactor = Mathf.Min(LastSystemW, LastSystemH)
                                   / ReferenceShortSidePx
                                   * ScreenScaleModifier;
            // Keep app layouts stable across OS display-size drivers, which often
            // report very close but not exactly equal physical resolutions.
            float scaleFactor = QuantizeScaleFactor(rawScaleFactor);
            // LastScaleFactor starts at 0, so the first Apply counts as a change and queues a
            // notification.
            bool scaleFactorChanged = !Mathf.Approximately(scaleFactor, LastScaleFactor);

            LastScaleFactor = scaleFactor;
            canvasScaler.scaleFactor = scaleFactor;
            if (scaleFactorChanged)
            {
                QueueScaleFactorChangedNotification();
            }
        }

        private static float ScreenScaleModifier
        {
            get
            {
                return (DeviceTool.IsTinyScreen
                           ? TinyScreenScaleModifier
                           : BigScreenScaleModifier) * UserScaleFactor;
            }
        }

        /// <summary>
        /// Rounds to the nearest 1/stepsPerUnit. For example, 1.6 × 8 = 12.8 rounds to 13, which
        /// gives 1.625.
        /// </summary>
        private static float QuantizeScaleFactor(float scaleFactor, int stepsPerUnit = 8)
        {
            return Mathf.Round(scaleFactor * stepsPerUnit) / stepsPerUnit;
        }

        private void QueueScaleFactorChangedNotification()
        {
            // Restarting the coroutine leaves at most one pending notification.
            if (PendingScaleFactorNotification != null)
            {
                StopCoroutine(PendingScaleFactorNotification);
            }

            PendingScaleFactorNotification = StartCoroutine(NotifyScaleFactorChangedWhenCanvasApplied());
        }

        private IEnumerator NotifyScaleFactorChangedWhenCanvasApplied()
        {
            // CanvasScaler applies its new scale during the Canvas/UI update pass.
            // Wait one frame so views recompute pixel sizes with that scale, not the old one.
            yield return null;
            PendingScaleFactorNotification = null;

            float appliedScaleFactor = canvas.scaleFactor;
            // Notifies only when the applied factor differs from the last one reported; that value
            // starts at 0.
            if (Mathf.Approximately(appliedScaleFactor, LastNotifiedCanvasScaleFactor))
            {
                yield break;
            }

            LastNotifiedCanvasScaleFactor = appliedScaleFactor;
            OnScaleFactorChanged?.Invoke(appliedScaleFactor);
        }

        private void OnDestroy()
        {
            if (PendingScaleFactorNotification != null)
            {
                StopCoroutine(PendingScaleFactorNotification);
            }
        }
    }
}
