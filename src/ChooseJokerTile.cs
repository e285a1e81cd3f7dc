/*
 * Displays one selectable letter in the joker letter picker, always drawn as a joker with a fixed
 * size and the standard tile colour. Init stores the width, sizes the layout element, and rebinds
 * the button so a click reports this tile's letter to the given action.
 */
using System;using UnityEngine;using UnityEngine.UI;namespace Game.Tile{public class ChooseJokerTile:BaseTile,LetterModalTile {
private float FixedTileWidth {get;set;}
public void Init(float tileWidth,char letter,Action<char> tileClickedAction){
FixedTileWidth=tileWidth;tileButton.onClick.RemoveAllListeners();tileButton.onClick.AddListener(()=>tileClickedAction(letter));UpdateSize();UpdateLetter(letter);}
public void UpdateLetter(char letter){SetTileTextColor(Colors.JokerTileTextColor);SetJoker(letter);UpdateTileLayout();}
protected override Color LetterTileColor=>Colors.GetLetterTileColor;
protected override float TileWidth=>FixedTileWidth;
public LayoutElement layoutElement;
public Button tileButton;private void UpdateSize(){SetSize(TileWidth);}
private void SetSize(float tileWidth){layoutElement.preferredWidth=tileWidth;layoutElement.preferredHeight=tileWidth;}
}
}
