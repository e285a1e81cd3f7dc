/*
 * Outlines a played word on the board with a rounded rectangle in the player's color, then fades
 * it away. HighlightWord stores the word and color, then sizes and places the outline from the
 * tile side and the board's top-left corner in layer space. It then starts a coroutine that waits
 * 3 s, fades alpha to 0 over 250 ms and hides. LateUpdate recomputes the geometry every frame
 * while a word is held, so the outline follows board resizing; Hide clears the word to end this.
 */
using ClientServer;
using Game.Tile;
using Managers.UiManager;
using Shaders;
using Tools;
using UiUtils;
using UnityEngine;
using System.Collections;

namespace Board.BoardLayers
{
    public class HighlightWordLayer : BaseLayer
    {
        private static int TotalHighlightTimeMs => 3000;
        private static int StartFadeInHighlightTimeMs => 0;
        private static int EndFadeOutHighlightTimeMs => 250;

        public RectTransform boardLayoutRectTransform;
        public RectTransform layerRectTransform;
        public RectTransform highlightLayoutRectTransform;
        public RoundedOutlineEffect roundedOutlineEffect;
        public CanvasGroup highlightCanvasGroup;

        private IWord HighlightableWord { get; set; }
        private Color? HighlightColor { get; set; }

        private Coroutine HighlightRoutine { get; set; }

        //* Setters
        public void Start()
        {
            highlightLayoutRectTransform.SetParent(layerRectTransform, false);
            highlightLayoutRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            highlightLayoutRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            // Centered anchors with a top-left pivot make anchoredPosition the outline's top-left
            // corner, which is the point positionX and positionY compute.
            highlightLayoutRectTransform.pivot = new Vector2(0f, 1f);
        }

        public void HighlightWord(OnlineWord word, Color playerColor)
        {
            HighlightableWord = word;
            HighlightColor = playerColor;

            // Geometry is set before Show, so the first visible frame is already in place. Any
            // earlier highlight coroutine is stopped before the new one starts.
            InitHighlightPositionAndSize();
            ResetHighlightCoroutine();

            // Starts fully opaque because the fade-in time is 0, so the coroutine skips its
            // fade-in step.
            highlightCanvasGroup.alpha = 1;
            Show();
            HighlightRoutine = StartCoroutine(HighlightThenFadeOutRoutine());
        }

        public void TryUpdateHighlightPositionAndSize()
        {
            // Guards InitHighlightPositionAndSize, which dereferences the word, once Hide has
            // cleared it.
            if (HighlightableWord == null) { return; }

            InitHighlightPositionAndSize();
        }

        private void LateUpdate()
        {
            TryUpdateHighlightPositionAndSize();
        }

        //* Private methods
        private void InitHighlightPositionAndSize()
        {
            SquareMove wordStartingSquare = HighlightableWord.StartingSquare;
            Direction wordDirection = HighlightableWord.StartingSquare.Direction;
            int wordLength = HighlightableWord.Word.Length;
            int lineIndex = wordStartingSquare.LineIndex;
            int colIndex = wordStartingSquare.ColIndex;

            // Canvas must be square
            float tileSide = boardLayout.CurrentTileSide;

            // 1/8 of tile side
            // Used to create the out-of-tile border
            float baseOutlineOffset = LayoutTool.GetPxPerfectValue(tileSide / 8, LayoutTool.PixelPerfectMode.Floor, false);

            // Used to create the inner-tile border,
            // and counter the offset used if the previous parameter
            float baseClearOuterThickness
                    = LayoutTool.GetPxPerfectValue(BaseTile.GetBorderThickness(tileSide),
                                                    LayoutTool.PixelPerfectMode.Ceil,
                                                    false);

            // Can't use tileSide because of items layout side spacing
            float spacing = LayoutTool.BoardGridViewColumnSpacing;
            // (tileSide + spacing) × length − spacing spans the tiles and the gaps between them.
            // The outline offset widens each side and the border thickness narrows it. With
            // tileSide 40, spacing 2, offset o and border b, a 3-letter horizontal word gives
            // width 124 + 2o − 2b and height 40 + 2o − 2b.
            float width = (tileSide + spacing) * (wordDirection == Direction.HORIZONTAL ? wordLength : 1)
                                + (2 * baseOutlineOffset)
                                - spacing
                                - (2 * baseClearOuterThickness);
            float height = (tileSide + spacing) * (wordDirection == Direction.VERTICAL ? wordLength : 1)
                                + (2 * baseOutlineOffset)
                                - spacing
                                - (2 * baseClearOuterThickness);

            Vector2 boardTopLeftInLayer = GetBoardTopLeftInLayer(boardLayoutRectTransform,
                                                layerRectTransform,
                                                CanvasManagerLocator.Get().canvas);

            // Screen's positive direction is right, so lines are negative in this direction
            float positionX = (boardTopLeftInLayer.x)
                                - baseOutlineOffset
                                + LayoutTool.GetTilePositionInBoard(tileSide, colIndex)
                                + baseClearOuterThickness;
            // As with positionX, this moves out by the offset and in by the border, matching the
            // size terms so the outline stays centered on the word's tiles.
            float positionY = (boardTopLeftInLayer.y)
                                + baseOutlineOffset
                                - LayoutTool.GetTilePositionInBoard(tileSide, lineIndex)
                                - baseClearOuterThickness;
            Vector2 relativePosition = new Vector2(positionX, positionY);

            highlightLayoutRectTransform.sizeDelta = new Vector2(width, height);
            highlightLayoutRectTransform.anchoredPosition = relativePosition;

            roundedOutlineEffect.OutlineColor = HighlightColor ?? Color.black;
            // The outline thickness equals the offset, so the stroke fills the band added outside
            // the tiles.
            roundedOutlineEffect.Thickness = baseOutlineOffset;
            roundedOutlineEffect.Radius = BaseTile.GetRadius(tileSide);
        }

