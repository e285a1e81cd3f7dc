/*
 * Specialises BaseLettersModal for ReliquateTile tiles, giving each tile a letter with its count.
 * The joker tile is included and two empty tiles are requested. An extra tile shows the total size
 * of the letters pull and is recounted on every UpdateLetters.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Tile;
using Tools;
using UnityEngine;

namespace Modal
{
    public class ReliquateModal : BaseLettersModal<ReliquateTile>
    {
        public GameObject letterTilePrefab;
        public GameObject letterNumberTilePrefab;

        protected override GameObject TilePrefab => letterTilePrefab;
        protected override bool IsJokerTileIncluded => true;

        protected override int EmptyTilesNumberNeeded => 2;

        private ReliquateLettersNumberTile LettersNumberTile { get; set; }

        protected override string GetTitle()
        {
            return "Reliquat";
        }

        protected override void InitTile(ReliquateTile tile, float tileWidth, char letter, int lettersNumber)
        {
            tile.Init(tileWidth, letter, lettersNumber);
            base.InitTile(tile, tileWidth, letter, lettersNumber);
        }

        protected override void UpdateLetter(ReliquateTile tile, char letter, int lettersNumber)
        {
            tile.UpdateLetter(letter, lettersNumber);
        }

        protected override void InitAdditionalTiles(float tileWidth, IEnumerable<char> lettersPull)
        {
            InitStillOverallNumberTile(tileWidth, lettersPull);
        }

        private void InitStillOverallNumberTile(float tileWidth, IEnumerable<char> lettersPull)
        {
            LettersNumberTile = InstantiateTool.InstantiatePrefab<ReliquateLettersNumberTile>(letterNumberTilePrefab, lettersGrid.gameObject);
            // Count enumerates the whole pull, so duplicates count: a pull of A, A, B gives 3.
            LettersNumberTile.Init(tileWidth, lettersPull.Count());
        }

        public override void UpdateLetters(IEnumerable<char> lettersPull)
        {
            base.UpdateLetters(lettersPull);
            // LettersNumberTile is created in InitAdditionalTiles, so UpdateLetters needs the
            // modal initialised first.
            LettersNumberTile.UpdateLettersNumber(lettersPull.Count());
        }
    }
}
