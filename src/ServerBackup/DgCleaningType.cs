/*
 * Five cleaning categories; MM_WITHOUT_OPPONENT has value zero and is the default.
 */
namespace ServerBackup
{
    public enum DgCleaningType
    {
        MM_WITHOUT_OPPONENT,
        INACTIVE_MATCH,
        NO_OPPONENT_ANSWER,
        REMIND_TO_PLAY,
        CAN_FORCE_ABANDON,
    }
}
