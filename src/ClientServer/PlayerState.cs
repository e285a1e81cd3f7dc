/*
 * Lists a player's room states; NOT_READY has value zero and so is the default.
 */
namespace ClientServer
{
    public enum PlayerState
    {
        NOT_READY,
        READY_TO_PLAY,
        WAITING_FOR_NEW_GAME,
        ENDED_GAME,
        SPECTATING,
    }
}
