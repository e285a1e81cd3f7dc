/*
 * Starts, follows and ends the drag of a hand or board letter through DragLayout. OnBeginDrag asks
 * DragLayout to start a drag only after CanStartDrag passes; OnDrag and OnEndDrag act only while
 * DragLayout reports a drag in progress. Init must supply the DragLayout before any drag event
 * arrives, since all three handlers use it.
 */
using Managers.UiManager;
using UiUtils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Tile
{
    public class TileDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        DragLayout DragLayout { get; set; }

        [SerializeField] public BaseTile baseTile;

        /// <summary>
        /// -1 when the tile is not a HandTile; for a HandTile it may also be -1.
        /// </summary>
        public int HandIndex => (baseTile as HandTile)?.HandTileIndex ?? -1;

        public void Init(DragLayout dragLayout)
        {
            DragLayout = dragLayout;
        }

        /// <summary>
        /// Rules checked in order: GameUiManager must allow dragging; no drag on phones while the
        /// chat is expanded. A hand tile needs a rack index, a letter on the tile and a letter in
        /// that rack slot, and on mobile no drag while a word is being entered, since
        /// HandTileSelectionHandler takes those touches. A board tile can be dragged only off
        /// mobile, and only if its letter was added by the user.
        /// </summary>
        bool CanStartDrag()
        {
            GameUiManager gameUiManager = GameUiManagerLocator.Get();
            if (!gameUiManager.CanDragLetter())
            {
                return false;
            }

            var isTchatExpanded = gameUiManager.IsTchatExpanded;
            if (Tools.PlatformTool.IsPhone && isTchatExpanded)
            {
                return false;
            }
            
            if (baseTile is HandTile handTile)
            {
                if (handTile.HandTileIndex == -1 || handTile.Letter == null
                    || gameUiManager.HandLetters.GetLetterAt(handTile.HandTileIndex) == null
                    || (Tools.PlatformTool.IsMobile && gameUiManager.TrainingManager.IsEnteringWord))
                {
                    return false;
                }
            }

            if (baseTile is BoardTile boardTile)
            {
                if (Tools.PlatformTool.IsMobile)
                {
                    return false;
                }

                if (!gameUiManager.Board.GetBoardLetter(boardTile.Square).IsUserAdded)
                {
                    return false;
                }
            }

            return true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!CanStartDrag())
            {
                return;
            }

            if (baseTile is HandTile handTile)
            {
                // The cast relies on CanStartDrag having checked that Letter is not null.
                char letter = (char)handTile.Letter;
                bool isJoker = handTile.IsJoker;
                DragLayout.TryInitDragFromHand(this, HandIndex, letter, isJoker, eventData);
            }
            else if (baseTile is BoardTile boardTile)
            {
                // The letter and joker flag are read from the board model for that square, not
                // from the tile's display.
                var boardLetter = GameUiManagerLocator.Get().Board.GetBoardLetter(boardTile.Square);
                char letter = boardLetter.Letter;
                bool isJoker = boardLetter.IsJoker;
                DragLayout.TryInitDragFromBoard(this, boardTile, letter, isJoker, eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!DragLayout.IsDragging)
            {
                return;
            }

            DragLayout.UpdateDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!DragLayout.IsDragging)
            {
                return;
            }

            DragLayout.EndDrag(false);
        }
    }
}
