// Stand-in for UnityEngine.UI layout: LayoutElement, the layout groups, CanvasScaler, LayoutRebuilder,
// LayoutUtility, CanvasUpdateRegistry, ILayoutSelfController. Values are stored; no layout is computed.
namespace UnityEngine.UI
{
    public interface ILayoutSelfController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public class LayoutElement : EventSystems.UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class CanvasScaler : EventSystems.UIBehaviour
    {
        /// <summary>Given to the Canvas on the same object, as the scaler does each frame.</summary>
        public float scaleFactor
        {
            set
            {
                var canvas = GetComponent<Canvas>();
                if (canvas != null) canvas.scaleFactor = Mathf.Max(0.01f, value);
            }
        }
    }

    /// <summary>No layout pass runs here, so rebuilding has nothing to do.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    /// <summary>Answers from the LayoutElement on the object (0 when there is none or it is ignored).</summary>
    public static class LayoutUtility
    {
        private static LayoutElement Element(RectTransform rect)
        {
            var element = rect == null ? null : rect.GetComponent<LayoutElement>();
            return element != null && element.enabled && !element.ignoreLayout ? element : null;
        }

        /// <summary>
        /// Text, images and layout groups add nothing here, whereas Unity takes the value from
        /// every ILayoutElement on the object, choosing the one with the highest priority.
        /// </summary>
        public static float GetMinHeight(RectTransform rect) => Mathf.Max(0f, Element(rect)?.minHeight ?? 0f);

        public static float GetPreferredHeight(RectTransform rect)
            => Mathf.Max(GetMinHeight(rect), Element(rect)?.preferredHeight ?? 0f);

        public static float GetFlexibleHeight(RectTransform rect) => Mathf.Max(0f, Element(rect)?.flexibleHeight ?? 0f);

        public static float GetFlexibleWidth(RectTransform rect) => Mathf.Max(0f, Element(rect)?.flexibleWidth ?? 0f);
    }

    public static class CanvasUpdateRegistry
    {
        public static bool IsRebuildingLayout() => false;

        public static bool IsRebuildingGraphics() => false;
    }
}
