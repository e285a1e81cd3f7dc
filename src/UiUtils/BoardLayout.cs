/*
 * Sizes a 15 by 15 board grid and its optional label strips to fit the container, then owns and
 * updates the 225 tiles. UpdateCellSize does the main work: it derives one pixel-snapped tile side
 * from the container and sets each GridLayoutGroup's cell size and spacing. It also sizes and
 * places the strips around the board, scales the label fonts, resizes the pause and flash layers
 * and, in play mode, relays layout to each tile. OnEnable, LateUpdate, OnValidate,
 * UpdateAlphanumericVisibility and UpdateUi all lead into it, and until Init runs, tile lookups
 * return null and are skipped.
 */
using System;
using Board;
using Game.Tile;
using Managers;
using Managers.Menus;
using Shaders;
using Tools;
using UnityEngine;
using UnityEngine.UI;

using GameUiManager = Managers.UiManager.GameUiManager;

namespace UiUtils {
    /// <summary>
    /// Also runs in the editor, so OnEnable, LateUpdate and OnValidate re-layout the preview; the
    /// Application.isPlaying checks below limit tile updates and the option lookup to play mode.
    /// </summary>
    [ExecuteAlways]
    public class BoardLayout : MonoBehaviour
    {
        /// <summary>
        /// Strip thickness as a fraction of the tile side, e.g. a 30 px tile gives 20 px strips;
        /// each visible strip adds this fraction to the board's width or height in tile units.
        /// </summary>
        private const float ALPHA_NUM_CELL_FACTOR = 0.666666666f;
        
        public Canvas canvas;

        [Header("Containers")] 
        public RectTransform containerRectTransform;

        public RectTransform boardRectTransform;
        public RectTransform topRectTransform;
        public RectTransform bottomRectTransform;
        public RectTransform leftRectTransform;
        public RectTransform rightRectTransform;

        [Header("Grids")] 
        public GridLayoutGroup boardGridLayoutGroup;

        public GridLayoutGroup topGridLayoutGroup;
        public GridLayoutGroup bottomGridLayoutGroup;
        public GridLayoutGroup leftGridLayoutGroup;
        public GridLayoutGroup rightGridLayoutGroup;

        public AlphaNumLayout topAlphaNumLayout;
        public AlphaNumLayout bottomAlphaNumLayout;
        public AlphaNumLayout leftAlphaNumLayout;
        public AlphaNumLayout rightAlphaNumLayout;

        public Image backgroundImage;
        public GameObject boardTilePrefab;

        public Board.BoardLayers.PauseLayer pauseLayer;
        public Board.BoardLayers.FlashLayer flashLayer;
        
        public SoftShadowEffect shadow;
        /// <summary>
        /// On mobile, with a tiny board in play mode, the fitted tile side is scaled to 70%.
        /// </summary>
        private const float TinyBoardTileScale = 0.7f;

        /// <summary>
        /// Set when the container had no usable size; LateUpdate keeps retrying until a pass
        /// completes and clears it.
        /// </summary>
        private bool IsCellSizeUpdatePending { get; set; }

        /// <summary>
        /// Together with LastCanvasScaleFactor, this is the state at the last completed pass, which
        /// ShouldRefreshCellSize compares against to catch resizes.
        /// </summary>
        private Vector2 LastContainerSize { get; set; }

        private GameUiManager GameUiManager { get; set; }

        /// <summary>
        /// False until Init supplies GameUiManager, so passes before Init never apply the
        /// tiny-board shrink.
        /// </summary>
        private bool IsTinyBoard => GameUiManager != null && GameUiManager.IsTinyBoard;

        private void OnEnable()
        {
            // Mark as pending, still call here - in case Unity doesn't have the Rect ready in a late frame 
            IsCellSizeUpdatePending = true;

            UpdateCellSize();
        }

        private void LateUpdate()
        {
            // Update the cells if the layout is pending, or the rect's changed (some late Start)
            if (IsCellSizeUpdatePending || ShouldRefreshCellSize())
            {
                UpdateCellSize();
            }
        }

        /// <summary>
        /// Inspector edits re-layout at once, but only while the object is active.
        /// </summary>
        private void OnValidate()
        {
            if (gameObject.activeInHierarchy)
            {
                UpdateCellSize();
            }
        }

        public void UpdateBoardShadow()
        {
            // The soft shadow shows only for the tiny board.
            shadow.enabled = IsTinyBoard;
        }
        
