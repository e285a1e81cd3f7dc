/*
 * Helpers that set padding and spacing on a GameObject's horizontal or vertical layout group. The
 * object must carry such a group, because GetComponent's result is used without a check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public static class LayoutUtils
    {
        /// <summary>
        /// The same horizontal padding goes to both left and right. A null spacing leaves the
        /// group's current spacing unchanged.
        /// </summary>
        public static void UpdateLayout(GameObject gameObject, int horizontalPadding, int topPadding, int bottomPadding, int? spacing = null)
        {
            var layout = gameObject.GetComponent<HorizontalOrVerticalLayoutGroup>();
            layout.padding = new RectOffset(horizontalPadding, horizontalPadding, topPadding, bottomPadding);
            if (spacing != null)
            {
                layout.spacing = (int)spacing;
            }
        }

        public static void UpdateLayoutSpacing(GameObject gameObject, int spacing)
        {
            var layout = gameObject.GetComponent<HorizontalOrVerticalLayoutGroup>();
            layout.spacing = spacing;
        }
    }
}
