/*
 * Shows one square of the game board, either as a letter tile or, when empty, as a bonus square
 * with its colour, optional bonus label, star at the centre square (7,7) and, on desktop,
 * triangles pointing to neighbouring bonus squares. UpdateTile reads the board letter at this
 * square and picks the joker, just-played, filled or empty state, then shows or hides the
 * insertion arrow when this square starts the user's word. The arrow and all text go through the
 * overridden Draw, which adds the arrow's visibility and rotation to the base drawing. A separate
 * selection handler, initialised with the same square, forwards pointer input.
 */
using System;using Board;using Managers.UiManager;using Tools;using UnityEngine;using UnityEngine.UI;using static Board.Points;namespace Game.Tile{public class BoardTile:BaseTile {
public TMPro.TMP_Text bonusText;public Image starImage,wordInsertionIndicator,leftTriangle,topTriangle,rightTriangle,bottomTriangle,boardTileBackgroundImage,highlightImage;
public BoardTileSelectionHandler boardTileSelectionHandler;private UiUtils.BoardLayout BoardLayout {get;set;}
private int LineIndex {get;set;}
private int ColIndex {get;set;}
public Board.Square Square=>new Board.Square(LineIndex,ColIndex);
private bool IsPlayedJoker {get;set;}
public void Init(GameUiManager gameUiManager,UiUtils.DragLayout dragLayout,UiUtils.BoardLayout boardLayout,Board.Board board,int lineIndex,int colIndex,Color tileTextColor){
// Layout and indices are stored before UpdateTile runs, because TileWidth reads BoardLayout and
// the bonus lookups read LineIndex and ColIndex.
Init(dragLayout);this.BoardLayout=boardLayout;this.LineIndex=lineIndex;this.ColIndex=colIndex;this.boardTileSelectionHandler.Init(new Board.Square(lineIndex,colIndex));
this.bonusText.font=TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType,false,false);UpdateTile(board,lineIndex,colIndex,gameUiManager.GetDisplayedUserWordCurrentSquare(),tileTextColor);}
protected override float TileWidth {get {return this.BoardLayout.CurrentTileSide;}}
private void SetIsJustPlayed(char letter, Color tileTextColor){IsPlayedJoker=false;SetTileTextColor(tileTextColor);SetTile(letter);Draw();}
/// <summary>
/// Callers may override the text and background colours; without them the joker text colour and the
/// filled tile colour are used.
/// </summary>
private void SetIsPlayedJoker(char letter,Color? jokerColor=null,Color? backgroundColor=null){IsPlayedJoker=true;SetTileTextColor(jokerColor??Colors.JokerTileTextColor);SetJoker(letter);LetterTileColor=backgroundColor??GetFilledTileColor();Draw();}
public override void SetIsFilled(char letter){IsPlayedJoker=false;base.SetIsFilled(letter);}
protected override void SetIsFilled(char letter,Color textColor){IsPlayedJoker=false;base.SetIsFilled(letter,textColor);}
public override void SetIsEmpty(){IsPlayedJoker=false;base.SetIsEmpty();}
protected override Color GetFilledTileColor(){return Colors.GetLetterTileColor;}
/// <summary>
/// Returns true only when the direction changed, so callers redraw only on a change; the flag is
/// set even for null, but Draw hides the arrow while the direction is null.
/// </summary>
private bool DisplayWordInsertionIndicator(Board.Direction? wordInsertionDirection){if(this.WordInsertionIndicatorDirection!=wordInsertionDirection){this.WordInsertionIndicatorDirection=wordInsertionDirection;this.DisplayInsertionIndicator=true;return true;}else{return false;}}
public void HideInsertionIndicator(){
if(DisplayWordInsertionIndicator(null)){Draw();}}
/// <summary>
/// The arrow points right by default and is turned by -90 degrees around Z for vertical words.
/// </summary>
protected override void Draw(){base.Draw();wordInsertionIndicator.gameObject.SetActive(DisplayInsertionIndicator&&WordInsertionIndicatorDirection!=null);var wordInsertionRotationAngle=this.WordInsertionIndicatorDirection!=null&&this.WordInsertionIndicatorDirection.Value==Board.Direction.VERTICAL?-90:0;wordInsertionIndicator.transform.localEulerAngles=new Vector3(0,0,wordInsertionRotationAngle);}
/// <summary>
/// Bonus square colours are drawn only while the square is empty; a filled square shows only its
/// letter tile background.
/// </summary>
protected override void DrawBackground(){base.DrawBackground();if(!IsFilled){DrawBoardTileBackground();}
DrawBonusText();}
protected override bool ShouldDrawLetterTileBackground=>IsFilled;
public override bool IsJoker=>IsPlayedJoker;
private void DrawBoardTileBackground(){BoardCaseBonus bonus=GetBonusAt(LineIndex,ColIndex);boardTileBackgroundImage.color=BoardTileBackgroundColor(bonus);if(PlatformTool.IsDesktop){DrawTriangles();}
starImage.gameObject.SetActive(LineIndex==7 && ColIndex==7);}
private void DrawBonusText(){
// The centre square never gets a label even though it has a bonus, since its star is shown
// instead.
if(!IsFilled && OptionsTool.IsOptionEnabled(Managers.Menus.OptionsMenuItem.DisplayBonusCasesText)){BoardCaseBonus bonus=GetBonusAt(LineIndex,ColIndex);bonusText.gameObject.SetActive((LineIndex!=7||ColIndex!=7)&&bonus!=BoardCaseBonus.NONE);
bonusText.text=GetTextFromBonus(bonus);bonusText.fontSize=TileWidth*0.37f;}else{bonusText.gameObject.SetActive(false);}}
private static string GetTextFromBonus(BoardCaseBonus boardCaseBonus){switch(boardCaseBonus){case BoardCaseBonus.DOUBLE_LETTER:return "LD";case BoardCaseBonus.TRIPLE_LETTER:return "LT";case BoardCaseBonus.DOUBLE_WORD:return "MD";case BoardCaseBonus.TRIPLE_WORD:return "MT";default:return "";}}
private void DrawTriangles(){BoardCaseBonus leftBonus=GetBonusAt(LineIndex,ColIndex-1);BoardCaseBonus topBonus=GetBonusAt(LineIndex-1,ColIndex);BoardCaseBonus rightBonus=GetBonusAt(LineIndex,ColIndex+1);BoardCaseBonus bottomBonus=GetBonusAt(LineIndex+1,ColIndex);leftTriangle.gameObject.SetActive(leftBonus!=BoardCaseBonus.NONE);topTriangle.gameObject.SetActive(topBonus!=BoardCaseBonus.NONE);rightTriangle.gameObject.SetActive(rightBonus!=BoardCaseBonus.NONE);bottomTriangle.gameObject.SetActive(bottomBonus!=BoardCaseBonus.NONE);leftTriangle.color=BoardTileBackgroundColor(leftBonus);topTriangle.color=BoardTileBackgroundColor(topBonus);rightTriangle.color=BoardTileBackgroundColor(rightBonus);bottomTriangle.color=BoardTileBackgroundColor(bottomBonus);}
/// <summary>
/// Any bonus value outside the five handled cases throws rather than drawing a wrong colour.
/// </summary>
private static Color BoardTileBackgroundColor(BoardCaseBonus bonus){Color color;switch(bonus){case BoardCaseBonus.NONE:color=Colors.GetBoardNormalTileColor;break;case BoardCaseBonus.DOUBLE_LETTER:color=Colors.BoardDoubleLetterTileColor;break;case BoardCaseBonus.TRIPLE_LETTER:color=Colors.BoardTripleLetterTileColor;break;case BoardCaseBonus.DOUBLE_WORD:color=Colors.BoardDoubleWordTileColor;break;case BoardCaseBonus.TRIPLE_WORD:color=Colors.BoardTripleWordTileColor;break;default:throw new ArgumentOutOfRangeException(nameof(bonus),bonus,null);}
return color;}
/// <summary>
/// A blank joker stored as a space is shown as a question mark; user-added letters count even when
/// the board reports the square empty.
/// </summary>
public void UpdateTile(Board.Board board,int lineIndex,int colIndex,Board.SquareMove userWordStartSquare,Color tileTextColor){Board.BoardLetter boardLetter=board.GetBoardLetter(lineIndex,colIndex);if(!boardLetter.IsEmpty||boardLetter.IsUserAdded){if(boardLetter.IsJoker){SetIsPlayedJoker(boardLetter.Letter==' '?'?':boardLetter.Letter,tileTextColor,Colors.JokerTileBackgroundColor);}else if(boardLetter.IsUserAdded){SetIsJustPlayed(boardLetter.Letter,tileTextColor);}else{SetIsFilled(boardLetter.Letter,tileTextColor);}}else{SetIsEmpty();}
// The insertion arrow appears only on the square where the user's word starts, pointing in that
// word's direction.
if(userWordStartSquare!=null&&userWordStartSquare.LineIndex==lineIndex&&userWordStartSquare.ColIndex==colIndex){SetSelected(userWordStartSquare.Direction);}else{SetUnselected();}
UpdateTileLayout();}
private void SetSelected(Board.Direction direction){
if(DisplayWordInsertionIndicator(direction)){Draw();}}
private void SetUnselected(){HideInsertionIndicator();}
public void SetTouched(bool touched){highlightImage.gameObject.SetActive(touched);}
/// <summary>
/// A preview shows the letter on a half-transparent letter tile background, using the preview text
/// colour, before it is placed.
/// </summary>
public void SetTouchPreview(char letter){IsPlayedJoker=false;SetTileTextColor(Colors.PreviewTileTextColor);SetTile(letter);LetterTileColor=Colors.WithAlpha(Colors.GetLetterTileColor,0.5f);Draw();}}}