        /// <summary>
        /// The top and left strips follow the option; the right and bottom strips also need a
        /// desktop platform. Cell size is then recomputed, because the strip count changes how many
        /// tile units must fit.
        /// </summary>
        public void UpdateAlphanumericVisibility()
        {
            var showAlphanum = ShouldDisplayAlphanumeric;
            var showRightAndBottomAlphanum = ShouldDisplayRightAndBottomAlphanum && showAlphanum;
            
            topGridLayoutGroup.gameObject.SetActive(showAlphanum);
            leftGridLayoutGroup.gameObject.SetActive(showAlphanum);
            rightGridLayoutGroup.gameObject.SetActive(showRightAndBottomAlphanum);
            bottomGridLayoutGroup.gameObject.SetActive(showRightAndBottomAlphanum);
            
            UpdateUi(false, true);
        }

        private float AlphanumColLineThickness =>
            CurrentTileSide * ALPHA_NUM_CELL_FACTOR; // Exactly 2/3rd

        /// <summary>
        /// Example on desktop with both strips: each axis needs 15 + 2 × 2/3 ≈ 16.33 tile units. A
        /// 600 × 500 container with spacing 10 leaves 590 and 490, giving min(36.1, 30.0) ≈ 30
        /// before pixel snapping. The smaller axis wins, so tiles stay square and fit.
        /// </summary>
        private void UpdateCellSize()
        {
            var containerRect = containerRectTransform.rect;
            var containerSize = containerRect.size;
            
            // A zero size occurs before Unity's first layout; the pending flag makes LateUpdate
            // retry.
            if (containerSize.x <= 0f || containerSize.y <= 0f)
            {
                IsCellSizeUpdatePending = true;
                return;
            }

            var showAlphanum = ShouldDisplayAlphanumeric;
            var showRightAndBottomAlphanum = ShouldDisplayRightAndBottomAlphanum && showAlphanum;
            
            var spacing = LayoutTool.OverallBlankSpaceBetweenTiles;
            var availableHeight = containerSize.y - spacing;
            var availableWidth = containerSize.x - spacing;
            if (availableWidth <= 0 || availableHeight <= 0)
            {
                // Too soon (zero size) - will recalculate next frame or on next enable
                IsCellSizeUpdatePending = true;
                return;
            }
            
            // Left and right strips add to the column count, top and bottom to the line count; the
            // same flags drive both, so the two totals are equal.
            var numColsInCellBoard = 15;
            var numColsInCellAlphanum = 0f;
            if (showAlphanum)
            {
                numColsInCellAlphanum += ALPHA_NUM_CELL_FACTOR;
            }
            if (showRightAndBottomAlphanum)
            {
                numColsInCellAlphanum += ALPHA_NUM_CELL_FACTOR;
            }
            
            var numLinesInCellBoard = 15;
            var numLinesInCellAlphanum = 0f;
            if (showAlphanum)
            {
                numLinesInCellAlphanum += ALPHA_NUM_CELL_FACTOR;
            }
            if (showRightAndBottomAlphanum)
            {
                numLinesInCellAlphanum += ALPHA_NUM_CELL_FACTOR;
            }
            
            var totalColsInCells = numColsInCellBoard + numColsInCellAlphanum;
            var totalLinesInCells = numLinesInCellBoard + numLinesInCellAlphanum;

            var size = Mathf.Min(availableWidth / totalColsInCells,
                availableHeight / totalLinesInCells);

            var isPlaying = Application.isPlaying;
            // Editor previews never shrink, since isPlaying is false there and IsTinyBoard needs
            // Init.
            var shrinkFactor = PlatformTool.IsMobile && isPlaying && IsTinyBoard ? TinyBoardTileScale : 1f;
            
            var side = LayoutTool.GetPxPerfectValue(size * shrinkFactor, LayoutTool.PixelPerfectMode.Floor, true);
            
            // Avoid negative column sizes - since this function will still be executed in some cases when preview is Off
            if (side < 0)
            {
                side = 0;
            }

            CurrentTileSide = side;

            // For a 30 px side and spacing 10, the board is 460 px.
            var boardSide = 15 * CurrentTileSide + spacing; // 15 square sides plus the blank space

            var alphanumColLineThickness = AlphanumColLineThickness;

            var cellSize = new Vector2(CurrentTileSide, CurrentTileSide);
            boardGridLayoutGroup.cellSize = cellSize;

            // Row strips get cells as wide as a tile and as tall as the strip; column strips swap
            // the two, so each label lines up with a tile.
            var alphanumRowCellSize = new Vector2(side, alphanumColLineThickness);
            var alphanumColCellSize = new Vector2(alphanumColLineThickness, side);

            if (showAlphanum)
            {
                topGridLayoutGroup.cellSize = alphanumRowCellSize;
            }

            if (showRightAndBottomAlphanum)
            {
                bottomGridLayoutGroup.cellSize = alphanumRowCellSize;
            }

            if (showAlphanum)
            {
                leftGridLayoutGroup.cellSize = alphanumColCellSize;
            }

            if (showRightAndBottomAlphanum)
            {
                rightGridLayoutGroup.cellSize = alphanumColCellSize;
            }
            
            // The strips share the board's column spacing so their labels stay aligned with the
            // tiles.
            var spacingPxPerfect = LayoutTool.BoardGridViewColumnSpacing;
            
            UpdateAlphanumericSpacing(spacingPxPerfect);
            
            boardGridLayoutGroup.spacing = new Vector2(spacingPxPerfect, spacingPxPerfect);

            // Update size of internal containers - using pixel-perfect values
            boardRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, boardSide);
            boardRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, boardSide);
            topRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, boardSide);
            // Default anchoredPosition position works.
            topRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, alphanumColLineThickness);
            bottomRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, boardSide);
            bottomRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, alphanumColLineThickness);
            leftRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, alphanumColLineThickness);
            leftRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, boardSide);
            rightRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, alphanumColLineThickness);
            rightRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, boardSide);

            boardRectTransform.anchoredPosition = Vector2.zero;
            // Strip centres sit half the board plus half a strip from the board centre, e.g. 460 /
            // 2 + 20 / 2 = 240 px.
            var distFromCenterToInsideBoardAlphanumContainers =
                boardSide / 2f + alphanumColLineThickness / 2f;
            if (showAlphanum)
            {
                topRectTransform.anchoredPosition = new Vector2(0f, distFromCenterToInsideBoardAlphanumContainers);
            }

            if (showRightAndBottomAlphanum)
            {
                bottomRectTransform.anchoredPosition = new Vector2(0f, -distFromCenterToInsideBoardAlphanumContainers);
            }

            if (showAlphanum)
            {
                leftRectTransform.anchoredPosition = new Vector2(-distFromCenterToInsideBoardAlphanumContainers, 0f);
            }

            if (showRightAndBottomAlphanum)
            {
                rightRectTransform.anchoredPosition = new Vector2(distFromCenterToInsideBoardAlphanumContainers, 0f);
            }

            // Visual impression: game board font is a bit larger
            var alphanumFontSize = alphanumColLineThickness * (3 / 5f);
            // Labels use 3/5 of the strip thickness, e.g. 20 gives 12.
            if (showAlphanum)
            {
                topAlphaNumLayout.SetFontSize(alphanumFontSize);
            }

            if (showRightAndBottomAlphanum)
            {
                bottomAlphaNumLayout.SetFontSize(alphanumFontSize);
            }

            if (showAlphanum)
            {
                leftAlphaNumLayout.SetFontSize(alphanumFontSize);
            }

            if (showRightAndBottomAlphanum)
            {
                rightAlphaNumLayout.SetFontSize(alphanumFontSize);
            }

            // The pause and flash layers resize after the grids have their new sizes.
            pauseLayer.UpdateSize();
            flashLayer.UpdateSize();
            
            if (Application.isPlaying) // Not in editor
            {
                UpdateAllTiles();
            }

            // The snapshot is recorded only at the end of a completed pass, so the early returns
            // leave the pending flag in charge.
            LastContainerSize = containerSize;
            LastCanvasScaleFactor = canvas.scaleFactor;
            IsCellSizeUpdatePending = false;
        }

        /// <summary>
        /// Desktop only; in the editor the strips always show for preview, and in play mode the
        /// DisplayAlphanumeric option decides.
        /// </summary>
        private static bool ShouldDisplayAlphanumeric =>
            PlatformTool.IsDesktop && (!Application.isPlaying ||
                                       OptionsTool.IsOptionEnabled(OptionsMenuItem.DisplayAlphanumeric));

        private static bool ShouldDisplayRightAndBottomAlphanum => PlatformTool.IsDesktop;

        public float CurrentTileSide { get; private set; }

        /// <summary>
        /// Indexed as [line, column] and filled by Init; entries stay null before that.
        /// </summary>
        private BoardTile[,] BoardTiles { get; } = new BoardTile[15, 15];

        private float LastCanvasScaleFactor { get; set; } = -1f;

        /// <summary>
        /// Strip visibility and layout are refreshed with GameUiManager set. Old children and
        /// references are then cleared before the 225 tiles are built line by line, each with its
        /// forced square text color.
        /// </summary>
        public void Init(GameUiManager gameUiManager, DragLayout dragLayout, Board.Board board)
        {
            GameUiManager = gameUiManager;

            UpdateAlphanumericVisibility();

            LayoutTool.ClearChildren(gameObject);
            Array.Clear(BoardTiles, 0, BoardTiles.Length);

            for (var lineIndex = 0; lineIndex < 15; lineIndex++)
            {
                for (var colIndex = 0; colIndex < 15; colIndex++)
                {
                    var textColor = gameUiManager.GetForcedSquareTileColor(lineIndex, colIndex);
                    
                    var boardTile = InstantiateTile(gameUiManager, dragLayout, board, lineIndex, colIndex, textColor);

                    BoardTiles[lineIndex, colIndex] = boardTile;
                }
            }
        }

        private void UpdateAlphanumericSpacing(float spacing)
        {
            topGridLayoutGroup.spacing = new Vector2(spacing, spacing);
            bottomGridLayoutGroup.spacing = new Vector2(spacing, spacing);
            leftGridLayoutGroup.spacing = new Vector2(spacing, spacing);
            rightGridLayoutGroup.spacing = new Vector2(spacing, spacing);
        }

        private BoardTile InstantiateTile(GameUiManager gameUiManager, DragLayout dragLayout, Board.Board board,
            int lineIndex, int colIndex, Color tileTextColor)
        {
            var boardTile = InstantiateTool.InstantiatePrefab<BoardTile>(boardTilePrefab, gameObject);
            boardTile.Init(gameUiManager, dragLayout, this, board, lineIndex, colIndex, tileTextColor);
            
            return boardTile;
        }

        private void UpdateAllTiles()
        {
            // Propagate the new width / span to every tile already placed on the board
            for (var lineIndex = 0; lineIndex < 15; lineIndex++)
            {
                for (var colIndex = 0; colIndex < 15; colIndex++)
                {
                    var boardTile = BoardTiles[lineIndex, colIndex];

                    if (boardTile == null)
                    {
                        continue;
                    }
                    
                    boardTile.UpdateTileLayout();
                }
            }
        }

        /// <summary>
        /// Coordinates that are out of range, or whose tile is not yet created, are ignored.
        /// </summary>
        public void UpdateTile(Board.Board board, int lineIndex, int colIndex, SquareMove userWordStartSquare,
            Color tileTextColor)
        {
            var boardTile = GetTileAt(lineIndex, colIndex);

            if (boardTile != null)
            {
                boardTile.UpdateTile(board, lineIndex, colIndex, userWordStartSquare, tileTextColor);
            }
        }

        /// <summary>
        /// Returns null outside 0–14 on either axis, or before Init has filled the cell.
        /// </summary>
        public BoardTile GetTileAt(int lineIndex, int colIndex)
        {
            if (lineIndex < 0 || lineIndex >= 15 || colIndex < 0 || colIndex >= 15)
            {
                return null;
            }

            return BoardTiles[lineIndex, colIndex];
        }

        public void SetBackgroundColor(Color color)
        {
            backgroundImage.color = color;
        }

        // Separated tiles update and UI update: there are times we need to update the tiles but not the rest
        public void UpdateUi(bool updateTiles, bool updateCellSize)
        {
            // A cell-size pass already updates all tiles in play mode, so the else branch keeps
            // the tiles from updating twice.
            if (updateCellSize)
            {
                UpdateCellSize();
            }
            else if (updateTiles)
            {
                UpdateAllTiles();
            }
        }

        /// <summary>
        /// A size change above 0.01 px on either axis, or any change in canvas scale, triggers a
        /// new pass; the -1 start value makes the first check differ.
        /// </summary>
        private bool ShouldRefreshCellSize()
        {
            var current = containerRectTransform.rect.size;
            if (Mathf.Abs(current.x - LastContainerSize.x) > 0.01f || Mathf.Abs(current.y - LastContainerSize.y) > 0.01f)
            {
                return true;
            }

            return !Mathf.Approximately(canvas.scaleFactor, LastCanvasScaleFactor);
        }

        public float CurrentBoardSide => GetCurrentBoardSide();

        /// <summary>
        /// Without includeAlphanum this is the grid alone, e.g. 460 px; with both strips shown, 2 ×
        /// 20 is added, giving 500.
        /// </summary>
        private float GetCurrentBoardSide(bool includeAlphanum = false)
        {
            var alphanumLinesAndColsSize = 0f;
            if (includeAlphanum && ShouldDisplayAlphanumeric)
            {
                alphanumLinesAndColsSize +=
                    (ShouldDisplayRightAndBottomAlphanum ? 2 : 1) * AlphanumColLineThickness; 
            }

            return 15 * CurrentTileSide + LayoutTool.OverallBlankSpaceBetweenTiles + alphanumLinesAndColsSize;
        }
    }
}
