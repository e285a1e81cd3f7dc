// Stand-in for UnityEngine.RectTransform and RectTransformUtility: stored values, rect from sizeDelta and pivot, no layout maths.
namespace UnityEngine
{
    public sealed partial class RectTransform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        /// <summary>
        /// The value is dropped and there is no getter, unlike Unity, which stores the anchors and
        /// places the rect against them in the parent.
        /// </summary>
        public Vector2 anchorMin
        {
            set => hasChanged = true;
        }

        /// <summary>
        /// The value is dropped and there is no getter, unlike Unity, which stores the anchors and
        /// places the rect against them in the parent.
        /// </summary>
        public Vector2 anchorMax
        {
            set => hasChanged = true;
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set { pivotValue = value; hasChanged = true; }
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set { sizeDeltaValue = value; hasChanged = true; }
        }

        /// <summary>The x and y of localPosition (anchors are not resolved against the parent).</summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            set => localPosition = value;
        }

        /// <summary>The rectangle in local space: sizeDelta placed around the pivot.</summary>
        public Rect rect => new Rect(-pivotValue.x * sizeDeltaValue.x, -pivotValue.y * sizeDeltaValue.y, sizeDeltaValue.x, sizeDeltaValue.y);

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDeltaValue * pivotValue;
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta = sizeDeltaValue - change;
                anchoredPosition += change * (Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDeltaValue * (Vector2.one - pivotValue);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta = sizeDeltaValue + change;
                anchoredPosition += change * pivotValue;
            }
        }

        /// <summary>
        /// The size goes straight into sizeDelta, which matches Unity only when anchorMin equals
        /// anchorMax, since Unity subtracts the parent's span between the anchors.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = sizeDeltaValue;
            if (axis == Axis.Horizontal) s.x = size;
            else s.y = size;
            sizeDelta = s;
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    /// <summary>The world space is the screen space here (an overlay canvas), so cameras are ignored.</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            if (!(child is RectTransform rectChild) || root == null) return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4];
            rectChild.GetWorldCorners(corners);
            Vector3 min = root.InverseTransformPoint(corners[0]);
            Vector3 max = root.InverseTransformPoint(corners[2]);
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
