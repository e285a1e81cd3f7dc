/*
 * Drives drag and drop of letter tiles between the hand and the board. A drag starts in
 * TryInitDragFromHand or TryInitDragFromBoard. Each records the origin, the letter and its joker
 * flag, spawns a visual clone under this object, then has GameUiManager remove the letter from
 * where it was. While the drag lasts, UpdateDrag moves the clone to the pointer and raycasts to
 * choose the current target: a hand index or a board tile. Hovering the hand shifts the hand
 * letters so an empty slot sits under the pointer. EndDrag drops the letter on that target or
 * falls back to its origin, then DiscardDrag destroys the clone and clears all the shared drag
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Tile;
using Managers.UiManager;
using Tools;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UiUtils
{
    public class DragLayout : MonoBehaviour
    {
        /// <summary>
        /// Rectangle that pointer screen positions are mapped into; the mapped local point becomes
        /// the clone's anchoredPosition.
        /// </summary>
        public RectTransform rectTransform;

        /// <summary>
        /// Supplies the camera for screen-to-local conversion; if it is unset, a null camera is
        /// used.
        /// </summary>
        [SerializeField] private CanvasManager canvasManager;

        /// <summary>
        /// Prefab instantiated as the floating clone that follows the pointer.
        /// </summary>
        [SerializeField] private GameObject handTilePrefab;

        private RectTransform DragRect { get; set; }
        private CanvasGroup  DragCanvasGroup { get; set; }

        // Destination in hand (index) or board (BoardTile)
        private int BasePickedHandTileIndex { get; set; } = -1;
        /// <summary>
        /// Index of the hand slot currently kept empty under the pointer; -1 when the pointer is
        /// not over the hand.
        /// </summary>
        private int CurrentDropHandTargetIndex { get; set; } = -1;

        private BoardTile BasePickedBoardTile { get; set; }
        private BoardTile CurrentDropBoardTileTarget { get; set; }

        // Letter
        private char? DraggedLetter { get; set; }
        private bool  DraggedIsJoker { get; set; }

        /// <summary>
        /// A drag is active exactly while a letter is stored; ResetDragState clears it, which ends
        /// the drag.
        /// </summary>
        public bool IsDragging => DraggedLetter.HasValue;

        private Camera UiCamera => canvasManager == null ? null : canvasManager.Camera;

        private static GameUiManager GameUiManager => GameUiManagerLocator.Get();

        // ----------------------------------------------------------
        // 🔹 START DRAG
        // ----------------------------------------------------------

        public void TryInitDragFromHand(
            TileDragHandler sourceTileHandler,
            int             handTileIndex,
            char            letter,
            bool            isJoker,
            PointerEventData eventData)
        {
            // Ignores a new start while a drag is already running, and ignores an index of -1,
            // which means no slot.
            if (IsDragging || handTileIndex == -1)
            {
                return;
            }

            BasePickedHandTileIndex = handTileIndex;
            // The target starts at the origin so the first hand hover reuses the slot just emptied
            // instead of searching for a hole.
            CurrentDropHandTargetIndex = handTileIndex;

            // Save letter
            DraggedLetter = letter;
            DraggedIsJoker = isJoker;

            CreateDragVisualClone(sourceTileHandler, eventData);

            // Make room
            GameUiManager.PickLetterFromHand(handTileIndex);
        }

        public void TryInitDragFromBoard(
            TileDragHandler sourceTileHandler,
            BoardTile       boardTile,
            char            letter,
            bool            isJoker,
            PointerEventData eventData)
        {
            if (IsDragging || boardTile == null)
            {
                return;
            }

            // Only the board origin is set; BasePickedHandTileIndex stays -1, so
            // WasPickedFromBoard is true and WasPickedFromHand is false.
            BasePickedBoardTile = boardTile;

            CurrentDropBoardTileTarget = boardTile;
            DraggedLetter = letter;
            DraggedIsJoker = isJoker;

            CreateDragVisualClone(sourceTileHandler, eventData);

            // Takes the letter off the board square so that square counts as free while the drag
            // lasts.
            GameUiManager.TakeBackLetter(CurrentDropBoardTileTarget.Square, false);
        }

        private void CreateDragVisualClone(
            TileDragHandler sourceTileHandler,
            PointerEventData eventData)
        {
            // The clone is parented to this layout, so DiscardDrag can destroy it through
            // DragRect.
            HandTile dragTile = InstantiateTool.InstantiatePrefab<HandTile>(handTilePrefab, gameObject);

            dragTile.InitAsDragged(this, sourceTileHandler.baseTile);

            DragRect = dragTile.GetComponent<RectTransform>();

            // Free clone from any drag handlers
            foreach (TileDragHandler eventHandler in dragTile.gameObject.GetComponents<TileDragHandler>())
            {
                Destroy(eventHandler);
            }

            DragCanvasGroup = dragTile.GetComponent<CanvasGroup>();
            // With raycasts not blocked, the clone under the pointer does not hide the hand and
            // board tiles from RaycastAll.
            DragCanvasGroup.blocksRaycasts = false;
            DragCanvasGroup.alpha = 1f;

            // Positions the clone right away so it appears under the pointer and not at the
            // prefab's default spot.
            UpdateDragPosition(eventData);
        }

        // ----------------------------------------------------------
        // 🔹 UPDATE DRAG
        // ----------------------------------------------------------

        public void UpdateDrag(PointerEventData eventData)
        {
            // Once the session no longer accepts input, the drag is dropped: the clone is
            // destroyed and the state is reset, and the letter is not put back anywhere.
            if (!GameUiManager.CanInteractWithGameSession)
            {
                DiscardDrag();
                return;
            }

            if (!IsDragging || DragRect == null)
            {
                return;
            }

            UpdateDragPosition(eventData);
            UpdateCurrentDropTargetIndex(eventData);
        }

        private void UpdateDragPosition(PointerEventData eventData)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform,
                eventData.position,
                UiCamera,
                out Vector2 localPoint
            );
            DragRect.anchoredPosition = localPoint;
        }

        /// <summary>
        /// The first raycast hit that has a TileDragHandler in its parents decides the target, and
        /// only the hand or board tile type matters. A hand hit asks HandLetters to make room at
        /// the hit index, moving the hole from where it currently is. For example, with the hole at
        /// 2 and the pointer over 5, MakeRoomAround(5, 2) runs and the returned indexes are
        /// redrawn; the target then becomes 5. A board hit or no hit clears the hand target.
        /// </summary>
        private void UpdateCurrentDropTargetIndex(PointerEventData eventData)
        {
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);

            int rayHitHandIndex = -1;
            BoardTile rayHitBoardTile = null;

            foreach (TileDragHandler dragTileHandler in raycastResults
                         .Select(result => result.gameObject.GetComponentInParent<TileDragHandler>())
                         .Where(tileHandler => tileHandler != null))
            {
                if (dragTileHandler.baseTile is HandTile)
                {
                    rayHitHandIndex = dragTileHandler.HandIndex;
                    break;
                }

                if (dragTileHandler.baseTile is BoardTile boardTile)
                {
                    rayHitBoardTile = boardTile;
                    break;
                }
            }

            if (rayHitHandIndex != -1)
            {
                // If the pointer comes from the board or from empty space, there is no current
                // hole, so the nearest empty slot to the hit index is used.
                int newHollowIndex =
                    CurrentDropHandTargetIndex != -1
                        ? CurrentDropHandTargetIndex
                        : GetClosestHandLettersHole(rayHitHandIndex);
                ISet<int> tileLettersToUpdate = GameUiManager.HandLetters.MakeRoomAround(rayHitHandIndex, newHollowIndex);
                GameUiManager.UpdateHandUi(tileLettersToUpdate);
                // The origin index follows the hole, so an EndDrag fallback lands there. After a
                // board-started drag hovers the hand, both WasPicked flags are true.
                BasePickedHandTileIndex = rayHitHandIndex;
                CurrentDropHandTargetIndex = rayHitHandIndex;
                CurrentDropBoardTileTarget = null;
            }
            else if (rayHitBoardTile != null)
            {
                CurrentDropHandTargetIndex = -1;
                CurrentDropBoardTileTarget = rayHitBoardTile;
            }
            else
            {
                CurrentDropHandTargetIndex = -1;
                CurrentDropBoardTileTarget = null;
            }
        }

        /// <summary>
        /// Searches outward from tileIndex for an empty hand slot, checking the right side before
        /// the left at each distance. For example, with 7 letters and tileIndex 2, maxOffset is
        /// max(4, 2) = 4. The order checked is 2, 2, 3, 1, 4, 0, 5, 6, and the first empty slot is
        /// returned. It returns -1, after the assertion, when every slot is full.
        /// </summary>
        private static int GetClosestHandLettersHole(int tileIndex)
        {
            // The search reaches far enough to cover the farther end of the hand: either the last
            // index or index 0.
            int maxOffset = Mathf.Max(GameUiManager.StoredPulledLettersNumber - tileIndex - 1, tileIndex);
            for (int offset = 0; offset <= maxOffset; offset++)
            {
                int rightTestIndex = tileIndex + offset;
                if (rightTestIndex < GameUiManager.StoredPulledLettersNumber)
                {
                    if (!GameUiManager.HandLetters.GetLetterAt(rightTestIndex).HasValue)
                    {
                        return rightTestIndex;
                    }
                }

                int leftTestIndex = tileIndex - offset;
                if (leftTestIndex >= 0)
                {
                    if (!GameUiManager.HandLetters.GetLetterAt(leftTestIndex).HasValue)
                    {
                        return leftTestIndex;
                    }
                }
            }

            // No hollow tile found
            AssertTool.ShouldNotBeCalled();
            return -1;
        }

        // ----------------------------------------------------------
        // 🔹 END DRAG
        // ----------------------------------------------------------

        public void EndDrag(bool cancel)
        {
            if (!GameUiManager.CanInteractWithGameSession)
            {
                DiscardDrag();
                return;
            }

            if (!IsDragging)
            {
                return;
            }

            if (cancel)
            {
                // From index 0 the left side only tests slot 0, so a cancelled drag goes into the
                // leftmost empty hand slot. This path does not check whether a round is running.
                int boardClosestHole = GetClosestHandLettersHole(0);
                DropLetterOnHand(boardClosestHole);
            }
            else
            {
                // A normal drop happens only while the training round runs; otherwise the letter
                // is discarded with the clone. The priority is hand target, then board target,
                // then hand origin, then board origin.
                if (DraggedLetter != null && GameUiManager.TrainingManager.IsRoundRunning)
                {
                    // Drop the letter on the hand target
                    if (CurrentDropHandTargetIndex != -1)
                    {
                        DropLetterOnHand(CurrentDropHandTargetIndex);
                    }
                    // Drop the letter on the board target
                    else if (CurrentDropBoardTileTarget != null)
                    {
                        DropLetterOnBoard(CurrentDropBoardTileTarget);
                    }
                    // Nothing in hand target, put it back at the base hollow
                    else if (BasePickedHandTileIndex != -1)
                    {
                        DropLetterOnHand(BasePickedHandTileIndex);
                    }
                    // Nothing on board target, put it back at the base
                    else if (BasePickedBoardTile != null)
                    {
                        DropLetterOnBoard(BasePickedBoardTile);
                    }
                }
            }

            DiscardDrag();
        }

        /// <summary>
        /// Destroys the clone and clears the state, without returning the letter to the hand or the
        /// board.
        /// </summary>
        public void DiscardDrag()
        {
            if (DragRect != null)
            {
                Destroy(DragRect.gameObject);
            }

            ResetDragState();
        }

        // ----------------------------------------------------------
        // 🔹 DROPS
        // ----------------------------------------------------------

        private void DropLetterOnHand(int handTileIndex)
        {
            // An index of -1 or an occupied slot leaves the letter unplaced.
            if (handTileIndex == -1)
            {
                return;
            }

            if (GameUiManager.HandLetters.GetLetterAt(handTileIndex) != null)
            {
                return;
            }

            if (DraggedLetter != null)
            {
                GameUiManager.TryPutBackDraggedLetterInHand(handTileIndex, DraggedLetter.Value, DraggedIsJoker);
            }
        }

        /// <summary>
        /// Before placing, board drops must be allowed and TryEnterOnlineModeWord must succeed;
        /// otherwise the letter goes back to the hand origin. For a drag that began on the board
        /// and never hovered the hand, that index is -1, so DropLetterOnHand places nothing.
        /// </summary>
        private void DropLetterOnBoard(BoardTile boardTile)
        {
            if (DraggedLetter == null || boardTile == null)
            {
                return;
            }

            if (!GameUiManager.CanDropLetterOnBoard())
            {
                DropLetterOnHand(BasePickedHandTileIndex);
                GameUiManager.DisplayTileDroppedOnBoardDialog();
                return;
            }

            if (!GameUiManager.TryEnterOnlineModeWord())
            {
                DropLetterOnHand(BasePickedHandTileIndex);
                return;
            }

            char letter = DraggedLetter.Value;
            bool isJoker = DraggedIsJoker;
            Board.Board board = GameUiManager.Board;
            Board.Square square = boardTile.Square;

            // A letter the user placed on the target square is moved out first. For a
            // board-started drag, it swaps onto the drag's origin square and is then removed from
            // the target. Otherwise it is taken back with TakeBackLetter.
            if (board.GetBoardLetter(square).IsUserAdded)
            {
                if (WasPickedFromBoard)
                {
                    GameUiManager.DropLetterOnBoard(
                        board.GetBoardLetter(square).Letter,
                        board.GetBoardLetter(square).IsJoker,
                        BasePickedBoardTile.Square
                    );
                    board.RemoveTile(square);
                }
                else
                {
                    GameUiManager.TakeBackLetter(square, true);
                }
            }

            // Only a joker dragged from the hand prompts for its letter choice once it lands on
            // the board.
            if (board.IsFree(square))
            {
                GameUiManager.DropLetterOnBoard(letter, isJoker, square);
                if (WasPickedFromHand && isJoker)
                {
                    GameUiManager.ChooseJokerLetterFromDrag(square);
                }
            }
            else
            {
                // The square is still taken, for example by a letter that is not user-added, so
                // the letter returns to its origin. The board origin is tried before the hand
                // origin.
                AssertTool.AssertIsTrue(WasPickedFromBoard || WasPickedFromHand);
                if (WasPickedFromBoard)
                {
                    DropLetterOnBoard(BasePickedBoardTile);
                }
                else if (WasPickedFromHand)
                {
                    DropLetterOnHand(BasePickedHandTileIndex);
                }
            }
        }

        // ----------------------------------------------------------
        // 🔹 HELPERS
        // ----------------------------------------------------------

        private bool WasPickedFromBoard => BasePickedBoardTile != null;

        private bool WasPickedFromHand => BasePickedHandTileIndex != -1;

        /// <summary>
        /// Clearing DraggedLetter is what makes IsDragging false; the other fields go back to their
        /// "no target" values of -1 and null.
        /// </summary>
        private void ResetDragState()
        {
            DragRect = null;
            DragCanvasGroup = null;

            BasePickedHandTileIndex = -1;
            CurrentDropHandTargetIndex = -1;
            BasePickedBoardTile = null;
            CurrentDropBoardTileTarget = null;

            DraggedLetter = null;
            DraggedIsJoker = false;
        }
    }
}
