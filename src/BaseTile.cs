/*
 * Draws a letter tile in a UI: a background image plus optional letter and score text, all sized
 * and placed as fractions of the tile width that each subclass supplies. Public and protected
 * setters change the letter, score or colours and then call Draw, which draws the background and
 * then sets and shows or hides the text objects. Joker letters (space or question mark) carry an
 * empty score, so their score text stays hidden, and whether they show a question mark depends on
 * a user option. Subclasses customise the result through the virtual width, colour, background and
 * foreground hooks.
 */
using System;using Tools;using TMPro;using UnityEngine;using UnityEngine.UI;namespace Game.Tile{public abstract class BaseTile:MonoBehaviour {
protected abstract float TileWidth {get;}
public static float GetBorderThickness(float tileWidth){return 0.02734375f*tileWidth;}
public static float GetRadius(float tileWidth){return 0.0703125f*tileWidth;}
public TMP_Text letterText,scoreText;private Color LetterColor {get;set;}
private Color ScoreColor {get;set;}
public char? Letter {get;private set;}
private String Score {get;set;}
protected bool IsFilled=>Letter.HasValue;
protected bool DisplayInsertionIndicator {get;set;}
/// <summary>
/// On mobile the background swaps to a rounded sliced sprite; a multiplier of 3.5 draws its corners
/// smaller than the sprite's own pixels.
/// </summary>
public Image letterTileBackgroundImage;public TileDragHandler dragHandler;protected void Init(UiUtils.DragLayout dragLayout){dragHandler.Init(dragLayout);if(Tools.PlatformTool.IsMobile){letterTileBackgroundImage.sprite=Resources.Load<Sprite>(Tools.UiTool.GetBackgroundFilepath("white_rounded_background"));letterTileBackgroundImage.pixelsPerUnitMultiplier=3.5f;letterTileBackgroundImage.type=Image.Type.Sliced;}}
protected Board.Direction? WordInsertionIndicatorDirection {get;set;}
protected virtual Color LetterTileColor {get;set;}
/// <summary>
/// Each text object is shown only if this pass set it, so an empty tile, a hidden foreground or a
/// blank joker leaves both texts inactive and no stale letter stays visible.
/// </summary>
protected virtual void Draw(){bool letterTextDrawn=false,scoreTextDrawn=false;DrawBackground();if(ShouldDisplayForeground&&IsFilled){if(this.Letter!=null){char letter=this.Letter.Value;if(letter==' '||letter=='?'){letter=OptionsTool.IsOptionEnabled(Managers.Menus.OptionsMenuItem.DisplayJokerQuestionMark)?'?':' ';}
// With a 64-unit tile the letter font is 42.88, anchored at (25.6, -26.88), and the score font is
// 14.08, anchored at (-14.08, 14.08).
if(letter!=' '){float tileWidth=TileWidth;float letterTileWidth=tileWidth*GetLetterTileWidthScale();float scoreTileWidth=tileWidth*GetScoreTileWidthScale();if(letterText!=null&&letterTileWidth>0){ UiUtils.Point letterPoint=GetLetterPosition(tileWidth);letterText.font=Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType,true,false);letterText.fontSize=letterTileWidth;letterText.color=LetterColor;letterText.text=letter.ToString();letterText.rectTransform.anchoredPosition=new Vector2(letterPoint.X,letterPoint.Y);letterTextDrawn=true;}
// Joker scores are the empty string, so joker tiles never show score text.
if(scoreText!=null&&scoreTileWidth>0&&!string.IsNullOrWhiteSpace(Score)){ UiUtils.Point scorePoint=GetScorePosition(tileWidth);scoreText.font=Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType,false,false);scoreText.fontSize=scoreTileWidth;scoreText.color=ScoreColor;scoreText.text=Score;scoreText.rectTransform.anchoredPosition=new Vector2(scorePoint.X,scorePoint.Y);scoreTextDrawn=true;}}}}
if(letterText!=null){letterText.gameObject.SetActive(letterTextDrawn);}
if(scoreText!=null){scoreText.gameObject.SetActive(scoreTextDrawn);}}
protected virtual bool ShouldDisplayForeground=>true;
private UiUtils.Point GetLetterPosition(float tileWidth){return new UiUtils.Point(GetBaseLetterLeftPosition(tileWidth),GetBaseLetterTopPosition(tileWidth));}
private static UiUtils.Point GetScorePosition(float tileWidth){return new UiUtils.Point(GetBaseScoreRightPosition(tileWidth),GetBaseScoreBottomPosition(tileWidth));}
private static float GetBaseLetterLeftPosition(float tileWidth){return tileWidth*0.4f;}
protected virtual float GetBaseLetterTopPosition(float tileWidth){return -tileWidth*0.42f;}
private static float GetBaseScoreRightPosition(float tileWidth){return -tileWidth*0.22f;}
private static float GetBaseScoreBottomPosition(float tileWidth){return tileWidth*0.22f;}
/// <summary>
/// A null letter gives a null score, a joker gets the joker score text and any other letter gets
/// its point value as a string.
/// </summary>
private void SetLetterAndScore(char? letter){this.Letter=letter;string score=this.Letter==null?null:(this.Letter==' '||this.Letter=='?')?GetJokerScoreText():Board.Points.GetLetterPoints(this.Letter.Value).ToString();this.Score=score;Draw();}
protected void SetJoker(char letter){this.Letter=letter;this.Score=GetJokerScoreText();Draw();}
private static string GetJokerScoreText(){
return "";}
public virtual void SetIsFilled(char letter){SetIsFilled(letter,Colors.NormalTileTextColor);}
/// <summary>
/// SetTile already applied GetFilledTileColor; the later assignment overrides it, so a filled tile
/// always ends up with the standard letter tile colour.
/// </summary>
protected virtual void SetIsFilled(char letter,Color textColor){SetTileTextColor(textColor);SetTileLetter(letter);LetterTileColor=Colors.GetLetterTileColor;Draw();}
private void SetTileLetter(char letter){SetTile(letter);}
protected void SetTile(char letter){SetLetterAndScore(letter);LetterTileColor=GetFilledTileColor();Draw();}
public virtual void SetIsEmpty(){SetLetterAndScore(null);LetterTileColor=GetEmptyTileColor();Draw();}
private static Color GetEmptyTileColor(){return Color.clear;}
public void SetIsTransparent(char letter){SetTileLetter(letter);LetterTileColor=Colors.BitTransparentLetterTileColor;Draw();}
protected void SetTileTextColor(Color color){this.LetterColor=color;this.ScoreColor=color;Draw();}
/// <summary>
/// The base version returns the current colour, so SetTile leaves the background unchanged unless a
/// subclass overrides this.
/// </summary>
protected virtual Color GetFilledTileColor(){return LetterTileColor;}
public virtual void UpdateTileLayout(){Draw();}
private static float GetLetterTileWidthScale(){return 0.67f;}
private static float GetScoreTileWidthScale(){return 0.22f;}
protected virtual void DrawBackground(){letterTileBackgroundImage.enabled=ShouldDrawLetterTileBackground;letterTileBackgroundImage.color=LetterTileColor;}
protected virtual bool ShouldDrawLetterTileBackground=>true;
public virtual bool IsJoker=>Letter==' '||Letter=='?';
}
}
