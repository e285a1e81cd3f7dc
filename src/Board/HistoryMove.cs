/*
 * Read-only record pairing a move's hand letters with its MoveResult, both as virtual properties.
 */
namespace Board
{
    public class HistoryMove
    {
        public HistoryMove(HandLetters handLetters, MoveResult moveResult)
        {
            HandLetters = handLetters;
            MoveResult = moveResult;
        }

        public virtual HandLetters HandLetters { get; }

        public virtual MoveResult MoveResult { get; }
    }
}
