namespace ClientServer
{
    // Used to get player game states in each match
    // for one player (nb of started/ended games, etc)
    public enum PlayerGameState
    {
        /// <summary>
        /// Counted per player for each match.
        /// </summary>
        STARTED_GAME,
        ENDED_GAME,
        LEFT_ROOM,
        FORFEIT,
        NOT_STARTED_GAME,
    }
}
