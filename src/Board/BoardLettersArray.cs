/*
 * One row of Consts.BOARD_UNIT_LENGTH board letters, stored as a JSON property with a column
 * indexer; entries start null.
 */
using Newtonsoft.Json;
using System;

namespace Board
{
    [ Serializable]
    public class BoardLettersArray
    {
        public BoardLettersArray()
        {
            BoardLettersRows = new BoardLetter[Consts.BOARD_UNIT_LENGTH];
        }

        [JsonProperty("letters_row")] public BoardLetter[] BoardLettersRows { get; set; }

        [JsonIgnore] public BoardLetter this[int colIndex]
        {
            get => BoardLettersRows[colIndex];
            set => BoardLettersRows[colIndex] = value;
        }
    }
}
