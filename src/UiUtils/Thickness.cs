namespace UiUtils
{
    /// <summary>
    /// Immutable padding or margin, in pixels, per side.
    /// </summary>
    public class Thickness
    {
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }

        /// <summary>
        /// Left and right together.
        /// </summary>
        public int Horizontal => Left + Right;

        public Thickness(int all) : this(all, all, all, all)
        {
        }

        public Thickness(int horizontal, int vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
