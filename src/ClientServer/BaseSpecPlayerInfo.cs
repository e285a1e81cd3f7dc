/*
 * Keeps a best word, a current word and a current board square for the player id given at
 * construction. ResetWordValues sets all three to null, and subclasses may override it to reset
 * more.
 */
namespace ClientServer
{
    #region BaseSpecPlayerInfo

    public abstract class BaseSpecPlayerInfo
    {
        protected string PlayerId { get; }

        protected BaseSpecPlayerInfo(string playerId)
        {
            PlayerId = playerId;
        }

        public OnlineWord BestWord { get; set; }
        public OnlineWord CurrentWord { get; set; }
        public Board.SquareMove CurrentSquare { get; set; }

        public virtual void ResetWordValues()
        {
            BestWord = null;
            CurrentWord = null;
            CurrentSquare = null;
        }
    }
    #endregion BaseSpecPlayerInfo
}
