/*
 * Represents a board position as a zero-based line and column pair. It is stored in JSON under
 * line_index and col_index, compares by value, orders by line then column, and prints as a letter
 * followed by a number.
 */
using System;
using Newtonsoft.Json;
using Serializable = System.SerializableAttribute;

namespace Board
{
    [@Serializable]
    public class Square : IComparable<Square>
    {
        [JsonProperty("line_index")] public int LineIndex { get; set; }
        [JsonProperty("col_index")] public int ColIndex { get; set; }

        /// <summary>
        /// Both indices must lie in the range 0 to Consts.BOARD_UNIT_LENGTH, upper bound excluded.
        /// The value is derived, so it is left out of JSON.
        /// </summary>
        [JsonIgnore] public bool IsValid => LineIndex >= 0 && LineIndex < Consts.BOARD_UNIT_LENGTH && ColIndex >= 0 && ColIndex < Consts.BOARD_UNIT_LENGTH;
        [JsonIgnore] public bool IsBoardCenter => (LineIndex == 7) && (ColIndex == 7);

        public Square(int lineIndex, int colIndex)
        {
            this.LineIndex = lineIndex;
            this.ColIndex = colIndex;
        }

        public Square(Square square) : this(square.LineIndex, square.ColIndex)
        { }

        // Problem with json deserialization without
        public Square()
        { }

        /// <summary>
        /// Only the sign matters: line decides first, then column. For example, (2,5) against (2,3)
        /// gives 2, so the first sorts after the second.
        /// </summary>
        public virtual int CompareTo(Square other)
        {
            int c = LineIndex - other.LineIndex;
            return (c == 0) ? ColIndex - other.ColIndex : c;
        }

        public override string ToString()
        {
            return GetLineLetter(LineIndex) + "" + (ColIndex + 1);
        }

        protected static char GetLineLetter(int lineIndex)
        {
            // Works until Z
            return (char)('A' + lineIndex);
        }

        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }
            // GetType returns the runtime type, so a Square never equals a SquareMove with the
            // same indices.
            if ((o == null) || (base.GetType() != o.GetType()))
            {
                return false;
            }

            Square square = (Square)o;

            if (LineIndex != square.LineIndex)
            {
                return false;
            }
           
            return (ColIndex == square.ColIndex);
        }

        public override int GetHashCode()
        {
            int result;
            result = LineIndex;
            // Equal squares give equal hashes, which keeps this consistent with Equals. For
            // example, (1,2) hashes to 31*1+2 = 33.
            result = 31 * result + ColIndex;
            return result;
        }
    }
}
