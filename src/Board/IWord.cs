/*
 * Defines a word placed on the board with its score, joker letter positions, end squares and
 * direction.
 */
using System.Collections.Generic;


namespace Board
{
    public enum Direction
    {
        HORIZONTAL,
        VERTICAL,
    }

    public interface IWord
    {
        string Word { get; }
        int Points { get; set; }
        bool ContainsJoker { get; }
        List<int> JokerReplacementLettersIndices { get; }

        SquareMove StartingSquare { get; }
        SquareMove LastSquare { get; }

        Direction Direction { get; }
    }
}