        private static Vector2 GetBoardTopLeftInLayer(RectTransform boardRect, RectTransform layerRect, Canvas rootCanvas)
        {
            Vector3[] worldCorners = new Vector3[4];
            boardRect.GetWorldCorners(worldCorners);
            // Corner 1 from GetWorldCorners is the top-left corner.
            Vector3 topLeftBoard = worldCorners[1];

            // An overlay canvas converts with a null camera.
            Camera cameraForConversion = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                                                ? null
                                                : rootCanvas.worldCamera;
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cameraForConversion, topLeftBoard);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(layerRect,
                                    screenPoint, cameraForConversion,
                                    out Vector2 localInLayer);

            return localInLayer;
        }

        //* Coroutines
        private IEnumerator HighlightThenFadeOutRoutine()
        {
            // With the current constants there is no fade-in, then a 3 s hold in real time, then a
            // 250 ms fade from the current alpha to 0.
            if (StartFadeInHighlightTimeMs > 0)
            {
                yield return FadeAlphaRoutine(0f, 1f, StartFadeInHighlightTimeMs);
            }

            if (TotalHighlightTimeMs > 0)
            {
                yield return new WaitForSecondsRealtime(TotalHighlightTimeMs * 0.001f);
            }

            if (EndFadeOutHighlightTimeMs > 0)
            {
                yield return FadeAlphaRoutine(highlightCanvasGroup.alpha, 0f, EndFadeOutHighlightTimeMs);
            }
            else
            {
                highlightCanvasGroup.alpha = 0f;
            }

            // Cleared before Hide so that Hide's reset does not stop this running routine.
            HighlightRoutine = null;
            Hide();
        }

        private IEnumerator FadeAlphaRoutine(float from, float to, int durationMs)
        {
            highlightCanvasGroup.alpha = from;
            // Clamped to 0.1 ms so a zero duration cannot divide by zero; the first frame then
            // reaches t = 1.
            float duration = Mathf.Max(0.0001f, durationMs * 0.001f);

            float currentTime = 0f;
            while (currentTime < duration)
            {
                currentTime += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(currentTime / duration);
                highlightCanvasGroup.alpha = Mathf.Lerp(from, to, t);
                yield return null;
            }

            highlightCanvasGroup.alpha = to;
        }

        public override void Hide()
        {
            // Clearing the word stops LateUpdate from repositioning the hidden outline.
            HighlightableWord = null;
            HighlightColor = null;
            ResetHighlightCoroutine();

            highlightCanvasGroup.alpha = 0f;
            base.Hide();
        }

        private void ResetHighlightCoroutine()
        {
            if (HighlightRoutine == null) { return; }

            StopCoroutine(HighlightRoutine);
            HighlightRoutine = null;
        }
    }
}
