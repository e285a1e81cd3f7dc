/*
 * Shows nothing: the foreground text is skipped and the background is transparent.
 */
using UnityEngine;namespace Game.Tile{public class ReliquateEmptyTile:ReliquateTile{
protected override bool ShouldDisplayForeground=>false;
protected override Color LetterTileColor=>Color.clear;
}
}
