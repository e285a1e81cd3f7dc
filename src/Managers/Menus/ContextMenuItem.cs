/*
 * Lists the entries of a context menu and, as a second enum, the options menu. Both use implicit
 * numbering from zero, so adding members only at the end leaves existing values unchanged.
 */
namespace Managers.Menus
{
    public enum ContextMenuItem
    {
        START_NEW_GAME,
        SWITCH_TO_SPECTATOR,
        PAUSE_RESUME_GAME,
        LEAVE_ROOM,
        ADJOURN_GAME,
        CANCEL_GAME,
        ABANDON_GAME,
        CANCEL_PREVIOUS_ROUND,
        DELAYED_GAMES,
        MAKE_OPPONENT_ABANDON,
        OPTIONS,
    }

    /// <summary>
    /// KeepScreenOn has value zero, so an unset OptionsMenuItem reads as KeepScreenOn.
    /// </summary>
    public enum OptionsMenuItem
    {
        KeepScreenOn,
        EnableAlertsSound,
        EnableAlertsVibration,
        DisplayAlphanumeric,
        SortLettersAlphabetically,
        DisplayBonusCasesText,
        SimplifiedEntry,
        RightClickForVerticalEntry,
        LettersAboveBoard,
        AlwaysDisplayReliquate,
        IncreaseHandLettersSize,
        SmoothColors,
        DisplayScoreOnBoard,
        FullScreen,
        DisplayJokerQuestionMark,
    }
}
