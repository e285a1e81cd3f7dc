/*
 * Keeps a ScrollRect and its vertical Scrollbar in sync both ways and holds the scroll position
 * within 0..1, zeroing velocity at either end. OnEnable registers listeners that OnDisable
 * removes. Scrollbar changes drive the scroll rect, scroll rect changes update the scrollbar
 * without notification, and LateUpdate reclamps every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class ScrollRectScrollbarBinder: MonoBehaviour
    {
        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private Scrollbar verticalScrollbar;

        private const float ScrollBoundsEpsilon = 0.0001f;

        /// <summary>
        /// Set while a scrollbar value is being applied, so the scroll rect's resulting change
        /// event does not write back into the scrollbar.
        /// </summary>
        private bool IsApplyingFromScrollbar { get; set; }

        private void OnEnable()
        {
            if (scrollRect == null || verticalScrollbar == null)
            {
                return;
            }

            scrollRect.verticalScrollbar = verticalScrollbar;

            // Removing before adding keeps each listener registered once, however many times the
            // component is enabled.
            verticalScrollbar.onValueChanged.RemoveListener(OnScrollbarValueChanged);
            scrollRect.onValueChanged.RemoveListener(OnScrollRectValueChanged);

            verticalScrollbar.onValueChanged.AddListener(OnScrollbarValueChanged);
            scrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);

            // SetValueWithoutNotify aligns the scrollbar without firing OnScrollbarValueChanged.
            verticalScrollbar.SetValueWithoutNotify(scrollRect.verticalNormalizedPosition);
            ClampAndStopAtBounds();
        }

        private void OnDisable()
        {
            if (verticalScrollbar != null)
            {
                verticalScrollbar.onValueChanged.RemoveListener(OnScrollbarValueChanged);
            }

            if (scrollRect != null)
            {
                scrollRect.onValueChanged.RemoveListener(OnScrollRectValueChanged);
            }
        }

        private void OnScrollbarValueChanged(float value)
        {
            if (scrollRect == null)
            {
                return;
            }

            IsApplyingFromScrollbar = true;
            // The incoming value is clamped, and ClampAndStopAtBounds runs while the flag is still
            // set.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(value);
            ClampAndStopAtBounds();
            IsApplyingFromScrollbar = false;
        }

        private void OnScrollRectValueChanged(Vector2 _)
        {
            if (scrollRect == null || verticalScrollbar == null || IsApplyingFromScrollbar)
            {
                return;
            }

            ClampAndStopAtBounds();
            verticalScrollbar.SetValueWithoutNotify(scrollRect.verticalNormalizedPosition);
        }

        private void LateUpdate()
        {
            if (scrollRect == null)
            {
                return;
            }

            ClampAndStopAtBounds();
        }

        private void ClampAndStopAtBounds()
        {
            var normalizedPosition = scrollRect.verticalNormalizedPosition;
            var clampedNormalizedPosition = Mathf.Clamp01(normalizedPosition);

            if (!Mathf.Approximately(normalizedPosition, clampedNormalizedPosition))
            {
                scrollRect.verticalNormalizedPosition = clampedNormalizedPosition;
            }

            var velocity = scrollRect.velocity;

            // Within ScrollBoundsEpsilon of 1 a positive vertical velocity is zeroed, and within
            // it of 0 a negative one; the velocity is written back on every call.
            if (clampedNormalizedPosition >= 1 - ScrollBoundsEpsilon && velocity.y > 0)
            {
                velocity.y = 0;
            }
            else if (clampedNormalizedPosition <= ScrollBoundsEpsilon && velocity.y < 0)
            {
                velocity.y = 0;
            }

            scrollRect.velocity = velocity;
        }
    }
}
