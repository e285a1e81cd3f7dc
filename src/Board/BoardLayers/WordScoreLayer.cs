/*
 * Shows a word's score as a centered label at a board position beside the word's starting tile.
 * UpdateWordScore clamps the tile indices and sizes the label from the tile side and platform. It
 * then converts the board's top-left corner into layer space and offsets from it by tile positions
 * before showing the layer.
 */
using UnityEngine;
using Tools;
using UiUtils;
using System;
using TMPro;

namespace Board.BoardLayers
{
    public class WordScoreLayer : BaseLayer
    {
        public RectTransform boardLayoutRectTransform;
        public RectTransform layerRectTransform;
        public RectTransform scoreLayoutRectTransform;
        public TMP_Text scoreText;

        //* Setters
        public void Start()
        {
            // Set score text specs
            scoreText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true, false);
            scoreText.color = Color.black;

            // Calculate sizes and position
            scoreLayoutRectTransform.SetParent(layerRectTransform, false);
            // Centered anchors and pivot make anchoredPosition the label's center. The text is
            // stretched to fill that rect with zero offsets, so sizeDelta alone sets the text box.
            scoreLayoutRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            scoreLayoutRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            scoreLayoutRectTransform.pivot = new Vector2(0.5f, 0.5f);
            
            scoreText.alignment = TextAlignmentOptions.Center;
            scoreText.rectTransform.anchorMin = Vector2.zero;
            scoreText.rectTransform.anchorMax = Vector2.one;
            scoreText.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            scoreText.rectTransform.offsetMin = Vector2.zero;
            scoreText.rectTransform.offsetMax = Vector2.zero;
        }

        public void UpdateWordScore(int score, int lineIndex, int colIndex, Direction wordDirection)
        {
            // Canvas must be square
            float tileSide = boardLayout.CurrentTileSide;

            // Ensure the desired fit let some orientation space to animator
            int fitColIndex = Math.Min(colIndex, Consts.BOARD_UNIT_LENGTH - (wordDirection == Direction.HORIZONTAL ? 2 : 1));
            // Horizontal words keep the column at most BOARD_UNIT_LENGTH − 2 and the line at least
            // 1. Vertical words keep the line at most BOARD_UNIT_LENGTH − 2 and the column at
            // least 1. The position later adds one to the column or line, so the shifted index
            // stays at most BOARD_UNIT_LENGTH − 1.
            fitColIndex = Math.Max(fitColIndex, wordDirection == Direction.VERTICAL ? 1 : 0);
            int fitLineIndex = Math.Min(lineIndex, Consts.BOARD_UNIT_LENGTH - (wordDirection == Direction.VERTICAL ? 2 : 1));
            fitLineIndex = Math.Max(fitLineIndex, wordDirection == Direction.HORIZONTAL ? 1 : 0);

            // Calculate size and position
            float textLayoutWidth = tileSide * ((score > 99 ? 0.75f : 0.6f) + (PlatformTool.IsMobile ? 0.15f : 0));
            // On desktop with tileSide 40, a score of 45 gets a 24 by 20 box and a score of 120
            // gets 30 by 20. Mobile adds 0.15 and 0.1 tiles, so 45 gets 30 by 24. The font is 80%
            // of the height.
            float textLayoutHeight = tileSide * (0.5f + (PlatformTool.IsMobile ? 0.1f : 0));
            
            // Define the position to each tile and use it to update word score position
            Vector2 boardTopLeftInLayer = GetBoardTopLeftInLayer(boardLayoutRectTransform,
                                                layerRectTransform,
                                                CanvasManagerLocator.Get().canvas);

            // Offsets by the next column for horizontal words and by the next line for vertical
            // ones. Y is subtracted because lines run downward while local y grows upward.
            float positionX = boardTopLeftInLayer.x
                                    + LayoutTool.GetTilePositionInBoard(tileSide,
                                                                        fitColIndex + (wordDirection == Direction.HORIZONTAL ? 1 : 0));

            float positionY = boardTopLeftInLayer.y
                                    - LayoutTool.GetTilePositionInBoard(tileSide,
                                                                        fitLineIndex + (wordDirection == Direction.VERTICAL ? 1 : 0));

            Vector2 relativePosition = new Vector2(positionX, positionY);

            scoreLayoutRectTransform.sizeDelta = new Vector2(textLayoutWidth, textLayoutHeight);
            scoreLayoutRectTransform.anchoredPosition = relativePosition;

            scoreText.text = score.ToString();

            float wordSize = textLayoutHeight * 0.8f;
            scoreText.fontSize = wordSize;

            Show();
        }

        private static Vector2 GetBoardTopLeftInLayer(RectTransform boardRect, RectTransform layerRect, Canvas rootCanvas)
        {
            Vector3[] worldCorners = new Vector3[4];
            boardRect.GetWorldCorners(worldCorners);
            // Corner 1 is the top-left corner, and an overlay canvas converts with a null camera.
            Vector3 topLeftBoard = worldCorners[1];

            Camera cameraForConversion = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                                                ? null
                                                : rootCanvas.worldCamera;
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cameraForConversion, topLeftBoard);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(layerRect,
                                    screenPoint, cameraForConversion,
                                    out Vector2 localInLayer);

            return localInLayer;
        }
    }
}
