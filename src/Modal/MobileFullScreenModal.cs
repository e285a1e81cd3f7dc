/*
 * Stretches the BaseModal on the same object to fill the canvas on phones and pads its content to
 * clear the screen's safe-area insets. Layout is forced on enable and on Apply. Update runs it
 * again only when the safe area or canvas size differs from the last applied pair.
 */
using System;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    [DisallowMultipleComponent]
    public class MobileFullScreenModal : MonoBehaviour
    {
        public LayoutElement flexibleHeightLayoutElement;

        private BaseModal BaseModal { get; set; }

        private Rect LastSafeArea { get; set; }
        private Vector2 LastCanvasSize { get; set; }

        private void Awake()
        {
            BaseModal = GetComponent<BaseModal>();
        }

        private void OnEnable()
        {
            ApplyIfNeeded(true);
        }
   
        private void Update()
        {
            ApplyIfNeeded(false);
        }

        public void Apply()
        {
            ApplyIfNeeded(true);
        }

        private void ApplyIfNeeded(bool force)
        {
            // On platforms other than phones the modal keeps its normal layout.
            if (!PlatformTool.IsPhone)
            {
                return;
            }
            var canvasSize = CanvasManagerLocator.Get().CanvasSize;
            var safeArea = Screen.safeArea;
            // Caching the last safe area and canvas size keeps the per-frame Update from
            // rebuilding the layout when nothing changed.
            if (!force && safeArea.Equals(LastSafeArea) && canvasSize == LastCanvasSize)
            {
                return;
            }

            LastSafeArea = safeArea;
            LastCanvasSize = canvasSize;
            ApplySafeArea(canvasSize, safeArea);
        }

        private void ApplySafeArea(Vector2 canvasSize, Rect safeArea)
        {
            var safeAreaPadding = GetSafeAreaPadding(canvasSize, safeArea);
            BaseModal.horizontalLayoutGroup.padding = new RectOffset(0, 0, 0, 0);
            BaseModal.mainLayoutElement.preferredWidth = canvasSize.x;
            BaseModal.mainLayoutElement.preferredHeight = canvasSize.y;
            // Top and bottom padding are 15 plus the safe-area insets in canvas units.
            GetMainLayoutGroup().padding = new RectOffset(15, 15, 15 + safeAreaPadding.top, 15 + safeAreaPadding.bottom);
            var image = BaseModal.mainLayoutElement.GetComponent<Image>();
            // Clearing the sprite and marking the graphic dirty makes the image redraw with no
            // sprite.
            image.sprite = null;
            image.SetAllDirty();
            flexibleHeightLayoutElement.flexibleHeight = 1;
        }

        private LayoutGroup GetMainLayoutGroup()
        {
            return BaseModal.mainLayoutElement.GetComponent<LayoutGroup>();
        }

        private static RectOffset GetSafeAreaPadding(Vector2 canvasSize, Rect safeArea)
        {
            // Pixel insets are scaled to canvas units; Unity's safe area starts at the
            // bottom-left, so yMin is the bottom inset. Example: a screen height of 2400, yMax of
            // 2300 and canvas height of 1200 give a top inset of 100 / 2400 * 1200 = 50.
            var offsetLeft = safeArea.xMin / Screen.width * canvasSize.x;
            var offsetRight = (Screen.width - safeArea.xMax) / Screen.width * canvasSize.x;
            var offsetBottom = safeArea.yMin / Screen.height * canvasSize.y;
            var offsetTop = (Screen.height - safeArea.yMax) / Screen.height * canvasSize.y;

            return new RectOffset(Mathf.RoundToInt(offsetLeft), Mathf.RoundToInt(offsetRight), Mathf.RoundToInt(offsetTop), Mathf.RoundToInt(offsetBottom));
        }
    }
}
