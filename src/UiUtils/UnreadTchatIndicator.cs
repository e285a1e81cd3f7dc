using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    /// <summary>
    /// Builds the red dot that tells a delayed game has unread chat messages. The caller shows or
    /// hides it through its gameObject.
    /// </summary>
    public static class UnreadTchatIndicator
    {
        private const float Side = 14f;

        /// <summary>
        /// In a layout group the dot takes a fixed slot of the row; otherwise it sits on the parent's
        /// top-right corner, outside any layout.
        /// </summary>
        public static Image Create(Transform parent, bool isInLayout = false)
        {
            var indicatorObject = new GameObject("UnreadTchatIndicator", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(LayoutElement));
            indicatorObject.transform.SetParent(parent, false);

            Image image = indicatorObject.GetComponent<Image>();
            image.color = Colors.BaseRedColor;
            image.raycastTarget = false;
            image.sprite = Resources.Load<Sprite>(Tools.UiTool.GetBackgroundFilepath("white_rounded_background"));
            image.type = Image.Type.Sliced;

            LayoutElement layoutElement = indicatorObject.GetComponent<LayoutElement>();
            RectTransform rectTransform = image.rectTransform;
            if (isInLayout)
            {
                layoutElement.minWidth = layoutElement.preferredWidth = Side;
                layoutElement.minHeight = layoutElement.preferredHeight = Side;
                layoutElement.flexibleWidth = 0;
            }
            else
            {
                layoutElement.ignoreLayout = true;
                rectTransform.anchorMin = Vector2.one;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.anchoredPosition = new Vector2(-Side, -Side);
            }

            rectTransform.sizeDelta = new Vector2(Side, Side);
            indicatorObject.SetActive(false);
            return image;
        }
    }
}
