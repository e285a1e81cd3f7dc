/*
 * HandTile draws one slot of the player's letter rack, sized by GameUiManager, and can show a
 * translucent highlight overlay that is created the first time it is needed.
 * HandTileSelectionHandler, which each HandTile adds to itself in Init, lets a mobile player press
 * a filled tile and slide across neighbouring filled tiles to pick a run of letters while entering
 * a word. Each change to the selection is sent to GameUiManager.ShowHandTouchPreview, which may
 * shorten it. On release, the selected indices go to TryAddLettersFromHand. The handler registers
 * with GameUiManager while pressed and unregisters on release or disable.
 */
using System.Collections.Generic;
using Managers.UiManager;
using Platforms;
using Tools;
using UiUtils;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Game.Tile
{
	public class HandTile : BaseTile
	{
		/// <summary>
		/// Given the same preferred width and height, so the tile is square.
		/// </summary>
		public LayoutElement tileLayoutElement;

        GameUiManager GameUiManager { get; set; }
        
		bool IsSpecHandLetters { get; set; }
        public int HandTileIndex { get; private set; }
        Image TouchHighlightImage { get; set; }

		/// <summary>
		/// GameUiManager must be set before anything reads TileWidth or LetterTileColor, both of
		/// which depend on it. An existing selection handler is reused instead of adding a second
		/// one.
		/// </summary>
		public void Init(DragLayout dragLayout, bool isSpecHandLetters, int handTileIndex)
		{
			GameUiManager = GameUiManagerLocator.Get();
			Init(dragLayout);
			IsSpecHandLetters = isSpecHandLetters;
            HandTileIndex = handTileIndex;

            var handTileSelectionHandler = GetComponent<HandTileSelectionHandler>();
            if (handTileSelectionHandler == null)
            {
                handTileSelectionHandler = gameObject.AddComponent<HandTileSelectionHandler>();
            }
            handTileSelectionHandler.Init(this);

			SetIsEmpty();
			UpdateTileLayout();
		}

		protected override float TileWidth => GameUiManager.GetHandTileWidth(IsSpecHandLetters);

		/// <summary>
		/// Empty slots are white on desktop and a parsed green-grey elsewhere. Filled tiles turn to
		/// the mobile blue only on mobile during a replay.
		/// </summary>
		protected override Color LetterTileColor
		{
			get
			{
				if (!IsFilled)
				{
					return PlatformTool.IsDesktop? Color.white : Colors.TryParseRgbaColor("#ABC8AB");
				}

				return PlatformTool.IsMobile && GameUiManager.IsInReplay
					? Colors.MobileBlueButtonsBackgroundColor
					: base.LetterTileColor;
			}
		}

		protected override bool ShouldDisplayForeground => GameUiManager.ShouldDisplayHandLettersForeground;

		public override void UpdateTileLayout()
		{
			var tileWidth = TileWidth;
			tileLayoutElement.preferredWidth = tileWidth;
			tileLayoutElement.preferredHeight = tileWidth;

			base.UpdateTileLayout();
		}

        /// <summary>
        /// Index -1 marks the copy that follows the pointer, so TileDragHandler.CanStartDrag
        /// refuses to start a drag from it. Its size is set on the RectTransform using the standard
        /// hand width, not the spectator width.
        /// </summary>
        public void InitAsDragged(DragLayout dragLayout, BaseTile baseTile)
        {
            Init(dragLayout, false, -1);
            if (baseTile.Letter != null)
            {
                SetIsFilled((char)baseTile.Letter);
            }
            else
            {
                SetIsEmpty();
            }

            Vector2 sizeDelta = GetComponent<RectTransform>().sizeDelta;
            float handTileWidth = GameUiManager.GetHandTileWidth(false);
            sizeDelta.x = handTileWidth;
            sizeDelta.y = handTileWidth;
            GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Returns early when asked to hide a highlight that was never created, so no overlay
        /// object is built just to stay hidden.
        /// </summary>
        public void SetTouched(bool touched)
        {
            if (TouchHighlightImage == null && !touched)
            {
                return;
            }

            EnsureTouchHighlight();
            TouchHighlightImage.gameObject.SetActive(touched);
        }

        public void ClearTouched()
        {
            if (TouchHighlightImage != null)
            {
                TouchHighlightImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Built once as the last child, so it draws above the tile, and stretched to the tile's
        /// full rect. raycastTarget is off so the overlay does not capture the pointer events the
        /// handler needs. It starts hidden.
        /// </summary>
        void EnsureTouchHighlight()
        {
            if (TouchHighlightImage != null)
            {
                return;
            }

            var touchHighlightObject = new GameObject("TouchHighlight", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            touchHighlightObject.transform.SetParent(transform, false);
            touchHighlightObject.transform.SetAsLastSibling();

            TouchHighlightImage = touchHighlightObject.GetComponent<Image>();
            TouchHighlightImage.raycastTarget = false;
            TouchHighlightImage.color = Colors.WithAlpha(Color.white, 0.5f);
            TouchHighlightImage.sprite = Resources.Load<Sprite>(UiTool.GetBackgroundFilepath("white_rounded_background"));
            TouchHighlightImage.type = Image.Type.Sliced;
            TouchHighlightImage.pixelsPerUnitMultiplier = 3.5f;

            RectTransform rectTransform = TouchHighlightImage.rectTransform;
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;

            touchHighlightObject.SetActive(false);
        }
	}

    public class HandTileSelectionHandler : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        /// <summary>
        /// Holds hand indices in selection order, from the pressed tile outward, so the order is
        /// descending when the drag goes left.
        /// </summary>
        readonly List<int> SelectedTileIndices = new List<int>();

        HandTile HandTile { get; set; }
        bool IsPressed { get; set; }

        public IReadOnlyList<int> SelectedHandTileIndices => SelectedTileIndices;

        public void Init(HandTile handTile)
        {
            HandTile = handTile;
        }

        /// <summary>
        /// A gesture starts only on a handled pointer, while the session is interactive, a word is
        /// being entered and the pressed slot holds a letter. The selection then begins as this
        /// single tile.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!CanHandlePointer(eventData))
            {
                return;
            }

            GameUiManager gameUiManager = GameUiManagerLocator.Get();
            if (!gameUiManager.CanInteractWithGameSession || !gameUiManager.TrainingManager.IsEnteringWord ||
                !gameUiManager.HandLetters.GetLetterAt(HandTile.HandTileIndex).HasValue)
            {
                return;
            }

            IsPressed = true;
            gameUiManager.RegisterHandTileSelectionHandler(this);
            UpdateSelectedTiles(HandTile.HandTileIndex, HandTile.HandTileIndex);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!IsPressed || !CanHandlePointer(eventData))
            {
                return;
            }

            UpdatePreviewFromPointer(eventData);
        }

        /// <summary>
        /// The indices are copied before ClearSelectedTiles empties the list. Letters are added
        /// only if the release point still lies within the tile row.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsPressed)
            {
                return;
            }

            IsPressed = false;
            bool validateWord = CanHandlePointer(eventData) && UpdatePreviewFromPointer(eventData);
            List<int> selectedIndicesSnapshot = new List<int>(SelectedTileIndices);
            ClearSelectedTiles();

            if (validateWord)
            {
                GameUiManagerLocator.Get().TryAddLettersFromHand(selectedIndicesSnapshot);
            }

            GameUiManagerLocator.Get().UnregisterHandTileSelectionHandler(this);
        }

        /// <summary>
        /// Resets the gesture without unregistering from GameUiManager.
        /// </summary>
        public void CancelCurrentGesture()
        {
            IsPressed = false;
            ClearSelectedTiles();
        }

        /// <summary>
        /// Converts the pointer position into the pressed tile's local space. The horizontal
        /// distance is then counted in tile widths. For example, with width 100 and local x -160,
        /// RoundToInt(1.6) is 2, so the active index is the pressed index minus 2. A point farther
        /// than half the height above or below the pivot clears the selection and returns false.
        /// </summary>
        bool UpdatePreviewFromPointer(PointerEventData eventData)
        {
            if (!(HandTile.transform is RectTransform tileRect) || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    tileRect,
                    eventData.position,
                    eventData.pressEventCamera,
                    out Vector2 localPoint))
            {
                ClearSelectedTiles();
                return false;
            }

            float tileWidth = tileRect.rect.width;
            if (tileWidth <= 0f || Mathf.Abs(localPoint.y) > tileRect.rect.height * 0.5f)
            {
                ClearSelectedTiles();
                return false;
            }

            int tileOffset = Mathf.RoundToInt(Mathf.Abs(localPoint.x) / tileWidth);
            var activeIndex = HandTile.HandTileIndex + (localPoint.x >= 0f ? tileOffset : -tileOffset);
            UpdateSelectedTiles(HandTile.HandTileIndex, activeIndex);
            return true;
        }

        /// <summary>
        /// Walks from the first index toward the last one and stops at the rack edge, at the first
        /// empty slot, or on reaching the last index. For example, first 3, last 6 and slot 5 empty
        /// selects 3 and 4. The preview then returns how many it accepts, and the extra trailing
        /// tiles are unhighlighted and removed.
        /// </summary>
        void UpdateSelectedTiles(int firstTileIndex, int lastTileIndex)
        {
            ClearSelectedTiles();

            GameUiManager gameUiManager = GameUiManagerLocator.Get();
            int step = lastTileIndex >= firstTileIndex ? 1 : -1;

            for (int tileIndex = firstTileIndex;
                 tileIndex >= 0 && tileIndex < gameUiManager.HandLetters.MaxLettersNumber;
                 tileIndex += step)
            {
                if (!gameUiManager.HandLetters.GetLetterAt(tileIndex).HasValue)
                {
                    break;
                }

                gameUiManager.GetHandTile(tileIndex).SetTouched(true);
                SelectedTileIndices.Add(tileIndex);

                if (tileIndex == lastTileIndex)
                {
                    break;
                }
            }

            int acceptedSelectionCount = gameUiManager.ShowHandTouchPreview(this, SelectedTileIndices);
            while (SelectedTileIndices.Count > acceptedSelectionCount)
            {
                int tileIndex = SelectedTileIndices[SelectedTileIndices.Count - 1];
                gameUiManager.GetHandTile(tileIndex).ClearTouched();
                SelectedTileIndices.RemoveAt(SelectedTileIndices.Count - 1);
            }
        }

        /// <summary>
        /// Returns at once when nothing is selected, so no preview refresh is triggered. The range
        /// check protects GetHandTile from indices outside the rack.
        /// </summary>
        void ClearSelectedTiles()
        {
            if (SelectedTileIndices.Count == 0)
            {
                return;
            }

            GameUiManager gameUiManager = GameUiManagerLocator.Get();
            foreach (int selectedIndex in SelectedTileIndices)
            {
                if (selectedIndex >= 0 && selectedIndex < gameUiManager.HandLetters.MaxLettersNumber)
                {
                    gameUiManager.GetHandTile(selectedIndex).ClearTouched();
                }
            }

            SelectedTileIndices.Clear();
            gameUiManager.RefreshHandTouchPreview();
        }

        /// <summary>
        /// Only mobile builds handle these gestures, and only touches (pointerId 0 or above) or the
        /// left mouse button.
        /// </summary>
        static bool CanHandlePointer(PointerEventData eventData)
        {
            return PlatformTool.IsMobile
                && (eventData.pointerId >= 0 || eventData.button == PointerEventData.InputButton.Left);
        }

        /// <summary>
        /// GameUiManagerLocator.Get() may return null here, hence the null-conditional call.
        /// </summary>
        void OnDisable()
        {
            IsPressed = false;
            ClearSelectedTiles();
            GameUiManagerLocator.Get()?.UnregisterHandTileSelectionHandler(this);
        }
    }
}
