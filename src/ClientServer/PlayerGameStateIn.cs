/*
 * Defines the four in-game states a player can be reported in.
 */
namespace ClientServer
{
    public enum PlayerGameStateIn
    {
        PLAYING,
        DISCONNECTED,
        ENDED_GAME,
        FORFEIT,
    }
}
