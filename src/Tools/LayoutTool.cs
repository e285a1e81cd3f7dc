using System;
using Managers.Menus;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Tools
{
    public static class LayoutTool
    {
        private const int SPEC_HAND_TILE_WIDTH = 40;
        private const float TabletLeftLayoutWidthRatio = 0.4f;
        private const int TabletMaxHandTileHeight = 120;
        public const int BaseButtonHeight = 70;
        public const int MobileRoundButtonHeight = 70;
        // We add an increase of 40% for classic game screen "hand letter" size, by increasing the side size of these letters
        private const float CLASSIC_HAND_LETTERS_INCREASED_SCALE = 1.4f;
        // 6% is the default desktop screen percentage of the canvas taken by the side of one hand letter
        private const float HAND_LETTER_TILE_SIDE_DESKTOP_SCREEN_HEIGHT_FACTOR = 0.06f;
        public const int MobileRoomMastersLayoutHeight = 120;
        public const int TabletRightLayoutWidth = 70;
        /// <summary>
        /// Declared here but read by no code in this file.
        /// </summary>
        private const bool UseMinimumUnityUnitForPhoneBoardGridSpacing = true;

        #region CommandPalette

        /// <summary>
        /// Height of every main-column primary action button on phone-sized mobile screens
        /// (Chat, Reprendre ou changer de letters, Zap, Menu Principal, Envoyer, Passer).
        /// </summary>
        public const int MAIN_MENU_NEW_BUTTON_HEIGHT = 120;

        /// <summary>Width of the side column action icons.</summary>
        public const int ACTION_SIDE_NEW_BUTTON_WIDTH = 84;
        
        /// <summary>Mutualised between the desktop for (top, right, bottom, or left-layout width or height) & the mobile Wizard and Actions buttons (top, bottom padding) margins</summary>
        public const int INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT = 10;
        
        /// <summary>Spacing between hand lettes is reduced here for mobile devices to save some horizontal space</summary>
        public const int MOBILE_HAND_LETTERS_SPACING = 4;

        #endregion CommandPalette
        /// <summary>
        /// On mobile the flag is always true; desktop honours the option.
        /// </summary>
        private static bool IncreaseHandLettersSize
        {
            get
            {
                // Always increase size on mobile OR when the option is enabled on any other platform
                return PlatformTool.IsMobile || OptionsTool.IsOptionEnabled(OptionsMenuItem.IncreaseHandLettersSize);
            }
        }

        public static int GetHandTileWidth(int pulledLettersNumber, bool isSpecHandLayout = false)
        {
            // Assume available width
            if (isSpecHandLayout)
            {
                return SPEC_HAND_TILE_WIDTH;
            }

            // On desktop the tile side ignores the letter count: a 1080 high canvas gives
            // floor(1080 × 0.06 × 1.4) = 90 with the option on, 64 without.
            if (PlatformTool.IsDesktop) // desktop, like mac
            {
                // Driven by the side of one hand letter, a share of the canvas height
                return Mathf.FloorToInt(CanvasManagerLocator.Get().CanvasSize.y
                    * HAND_LETTER_TILE_SIDE_DESKTOP_SCREEN_HEIGHT_FACTOR
                    * (IncreaseHandLettersSize ? CLASSIC_HAND_LETTERS_INCREASED_SCALE : 1f));
            }

            float availableCenterLayoutWidth = CanvasManagerLocator.Get().CanvasSize.x;
            // Worked phone example: 1080 wide canvas, 7 letters gives (1080 − 20 − 6×4) / 7 = 148.
            // pulledLettersNumber must be above 0 or this divides by zero.
            int candidateMaxWidth = (int)((PlatformTool.IsTablet
                        // subtract remaining visible side columns and margins inside the layout
                        ? GetTabletCenterLayoutWidth(availableCenterLayoutWidth - 2 * INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT
                            - 2 * INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT - TabletRightLayoutWidth)
                        // subtract margins inside the layout
                        : (availableCenterLayoutWidth - 2 * INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT))
                    // add spacings between letters
                    - MOBILE_HAND_LETTERS_SPACING * (pulledLettersNumber - 1))
                / pulledLettersNumber;

            // Tablet tiles never exceed 120 units.
            return PlatformTool.IsTablet
                // capped on tablets
                ? Math.Min(TabletMaxHandTileHeight, candidateMaxWidth)
                // uncapped on phones
                : candidateMaxWidth;
        }

        public static float GetTabletLeftLayoutWidth(float availableWidth)
        {
            // Negative widths clamp to 0, so the left column never comes out negative.
            return Mathf.Max(0f, availableWidth) * TabletLeftLayoutWidthRatio;
        }

        private static float GetTabletCenterLayoutWidth(float availableWidth)
        {
            float boundedWidth = Mathf.Max(0f, availableWidth);
            return boundedWidth - GetTabletLeftLayoutWidth(boundedWidth);
        }

        /// <summary>
        /// Accumulated unused board width reserved between adjacent square tiles.
        /// This is layout policy, not tile geometry: measuring avatars, tiles and words must not consume it.
        /// </summary>
        public static float OverallBlankSpaceBetweenTiles
        {
            get
            {
                // Fourteen gaps, one per pair of adjacent tiles on a 15 column board.
                return 14f * BoardGridViewColumnSpacing;
            }
        }

        /// <summary>
        /// Reusable blue-line width between adjacent GridView cells, expressed in Unity layout units.
        /// </summary>
        public static float BoardGridViewColumnSpacing => GetPxPerfectValue(1f, PixelPerfectMode.Ceil);


        /// <summary>
        /// To keep up with current physical pixel size, also known as device pixel ratio, using ceil or round mode allows to cover the pixel floor problem.
        /// <p>The floor problem is characterized by layout pxSize all forced to 0 through forceFloorPxSize*</p>
        /// <p>Ex : if there are 7 columns in a DynamicGridView, with a width of 58, a candidate forceFloorPxSize = 58/7 ~= 9.35 >> floor(9.35) = 9 != 9.35
        /// <p>(58/7) without ceiling can cause lack of precision but makes three columns of margin</p>
        /// <p>With ceiling doesnt + lack of precision on px size floor to a unit size of side-margin more</p></p>
        /// </summary>
        /// <param name="pixelPerfectMode"></param>
        /// <param name="value"></param>
        /// <param name="forceEvenPixelCount">
        /// When true, the resulting pixel span is made even. Used for margins between two equally-split
        /// regions (e.g. the two halves of a word's tiles around a notch): with an odd pixel span
        /// value/2 (e.g. 141/2) can sit on a half-pixel Unity boundary and round inconsistently on
        /// each side between layouts, which makes one side's shift register on the left/right tile
        /// scale while the other self-corrects. A pixel size is an average over a pixel span, so
        /// dropping one pixel to reach the next even span keeps it within 1px of the value.
        /// </param>
        /// <returns></returns>
        public static float GetPxPerfectValue(float value, PixelPerfectMode pixelPerfectMode = PixelPerfectMode.Floor, bool forceEvenPixelCount = false)
        {
            // The value is snapped to whole physical pixels, then turned back into canvas units by
            // dividing by the scale factor.
            float scaleFactor = CanvasManagerLocator.Get().canvas.scaleFactor;
            var scaledValue = value * scaleFactor;
            var pixelCount = pixelPerfectMode switch
            {
                PixelPerfectMode.Floor => Mathf.FloorToInt(scaledValue),
                PixelPerfectMode.Round => Mathf.RoundToInt(scaledValue),
                PixelPerfectMode.Ceil => Mathf.CeilToInt(scaledValue),
                _ => throw new ArgumentOutOfRangeException(nameof(pixelPerfectMode), pixelPerfectMode, null)
            };

            // At least one pixel.
            int cappedCount = Mathf.Max(1, pixelCount);
            // Goes down to the even count, never up; a single pixel is left as is.
            if (forceEvenPixelCount && cappedCount > 1 && cappedCount % 2 != 0)
            {
                // Step one pixel back down to the even span below rather than up past the value.
                cappedCount--;
            }

            // Example: value 1 at scale factor 2.5 gives 2.5 pixels, ceil 3, so 1.2 units.
            return cappedCount / scaleFactor;
        }

        /// <summary>
        /// Position of a tile whose side <paramref name="tileSide"/> (a value already folded into the
        /// shared 1px gap via <see cref="GridViewScaleController.TileSidePx"/>) sits at column
        /// <paramref name="tileIndex"/> along a GridView axis. This is the single geometric formula
        /// both the measure (<see cref="GridViewScaleController.BoardGridViewWidth"/>) and the render
        /// (<see cref="GridViewScaleController.UpdateGridViewColumns"/> /
        /// <see cref="GridViewScaleController.PositionRemainderTilesOnSharedCenter"/>) go through, so
        /// every backend derives tile spacing from one place instead of recomputing its own idea of it.
        /// </summary>
        public static float GetTilePositionInBoard(float tileSide, int tileIndex)
        {
            // Index 0 sits at 0; each later tile moves by one side plus one grid gap.
            return tileIndex * (tileSide + BoardGridViewColumnSpacing);
        }

        /// <summary>
        ///     Supprime les enfants du container, sauf l'objet exclu
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="excludedObject"></param>
        public static void ClearChildren(GameObject parent, GameObject excludedObject = null)
        {
            foreach (Transform child in parent.transform)
            {
                // Destroy is deferred to the end of the frame, so the children stay present while
                // the loop runs.
                if (excludedObject == null || child.gameObject != excludedObject)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }

        public static void ScrollToTop(ScrollRect scrollRect)
        {
            // 1 is the top of a ScrollRect and 0 the bottom.
            scrollRect.verticalNormalizedPosition = 1;
        }

        public static void ScrollToBottom(ScrollRect scrollRect)
        {
            scrollRect.verticalNormalizedPosition = 0;
        }

        public static Thickness mobilePlayersAndMenuLayoutPadding => new(INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT);

        public static Thickness mobileHandLettersLayoutMargin =>
            new(
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT,
                0,
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT,
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT
            );

        public static Thickness mobileRoundButtonsLayoutPadding => new(INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT, 0);

        public static Thickness mobileWordAndDictLayoutPadding => new(INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT, 0);

        public static Thickness mainMenuLayoutPadding => new(20, 0, 20, 20);

        public static Thickness mainMenuNotConnectedLayoutPadding => new(20, SPEC_HAND_TILE_WIDTH);

        public static Thickness mobileRoomMasterButtonsLayoutPadding =>
            new(
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT,
                0,
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT,
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT
            );

        public static Thickness tableMainLayoutLayoutPadding =>
            new(
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT,
                0,
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT,
                INSIDE_MOBILE_MAIN_LAYOUT_PADDING_INT
            );

        public static void SetNewParent(GameObject child, GameObject newParent)
        {
            // worldPositionStays is false so local values are kept, then the position is zeroed on
            // the new parent.
            child.transform.SetParent(newParent.transform, false);
            child.transform.localPosition = Vector3.zero;
        }

        public static void SafeDestroy(Object obj)
        {
            // Unity's overloaded null check also catches objects that were already destroyed.
            if (obj == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Object.Destroy(obj);
            }
            else
            {
                Object.Destroy(obj);
            }
        }

        public enum PixelPerfectMode
        {
            Floor = 0,
            Round = 1,
            Ceil = 2
        }
    }
}
