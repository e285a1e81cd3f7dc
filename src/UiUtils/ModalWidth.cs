/*
 * Layout enums for modal widths, visibility, sides and player list columns.
 */
namespace UiUtils
{
    public enum ModalWidth
    {
        NORMAL,
        MID_WIDE,
        PRETTY_WIDE,
        WIDE,
        VERY_WIDE,
        FULL_SCREEN
    }

    /// <summary>
    /// VISIBLE has value zero, so an unset VisibilityType reads as VISIBLE.
    /// </summary>
    public enum VisibilityType
    {
        VISIBLE,
        INVISIBLE,
        GONE
    }

    /// <summary>
    /// Left, not Default, has value zero, so default(LeftOrRight) gives Left.
    /// </summary>
    public enum LeftOrRight
    {
        Left,
        Default,
        Right,
        Top
    }

    public enum PlayerListColumn
    {
        Name,
        Level,
        Club,
        Match,
        License
    }
}
