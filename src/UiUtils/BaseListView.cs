using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UiUtils
{
    /// <summary>
    /// Vertical list that keeps only about a screenful of row views plus a buffer and rebinds them
    /// while scrolling, so item count does not grow the number of rows.
    /// </summary>
    public abstract class BaseListView : MonoBehaviour
    {
        // Refs
        [Header("Refs")] [SerializeField] public RectTransform window;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private RectTransform viewport;
        [SerializeField] private RectTransform content;

        // Layout
        [Header("Layout")] [SerializeField] protected float spacing = 5f;

        // How many extra items to render in a buffer relative to the viewport's capacity (to prevent not filling the viewport when using inertia for fast scrolls... but this makes it less efficient)
        [SerializeField] private int extraBuffer = 5;

        // Padding
        [Header("Padding")] [SerializeField] private float paddingTop = 5f;
        [SerializeField] private float paddingBottom = 5f;
        [SerializeField] private float paddingLeft = 5f;
        [SerializeField] private float paddingRight = 5f;

        /// <summary>
        /// -1 means no row is bound yet, so the next UpdateVisible rebinds the whole pool.
        /// </summary>
        private int FirstVisibleIndex { get; set; } = -1;

        protected abstract int PoolCount { get; }
        protected abstract int DataCount { get; }

        protected abstract ListViewRow RemoveLastFromPool();
        protected abstract ListViewRow InstantiateRow(RectTransform content);
        /// <summary>
        /// i is a pool index, dataIndex an index into the data.
        /// </summary>
        protected abstract void BindData(int i, int dataIndex);

        protected abstract GameObject GetPoolRowGameObject(int i);

        protected virtual int ItemHeight
        {
            get
            {
                return PlatformTool.IsMobile
                    ? 60
                    : 50;
            }
        }

        // Dynamic layout fields
        private int VisibleCount { get; set; } // Pool size
        private int PoolStartIndex { get; set; } // Offset of visible element 0, for visible elements that didn't move (often, fewer than pool size)
        private bool MustRefreshItems { get; set; }

        protected virtual void Awake()
        {
            scrollRect.onValueChanged.AddListener(_ => UpdateVisible());
        }

        /// <summary>
        /// Size changes only set a flag; the rebuild is deferred to LateUpdate, when the layout is
        /// settled.
        /// </summary>
        protected void OnRectTransformDimensionsChange()
        {
            MustRefreshItems = true;
        }

        private void LateUpdate()
        {
            if (!MustRefreshItems)
            {
                return;
            }

            if (CanvasUpdateRegistry.IsRebuildingLayout()
                || CanvasUpdateRegistry.IsRebuildingGraphics())
            {
                // Too soon to get the correct viewport height, we'll get another OnRectTransformDimensionsChange that will call us again
                return;
            }

            MustRefreshItems = false;
            SetItems(DataCount);
        }

        // itemsCount: total number of items in the list
        protected void SetItems(int itemsCount)
        {
            var rowHeight = ItemHeight + spacing;

            // Update content size. Views are reused to minimize work on scrolling (the list can contain thousands of items).
            var itemsArea = itemsCount > 0 ? itemsCount * rowHeight - spacing : 0f;
            var contentHeight = paddingTop + itemsArea + paddingBottom; // Scrollable length
            content.sizeDelta = new Vector2(content.sizeDelta.x, contentHeight);

            // We display in the viewport a maximum number of elements
            var viewportHeight = GetViewportHeight(); // Visible viewport height (not scrollable length)
            bool isScrollable;
            if (itemsCount == 0)
            {
                VisibleCount = 0; // Hide all
                isScrollable = false;
            }
            else
            {
                // Fallback as viewportHeight can be 0? Visible height
                var height = viewportHeight == 0 ? window.rect.height : viewportHeight;
                if (viewportHeight == 0)
                {
                    Utils.Logger.LogWarning(
                        "viewportHeight should not be 0 while itemsCount > 0 (viewportHeight: " + viewportHeight +
                        ")");
                }

                // Example: viewport 500, row 55 (50 + 5 spacing), buffer 5: ceil(9.09) + 10 = 20
                // rows, capped at the item count.
                VisibleCount = Mathf.CeilToInt(height / rowHeight) + extraBuffer * 2;
                VisibleCount = Mathf.Clamp(VisibleCount, 0, itemsCount);

                // With an unknown viewport height scrolling stays on rather than risk blocking it.
                isScrollable = viewportHeight == 0 || contentHeight > viewportHeight;
            }

            // Instantiate or destroy rows to get pool to VisibleCount
            EnsurePoolSize(VisibleCount);

            // Reset the scroll position
            content.anchoredPosition = Vector2.zero;
            FirstVisibleIndex = -1;
            PoolStartIndex = 0;

            // Show children corresponding to visible data
            UpdateVisible();

            // Do not allow scrolling because all items are fully visible
            scrollRect.vertical = isScrollable;

            // Go to the top when we cannot scroll
            if (!isScrollable)
            {
                LayoutTool.ScrollToTop(scrollRect);
            }
        }

        private float GetViewportHeight()
        {
            return viewport.rect.height;
        }

        // Instantiate or destroy rows (views) to get to the correct view pool size
        private void EnsurePoolSize(int needed)
        {
            // New rows come from InstantiateRow disabled and are activated here; surplus rows are
            // destroyed from the end of the pool.
            while (PoolCount < needed)
            {
                InstantiateRow(content).gameObject.SetActive(true); // GameObject starts disabled
            }

            while (PoolCount > needed)
            {
                Destroy(RemoveLastFromPool().gameObject);
            }
        }

        // We compute which elements must be visible (in the data), and ensure the pool corresponds to it
        private void UpdateVisible()
        {
            if (DataCount == 0 || PoolCount == 0)
            {
                return;
            }

            var rowHeight = ItemHeight + spacing;

            // Calculate first visible index
            var firstVisibleIndex =
                Mathf.FloorToInt((Mathf.Max(0f, content.anchoredPosition.y) - paddingTop) / rowHeight) -
                extraBuffer;
            // The upper bound DataCount - PoolCount keeps the whole pool on real data at the
            // bottom of the list.
            firstVisibleIndex = Mathf.Clamp(firstVisibleIndex, 0, Mathf.Max(0, DataCount - PoolCount));
            if (firstVisibleIndex == FirstVisibleIndex)
            {
                // No change needed
                return;
            }

            var indexDelta = firstVisibleIndex - FirstVisibleIndex;
            // A jump of a full pool or more, or the first binding, shares no rows with the old
            // window, so everything is rebound from slot 0.
            var deltaWithinPoolSize = FirstVisibleIndex >= 0 && Mathf.Abs(indexDelta) < PoolCount;

            PoolStartIndex = deltaWithinPoolSize
                ? GetPoolIndex(indexDelta)
                : 0;
            FirstVisibleIndex = firstVisibleIndex;

            // Set rows for pool elements
            for (var visibleIndex = 0; visibleIndex < PoolCount; visibleIndex++)
            {
                // Rows whose old position still falls inside the pool already show the right data.
                if (deltaWithinPoolSize && visibleIndex + indexDelta >= 0 && visibleIndex + indexDelta < PoolCount)
                {
                    // This pool item didn't move - it is already with the correct data
                    continue;
                }

                var poolIndex = GetPoolIndex(visibleIndex);
                var dataIndex = FirstVisibleIndex + visibleIndex;
                var goRow = GetPoolRowGameObject(poolIndex);

                if (dataIndex < 0 || dataIndex >= DataCount)
                {
                    // This pool element is beyond the data range
                    if (goRow.activeSelf)
                    {
                        goRow.SetActive(false);
                    }

                    continue;
                }

                if (!goRow.activeSelf)
                {
                    goRow.SetActive(true);
                }

                // Example: paddingTop 5, rowHeight 55, dataIndex 3: top 170, bottom 220 below the
                // content top.
                var posY = paddingTop + dataIndex * rowHeight;
                var posYBottom = posY + ItemHeight;

                var rRow = (RectTransform)goRow.transform;
                rRow.anchorMin = new Vector2(0f, 1f);
                rRow.anchorMax = new Vector2(1f, 1f);
                rRow.pivot = new Vector2(0.5f, 1f);

                rRow.offsetMin = new Vector2(paddingLeft, -posYBottom); // Bottom-left
                rRow.offsetMax = new Vector2(-paddingRight, -posY); // Top-right

                BindData(poolIndex, dataIndex);
            }
        }

        /// <summary>
        /// Example with PoolCount 20: PoolStartIndex 2 and visibleIndex -5 give ((-3 % 20) + 20) %
        /// 20 = 17.
        /// </summary>
        private int GetPoolIndex(int visibleIndex)
        {
            // The modulo operator can return a negative value: we make sure the result is positive
            return (((PoolStartIndex + visibleIndex) % PoolCount) + PoolCount) % PoolCount;
        }

        /// <summary>
        /// Destroys the row objects but not the subclass pool, so the pool must be reset
        /// separately.
        /// </summary>
        public void Clear()
        {
            foreach (Transform child in content.transform)
            {
                Destroy(child.gameObject);
            }
        }

        // Returns the pool index for this particular data index, and returns true only when this data index was visible in the pool; otherwise (this data index changed 
        // and is now beyond the pool max index), it returns false.
        protected bool TryGetPoolIndexFromDataIndex(int dataIndex, out int poolIndex)
        {
            // Returns false for rows outside the current window; poolIndex is then -1.
            var visibleIndex = dataIndex - FirstVisibleIndex;
            poolIndex = -1;

            if (visibleIndex < 0 || visibleIndex >= PoolCount)
            {
                return false;
            }

            poolIndex = GetPoolIndex(visibleIndex);

            return true;
        }
    }
}
