/*
 * Extends a board square with a horizontal or vertical direction, so it works as a cursor moving
 * along its row or column. PreviousSquare, NextSquare, OrthogonalSquare and the offset constructor
 * return new instances. GoNext, GoBack and GoTo change this instance in place and return it, so
 * callers copy first when the original must stay put. Text forms put the line letter first for
 * horizontal moves and the column number first for vertical ones, and ParseFromStringPosition
 * reads that same convention back.
 */
using System;
using Newtonsoft.Json;
using Serializable = System.SerializableAttribute;

namespace Board
{
    [@Serializable]
    public sealed class SquareMove : Square, IComparable<SquareMove>
    {
        [JsonProperty("direction")] public Direction Direction { get; set; }

        /// <summary>
        /// Gives the position along the direction of travel: the line for vertical moves, the
        /// column otherwise.
        /// </summary>
        [JsonIgnore] public int IndexInRowOrCol => (Direction == Direction.VERTICAL) ? LineIndex : ColIndex;
        /// <summary>
        /// Steps back one square along the direction: horizontal changes only the column, vertical
        /// only the line. There is no bounds check, so the result may be off the board, which
        /// callers test with IsValid.
        /// </summary>
        [JsonIgnore] public SquareMove PreviousSquare => new SquareMove(LineIndex - ((Direction == Direction.HORIZONTAL) ? 0 : 1),
                                                                        ColIndex - ((Direction == Direction.VERTICAL) ? 0 : 1),
                                                                        Direction);
        [JsonIgnore] public SquareMove NextSquare => new SquareMove(LineIndex + ((Direction == Direction.HORIZONTAL) ? 0 : 1),
                                                                    ColIndex + ((Direction == Direction.VERTICAL) ? 0 : 1),
                                                                    Direction);
        /// <summary>
        /// Keeps the same indices but takes the direction from DirectionHelper.GetOrthogDirection,
        /// giving a cursor across the current one.
        /// </summary>
        [JsonIgnore] public SquareMove OrthogonalSquare => new SquareMove(this, DirectionHelper.GetOrthogDirection(Direction));

        public SquareMove(int lineIndex, int colIndex, Direction direction) : base(lineIndex, colIndex)
        {
            Direction = direction;
        }

        // Problem with json deserialization without
        public SquareMove()
        { }

        public SquareMove(SquareMove square) : this(square, square.Direction)
        { }

        /// <summary>
        /// Shifts along the direction by a signed offset. For example, a vertical move at (3,5)
        /// with offset 2 gives (5,5).
        /// </summary>
        public SquareMove(SquareMove currentSquare, int offset) : this((currentSquare.Direction == Direction.VERTICAL) ? currentSquare.LineIndex + offset : currentSquare.LineIndex,
                                                                       (currentSquare.Direction == Direction.HORIZONTAL) ? currentSquare.ColIndex + offset : currentSquare.ColIndex,
                                                                        currentSquare.Direction)
        { }

        public SquareMove(Square square, Direction direction) : this(square.LineIndex, square.ColIndex, direction)
        { }

        /// <summary>
        /// Moves with the same direction sort by line then column. Otherwise every non-vertical
        /// move sorts before every vertical one, whatever their positions.
        /// </summary>
        public int CompareTo(SquareMove other_)
        {
            if (Direction == other_.Direction)
            {
                return base.CompareTo(other_);
            }
            return (Direction == Direction.VERTICAL) ? 1 : -1;
        }

        public static SquareMove ParseFromStringPosition(string positionString)
        {
            Direction direction = char.IsDigit(positionString[0]) ? Direction.VERTICAL : Direction.HORIZONTAL;
            int lineIndex;
            int colIndex;

            if (direction == Direction.HORIZONTAL)
            {
                lineIndex = positionString[0] - 'A';
                colIndex = int.Parse(positionString.Substring(1)) - 1;
            }
            else
            {
                lineIndex = positionString[positionString.Length - 1] - 'A';
                colIndex = int.Parse(positionString.Substring(0, positionString.Length - 1)) - 1;
            }

            return new SquareMove(lineIndex, colIndex, direction);
        }

        /// <summary>
        /// Changes this instance and returns it for chaining. Callers such as IsThereAdjacentLetter
        /// apply it to a freshly built square.
        /// </summary>
        public SquareMove GoNext()
        {
            if (Direction == Direction.HORIZONTAL)
            {
                ColIndex++;
            }
            else
            {
                LineIndex++;
            }
            return this;
        }

        /// <summary>
        /// Sets only the coordinate along the direction and keeps the other one.
        /// </summary>
        public SquareMove GoTo(int index)
        {
            if (Direction == Direction.HORIZONTAL)
            {
                ColIndex = index;
            }
            else
            {
                LineIndex = index;
            }
            return this;
        }

        public SquareMove GoBack()
        {
            if (Direction == Direction.HORIZONTAL)
            {
                ColIndex--;
            }
            else
            {
                LineIndex--;
            }
            return this;
        }

        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }
            if ((o == null) || (base.GetType() != o.GetType()))
            {
                return false;
            }
            // The base check already compares runtime type and indices, so a direction match is
            // the last requirement. The same square with different directions is unequal.
            if (!base.Equals(o))
            {
                return false;
            }

            SquareMove that = (SquareMove)o;

            return Direction == that.Direction;
        }

        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            // Extends the base hash with the direction, matching the extra Equals check.
            result = 31 * result + Direction.GetHashCode();
            return result;
        }

        public override string ToString()
        {
            string str = GetLineLetter(LineIndex) + "";
            int colNumber = ColIndex + 1;
            if (Direction == Direction.HORIZONTAL)
            {
                str += colNumber;
            }
            else
            {
                str = colNumber + str;
            }
            return str;
        }

        /// <summary>
        /// Ignores the direction, unlike ToString.
        /// </summary>
        public string ToStringLineFirst()
        {
            return GetLineLetter(LineIndex) + "" + (ColIndex + 1);
        }

        public string toStringColFirst()
        {
            return (ColIndex + 1) + "" + GetLineLetter(LineIndex);
        }

        public string toStringSpaced()
        {
            string str = ToString();
            // Pads two-character forms to three characters: vertical "5A" becomes " 5A" and
            // horizontal "A5" becomes "A 5". Longer forms such as "A12" are returned unchanged.
            if (str.Length == 2)
            {
                str = ((Direction == Direction.VERTICAL) ? " " : "") + str[0] +  ((Direction == Direction.HORIZONTAL) ? " " : "") + str[1];
            }
            return str;
        }
    }
}
