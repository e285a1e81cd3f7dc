/*
 * Places a popup panel just above an anchor button. The panel is centred on the button
 * horizontally and kept inside the screen with a 10 pixel margin. Everything is computed in screen
 * space through the canvas camera and then turned back into a local point of the panel's parent.
 */
using Managers.UiManager;
using UnityEngine;

namespace UiUtils
{
    public class MobilePopup : MonoBehaviour
    {
        /// <summary>
        /// Example with pivot 0.5 and a panel 400 by 200 pixels, under a button whose top is at y
        /// 500 and whose centre is at x 540. Then y = 500 + 10 + 100 = 610 and x = 540. On a 1080
        /// pixel wide screen, x is clamped to the range 210 to 870, so it stays at 540.
        /// </summary>
        public void AdjustReliquatePopupLocation(GameObject buttonAnchor)
        {
            var panelRectTransform = this.transform as RectTransform;
            var buttonRectTransform = buttonAnchor.transform as RectTransform;
            var canvasRectTransform = panelRectTransform.parent as RectTransform;
            var canvas = CanvasManagerLocator.Get().Camera;

            // Get world corners of the anchor button
            Vector3[] anchorCorners = new Vector3[4];
            // Corner 0 is the bottom-left and corner 2 is the top-right, which gives the button's
            // screen extent.
            buttonRectTransform.GetWorldCorners(anchorCorners);

            // Calculate the screen point of the anchor
            Vector2 anchorMinScreen = RectTransformUtility.WorldToScreenPoint(canvas, anchorCorners[0]);
            Vector2 anchorMaxScreen = RectTransformUtility.WorldToScreenPoint(canvas, anchorCorners[2]);

            // Get the size of the panel
            Vector3[] panelCorners = new Vector3[4];
            panelRectTransform.GetWorldCorners(panelCorners);
            float panelWidth = RectTransformUtility.WorldToScreenPoint(canvas, panelCorners[2]).x - RectTransformUtility.WorldToScreenPoint(canvas, panelCorners[0]).x;
            float panelHeight = RectTransformUtility.WorldToScreenPoint(canvas, panelCorners[2]).y - RectTransformUtility.WorldToScreenPoint(canvas, panelCorners[0]).y;

            var paddingArroundScreen = 10;

            // Calculate the desired position of the panel
            Vector2 desiredScreenPosition = new Vector2();
            desiredScreenPosition.x = (anchorMinScreen.x + anchorMaxScreen.x) / 2f; ;
            // Adding the pivot share of the height puts the panel's bottom edge 10 pixels above
            // the button's top edge.
            desiredScreenPosition.y = anchorMaxScreen.y + paddingArroundScreen + panelHeight * panelRectTransform.pivot.y;

            // Ensure the panel stays within the screen bounds
            desiredScreenPosition.x = Mathf.Clamp(desiredScreenPosition.x, paddingArroundScreen + panelWidth * panelRectTransform.pivot.x, Screen.width - paddingArroundScreen - panelWidth * (1f - panelRectTransform.pivot.x));
            // The bounds subtract the part of the panel on each side of its pivot, so the whole
            // panel, not just its pivot, stays within the margin.
            desiredScreenPosition.y = Mathf.Clamp(desiredScreenPosition.y, paddingArroundScreen + panelHeight * panelRectTransform.pivot.y, Screen.height - paddingArroundScreen - panelHeight * (1f - panelRectTransform.pivot.y));

            // Convert the screen position back to local position in the canvas
            Vector2 localPoint;
            // If the point cannot be converted, the panel keeps its previous position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, desiredScreenPosition, canvas, out localPoint))
            {
                panelRectTransform.anchoredPosition = localPoint;
            }
        }
    }
}
