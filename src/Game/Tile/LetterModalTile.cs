namespace Game.Tile
{
    /// <summary>
    /// A tile shown in a letters dialog (BaseLettersModal): the remaining letters or the joker
    /// letter choice.
    /// </summary>
    public interface LetterModalTile
    {
    }
}
