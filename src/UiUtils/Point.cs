/*
 * Immutable pair of float X and Y coordinates, set by the constructor.
 */
namespace UiUtils
{
    public class Point
    {
        public float X { get; }
        public float Y { get; }

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
