/*
 * Kinds of spectate update; NONE has value zero and so is the default.
 */
namespace ClientServer
{
    public enum SpectateUpdateType
    {
        NONE,
        SWITCH_TO_SPECTATOR,
        SWITCH_TO_PLAYER,
        SWITCH_TO_WAITING_FOR_NEW_GAME,
    }
}
