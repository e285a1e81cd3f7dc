/*
 * The full grid as an array of row objects, all created in the constructor, so the JSON nests rows
 * under letters_lines. The indexer picks the row, then the column, and the letters themselves
 * start null.
 */
using Newtonsoft.Json;
using System;

namespace Board
{
    [ Serializable]
    public class BoardLettersDoubleArray
    {
        public BoardLettersDoubleArray()
        {
            BoardLettersLines = new BoardLettersArray[Consts.BOARD_UNIT_LENGTH];
            for (int i = 0; i < BoardLettersLines.Length; ++i)
            {
                BoardLettersLines[i] = new BoardLettersArray();
            }
        }
        [JsonProperty("letters_lines")] public BoardLettersArray[] BoardLettersLines { get; set; }

        [JsonIgnore] public BoardLetter this[int lineIndex, int colIndex]
        {
            get => BoardLettersLines[lineIndex][colIndex];
            set => BoardLettersLines[lineIndex][colIndex] = value;
        }
    }
}
