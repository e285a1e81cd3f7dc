/*
 * Keeps its RectTransform's anchors matched to the screen's safe area, checking every frame but
 * re-anchoring only when the safe area or the screen size has changed.
 */
using UnityEngine;

namespace UiUtils
{
    public class SafeArea: MonoBehaviour
    {
        private RectTransform Panel { get; set; }

        private Rect LastSafeArea { get; set; }

        private Vector2 LastScreenSize { get; set; }

        private void Awake()
        {
            Panel = GetComponent<RectTransform>();

            Refresh();
        }

        private void Update()
        {
            Refresh();
        }

        private void Refresh()
        {
            var newSafeArea = Screen.safeArea;
            var newScreenSize = new Vector2(Screen.width, Screen.height);

            // A zero-sized screen is skipped, since the anchor maths below divides by the screen
            // size.
            if (newScreenSize.x <= 0f || newScreenSize.y <= 0f)
            {
                return;
            }

            if (!newSafeArea.Equals(LastSafeArea) || newScreenSize != LastScreenSize)
            {
                ApplySafeArea(newSafeArea, newScreenSize);
            }
        }

        private void ApplySafeArea(Rect newSafeArea, Vector2 screenSize)
        {
            LastSafeArea = newSafeArea;
            LastScreenSize = screenSize;

            // Pixel corners become normalised anchors: on a 1080×2400 screen whose safe area
            // starts at y 80 and is 2240 high, anchorMin.y is 80/2400 ≈ 0.033 and anchorMax.y is
            // 2320/2400 ≈ 0.967.
            var anchorMin = newSafeArea.position;
            var anchorMax = newSafeArea.position + newSafeArea.size;

            anchorMin.x /= screenSize.x;
            anchorMin.y /= screenSize.y;
            anchorMax.x /= screenSize.x;
            anchorMax.y /= screenSize.y;
            
            Panel.anchorMin = anchorMin;
            Panel.anchorMax = anchorMax;
        }
    }
}
