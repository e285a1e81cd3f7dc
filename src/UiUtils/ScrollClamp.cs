/*
 * Sizes a scroll area to its content, capped at the window height left over after outside
 * elements, and turns vertical scrolling and scrollbar visibility on only when the content
 * overflows the viewport. Callers drive sizing through RecomputeNow, LateUpdate rechecks the
 * scroll state every frame, and EnsureVisible scrolls a given child into view.
 */
using Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UiUtils
{
    [RequireComponent(typeof(LayoutElement))]
    public class ScrollClamp: UIBehaviour, ILayoutSelfController
    {
        [Header("Refs")] public RectTransform window;

        public RectTransform content;

        public ScrollRect scrollRect;

        public CanvasGroup verticalScrollbarCanvasGroup;

        public LayoutElement sizerLayoutElement;

        /// <summary>
        /// The layout-controller callbacks do nothing; the size is set only by RecomputeNow through
        /// the LayoutElement.
        /// </summary>
        public void SetLayoutHorizontal() { }

        public void SetLayoutVertical() { }

        // Call when layout may change
        public void RecomputeNow(float contentHeight, float outsideHeight)
        {
            // With window 800, outside 200 and content 900, available is 600 and the target is
            // 600, so scrolling turns on; with content 400 the target is 400 and no scrolling is
            // needed.
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);

            // Available height inside the window for the scroll area
            var available = Mathf.Max(0f, window.rect.height - outsideHeight);

            // Clamp to content height (and only those two constraints)
            var targetHeight = Mathf.Clamp(contentHeight, 0f, available);

            // Make the scroll area size exactly what we computed (via LayoutElement)
            sizerLayoutElement.preferredHeight = targetHeight;
            sizerLayoutElement.flexibleHeight = 0; // no stretch beyond clamp

            // Content is rebuilt before this object and canvases are flushed, so
            // RefreshScrollState reads the new rect heights instead of last frame's.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

            Canvas.ForceUpdateCanvases();

            RefreshScrollState();
        }

        private void LateUpdate()
        {
            RefreshScrollState();
        }

        public void EnsureVisible(RectTransform target)
        {
            if (target == null || scrollRect == null || content == null)
            {
                return;
            }

            Canvas.ForceUpdateCanvases();

            var viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;
            var contentBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, content);
            var maxScroll = contentBounds.size.y - viewport.rect.height;

            if (maxScroll <= 0f)
            {
                return;
            }

            var targetBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, target);
            var deltaY = 0f;

            // Keeps an 8-unit margin: a target above the top margin, or too tall to fit between
            // both margins, gets its top aligned to the top margin; otherwise a target below the
            // bottom margin gets its bottom aligned.
            if (targetBounds.max.y > viewport.rect.yMax - 8f || targetBounds.size.y > viewport.rect.height - 16f)
            {
                deltaY = viewport.rect.yMax - 8f - targetBounds.max.y;
            }
            else if (targetBounds.min.y < viewport.rect.yMin + 8f)
            {
                deltaY = viewport.rect.yMin + 8f - targetBounds.min.y;
            }

            if (Mathf.Abs(deltaY) <= 0.01f)
            {
                return;
            }

            scrollRect.StopMovement();
            // The offset is turned into normalised units by dividing by maxScroll; with maxScroll
            // 400, a deltaY of -50 raises the position by 0.125.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition - deltaY / maxScroll);
        }

        private void RefreshScrollState()
        {
            if (scrollRect == null || content == null)
            {
                return;
            }

            var viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;
            var needsVerticalScroll = content.rect.height > viewport.rect.height + 0.01f;
            var wasEnabled = scrollRect.vertical;

            scrollRect.vertical = needsVerticalScroll;
            verticalScrollbarCanvasGroup.alpha = needsVerticalScroll ? 1 : 0;

            // When overflow disappears after scrolling was on, the view is reset to the top.
            if (!needsVerticalScroll && wasEnabled)
            {
                LayoutTool.ScrollToTop(scrollRect);
            }
        }
    }
}
