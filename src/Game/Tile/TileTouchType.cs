/*
 * Input source of a tile touch; Unknown has value zero and is the default.
 */
namespace Game.Tile
{
    public enum TileTouchType
    {
        Unknown,
        Finger,
        LeftClick,
        RightClick
    }
}
