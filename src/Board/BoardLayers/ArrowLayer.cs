/*
 * Draws a black arrow over the board that starts at a tile's center and points right or down.
 * ShowAt records the square and direction, creates the ArrowGraphic child if needed, positions it
 * and activates the layer. LateUpdate then repositions it every frame until Hide clears the stored
 * state. ArrowGraphic builds its own mesh from its rect, using the tile side given by SetGeometry
 * to cap the head length.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Tile;
using Tools;
using UiUtils;
using ClientServer;

namespace Board.BoardLayers
{
    public class ArrowLayer : BaseLayer
    {
        #region Properties
        private ArrowGraphic ArrowGraphic { get; set; }
        private Square ArrowStartSquare { get; set; }
        private Direction? ArrowDirection { get; set; }
        #endregion Properties

        #region Public methods
        public void ShowAt(Square square, Direction direction)
        {
            ArrowStartSquare = new Square(square);
            ArrowDirection = direction;
            // The graphic must exist before UpdateArrowPositionAndSize runs, because that method
            // returns early when it is null.
            EnsureArrowGraphic();
            UpdateArrowPositionAndSize();
            Show();
        }

        private void LateUpdate()
        {
            // Repositions every frame while an arrow is shown, so it tracks board resizes; Hide
            // nulls these fields to stop this.
            if (ArrowStartSquare != null && ArrowDirection.HasValue)
            {
                UpdateArrowPositionAndSize();
            }
        }

        public override void Hide()
        {
            ArrowStartSquare = null;
            ArrowDirection = null;

            base.Hide();
        }
        #endregion Public methods

        #region Private methods
        private void EnsureArrowGraphic()
        {
            if (ArrowGraphic != null) { return; }

            // Falls back to this object when no layer was assigned, because both the parenting
            // below and BaseLayer's Show need one.
            if (layer == null)
            {
                layer = gameObject;
            }

            // Create an empty UI GameObject
            GameObject arrowGO = new GameObject("PreviewArrow", typeof(RectTransform), typeof(CanvasRenderer), typeof(ArrowGraphic));
            arrowGO.transform.SetParent(layer.transform, false);

            ArrowGraphic = arrowGO.GetComponent<ArrowGraphic>();
            // Not a raycast target, so the preview never absorbs clicks meant for the tiles
            // beneath it.
            ArrowGraphic.raycastTarget = false;
            ArrowGraphic.color = Color.black;

            RectTransform arrowRectTransform = ArrowGraphic.rectTransform;
            arrowRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            arrowRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            // The left-middle pivot puts the arrow's tail on the anchored position (the tile
            // center), so a -90 degree rotation swings it around that point to face down.
            arrowRectTransform.pivot = new Vector2(0f, 0.5f);
        }

        private void UpdateArrowPositionAndSize()
        {
            // Does nothing until ShowAt has supplied a valid square and the graphic exists.
            if (ArrowGraphic == null || ArrowStartSquare == null || ArrowDirection == null || !ArrowStartSquare.IsValid) { return; }

            // Get the tile at the given coords and position the arrow at its center
            BoardTile tile = boardLayout.GetTileAt(ArrowStartSquare.LineIndex, ArrowStartSquare.ColIndex);
            if (tile == null) { return; }

            RectTransform tileRectTransform = tile.GetComponent<RectTransform>();

            // Get the center of the tile in world coordinates
            Vector3[] tileWorldCorners = new Vector3[4];
            tileRectTransform.GetWorldCorners(tileWorldCorners);
            // Corners 0 and 2 are bottom-left and top-right, so their midpoint is the tile center.
            Vector3 tileWorldCenter = (tileWorldCorners[0] + tileWorldCorners[2]) * 0.5f;

            // Convert this to the ArrowLayer's localPosition
            // First, get the correct camera for any RectTransform-based local space conversions
            Canvas rootCanvas = boardLayout.canvas;
            // Screen Space Overlay canvases need a null camera for RectTransformUtility
            // conversions; other render modes use the canvas camera.
            Camera cameraForConversion = rootCanvas != null && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                                                ? rootCanvas.worldCamera
                                                : null;

            // Convert the tile's center to screen space, then to the layer's local space
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cameraForConversion, tileWorldCenter);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                                    layer.transform as RectTransform,
                                                    screenPoint,
                                                    cameraForConversion,
                                                    out Vector2 localCenterOfTile);

            // Position and rotate the arrow
            // Horizontal: Right (Rotation = 0 deg).
            // Vertical: Down (Rotation = -90 deg).
            float tileSide = boardLayout.CurrentTileSide;

            RectTransform arrowRectTransform = ArrowGraphic.rectTransform;
            arrowRectTransform.anchoredPosition = localCenterOfTile;
            // Two tiles long and 0.55 tiles thick: with tileSide 40 the rect is 80 by 22.
            arrowRectTransform.sizeDelta = new Vector2(tileSide * 2f, tileSide * 0.55f);
            arrowRectTransform.localEulerAngles
                    = new Vector3(0f, 0f, ArrowDirection == Direction.VERTICAL ? -90f : 0f);

            ArrowGraphic.SetGeometry(tileSide);
        }
        #endregion Private methods
    }

    internal class ArrowGraphic : MaskableGraphic
    {
        #region Properties
        private float TileSide { get; set; }
        #endregion Properties

        #region Internal methods
        /// <summary>
        /// Stores the side and marks the vertices dirty, so OnPopulateMesh runs again on the next
        /// canvas rebuild.
        /// </summary>
        public void SetGeometry(float tileSide)
        {
            TileSide = tileSide;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();

            Rect rect = GetPixelAdjustedRect();
            // The head is 32% of the width, capped at 45% of a tile. For an 80 by 22 rect with
            // tileSide 40: min(25.6, 18) = 18, so the body ends at about x = 62 and is ±3.52 thick
            // around the center line.
            float headLength = Mathf.Min(rect.width * 0.32f, TileSide * 0.45f);
            float bodyRight = rect.xMax - headLength;
            float bodyHalfHeight = rect.height * 0.16f;

            AddQuad(vertexHelper, new Vector2(rect.xMin, -bodyHalfHeight), new Vector2(bodyRight, bodyHalfHeight));

            int vertexIndex = vertexHelper.currentVertCount;
            // The head triangle spans the full rect height at bodyRight and meets at a tip on the
            // center line at xMax.
            vertexHelper.AddVert(new Vector2(bodyRight, rect.yMin), color, Vector2.zero);
            vertexHelper.AddVert(new Vector2(rect.xMax, 0f), color, Vector2.zero);
            vertexHelper.AddVert(new Vector2(bodyRight, rect.yMax), color, Vector2.zero);
            vertexHelper.AddTriangle(vertexIndex, vertexIndex + 1, vertexIndex + 2);
        }

        private void AddQuad(VertexHelper vertexHelper, Vector2 bottomLeft, Vector2 topRight)
        {
            // Vertices go bottom-left, top-left, top-right, bottom-right, and the two triangles
            // share the diagonal from top-right to bottom-left.
            int vertexIndex = vertexHelper.currentVertCount;
            vertexHelper.AddVert(new Vector2(bottomLeft.x, bottomLeft.y), color, Vector2.zero);
            vertexHelper.AddVert(new Vector2(bottomLeft.x, topRight.y), color, Vector2.zero);
            vertexHelper.AddVert(new Vector2(topRight.x, topRight.y), color, Vector2.zero);
            vertexHelper.AddVert(new Vector2(topRight.x, bottomLeft.y), color, Vector2.zero);
            vertexHelper.AddTriangle(vertexIndex, vertexIndex + 1, vertexIndex + 2);
            vertexHelper.AddTriangle(vertexIndex + 2, vertexIndex + 3, vertexIndex);
        }
        #endregion Internal methods
    }
}
