/*
 * Turns pointer input on one board square into word-entry actions. On desktop, a click without a
 * drag starts a word at this square: a left click goes horizontal, and a right click goes vertical
 * if the option allows it, otherwise it cancels the current insertion. On mobile, a finger or
 * left-button press registers this handler with the game UI manager, a drag right or down past a
 * distance threshold previews that direction, and release reports the tap with the chosen
 * direction, possibly none. Press, drag and release share the touch type, start position and
 * direction kept here, and CancelCurrentGesture and OnDisable clear them.
 */
using Managers.UiManager;using Tools;using UnityEngine;using UnityEngine.EventSystems;using static Board.Direction;namespace Game.Tile{public class BoardTileSelectionHandler:MonoBehaviour,IPointerDownHandler,IPointerUpHandler,IBeginDragHandler,IEndDragHandler,IDragHandler,IPointerClickHandler{
private const float FingerAreaOffsetTileFactor=0.25f;
private const float LastRowOrColumnOffsetFactor=0.3f;
private const float ArrowVisibleAreaAngleFactor=3f;
public BoardTile boardTile;
private bool IsPressed {get;set;}
private Vector2 PressStartPos {get;set;}
private Board.Direction? DragDirection {get;set;}
private bool CanHandleMobileGesture {get;set;}
private TileTouchType TouchType {get;set;}
private Board.Square Square {get;set;}
private bool WasDragStarted {get;set;}
public void Init(Board.Square square){this.Square=square;}
/// <summary>
/// All gesture state resets on each press, so nothing from an earlier gesture carries into this
/// one.
/// </summary>
public void OnPointerDown(PointerEventData eventData){IsPressed=true;WasDragStarted=false;PressStartPos=eventData.position;DragDirection=null;TouchType=GetTouchType(eventData);CanHandleMobileGesture=UsesMobileSelectionGesture()&&CanHighlightTile();if(CanHighlightTile()){boardTile.SetTouched(true);}
if(CanHandleMobileGesture){GameUiManagerLocator.Get().RegisterBoardTileSelectionHandler(this);}}
private bool CanHighlightTile(){if(PlatformTool.IsMobile && !UsesMobileSelectionGesture()){return false;}
return GameUiManagerLocator.Get().CanHighlightBoardTile(boardTile)&&(TouchType!=TileTouchType.RightClick||CanEnterWordWithRightClick);}
/// <summary>
/// Touches report non-negative pointer ids, while mouse buttons report negative ids, so the button
/// is checked only for mouse input.
/// </summary>
private static TileTouchType GetTouchType(PointerEventData eventData){var touchType=TileTouchType.Unknown;if(eventData.pointerId>=0){touchType=TileTouchType.Finger;}else if(eventData.button==PointerEventData.InputButton.Left){touchType=TileTouchType.LeftClick;}else if(eventData.button==PointerEventData.InputButton.Right){touchType=TileTouchType.RightClick;}
return touchType;}
/// <summary>
/// Clicks that end a desktop drag are ignored.
/// </summary>
public void OnPointerClick(PointerEventData eventData){if(WasDragStarted){return;}
if(UsesMobileSelectionGesture() || TouchType==TileTouchType.Unknown)
{return;}
if(Tools.PlatformTool.IsMobile){return;}
var gameUiManager=GameUiManagerLocator.Get();if(!gameUiManager.IsInReplay){if(TouchType==TileTouchType.RightClick&&!CanEnterWordWithRightClick){gameUiManager.CancelWordInsertionWithRightClick();}
else{var direction=TouchType==TileTouchType.RightClick?VERTICAL:HORIZONTAL;var squareMove=new Board.SquareMove(Square,direction);
// Clicking a square that already holds a joker opens the joker letter choice instead of starting a
// word.
if(gameUiManager.Board.GetBoardLetter(squareMove).IsJoker){
gameUiManager.ChooseJokerLetterFromDrag(squareMove);}else{gameUiManager.BoardTileClicked(squareMove);}}}}
private static bool CanEnterWordWithRightClick=>Tools.OptionsTool.IsOptionEnabled(Managers.Menus.OptionsMenuItem.RightClickForVerticalEntry);
private bool UsesMobileSelectionGesture() {
return PlatformTool.IsMobile && (TouchType == TileTouchType.Finger || TouchType == TileTouchType.LeftClick);
}
/// <summary>
/// During a mobile gesture this stays false; on desktop any drag suppresses the following click.
/// </summary>
public void OnBeginDrag(PointerEventData eventData){WasDragStarted=!UsesMobileSelectionGesture();}
public void OnDrag(PointerEventData eventData){if(!IsPressed||!CanHandleMobileGesture||!UsesMobileSelectionGesture()){return;}
DragDirection=GetValidDirection(eventData.position-PressStartPos,eventData.pressEventCamera);var gameUiManager=GameUiManagerLocator.Get();if(DragDirection!=null){gameUiManager.ShowBoardDirectionPreview(Square,DragDirection.Value);}else{gameUiManager.HideBoardDirectionPreview();}}
public void OnEndDrag(PointerEventData eventData){}
public void OnPointerUp(PointerEventData eventData){boardTile.SetTouched(false);if(!IsPressed){return;}
IsPressed=false;if(!UsesMobileSelectionGesture() || !CanHandleMobileGesture){return;}
// The gesture is finished here: the preview is hidden, the tap is reported, and the handler
// unregisters itself so the manager no longer holds it.
var gameUiManager=GameUiManagerLocator.Get();gameUiManager.HideBoardDirectionPreview();gameUiManager.BoardTileTapped(Square,DragDirection);DragDirection=null;CanHandleMobileGesture=false;gameUiManager.UnregisterBoardTileSelectionHandler(this);}
public void CancelCurrentGesture() {
boardTile.SetTouched(false);
IsPressed = false;
WasDragStarted = false;
CanHandleMobileGesture = false;
DragDirection = null;
GameUiManagerLocator.Get()?.HideBoardDirectionPreview();
}
/// <summary>
/// Screen Y grows upward, so vertical means dragging down. The drag must pass the offset along its
/// axis and be more than three times its sideways drift. With an offset of 20 and a delta of (30,
/// -5), the horizontal test holds (30 &gt; 20 and 15 &lt; 30) while the vertical test fails, so the
/// result is HORIZONTAL.
/// </summary>
private Board.Direction? GetValidDirection(Vector2 delta,Camera eventCamera){float offset=GetOffsetToUse(eventCamera);bool isValidHorizontalDirection=delta.x>offset&&Mathf.Abs(delta.y)*ArrowVisibleAreaAngleFactor<delta.x;bool isValidVerticalDirection=-delta.y>offset&&Mathf.Abs(delta.x)*ArrowVisibleAreaAngleFactor<-delta.y;if(!isValidHorizontalDirection&&!isValidVerticalDirection){return null;}
// Both tests cannot hold at once, so this comparison simply returns the valid direction.
return delta.x>-delta.y?Board.Direction.HORIZONTAL:Board.Direction.VERTICAL;}
/// <summary>
/// The offset is a quarter of the tile's on-screen width, taken between its bottom-left and
/// bottom-right corners; on row or column 14 it shrinks to 30 percent. An 80-pixel tile gives 20,
/// or 6 on that last row or column.
/// </summary>
private float GetOffsetToUse(Camera eventCamera){var rectTransform=boardTile.GetComponent<RectTransform>();var corners=new Vector3[4];rectTransform.GetWorldCorners(corners);float screenWidth=Vector2.Distance(RectTransformUtility.WorldToScreenPoint(eventCamera,corners[0]),RectTransformUtility.WorldToScreenPoint(eventCamera,corners[3]));float offset=screenWidth*FingerAreaOffsetTileFactor;if(Square.LineIndex==14||Square.ColIndex==14){offset*=LastRowOrColumnOffsetFactor;}
return offset;}
/// <summary>
/// Disabling mid-gesture clears the highlight and preview and unregisters, so the manager keeps no
/// reference to an inactive tile.
/// </summary>
private void OnDisable() {
boardTile.SetTouched(false);
IsPressed = false;
WasDragStarted = false;
CanHandleMobileGesture = false;
DragDirection = null;
GameUiManagerLocator.Get()?.HideBoardDirectionPreview();
GameUiManagerLocator.Get()?.UnregisterBoardTileSelectionHandler(this);
}
}}
