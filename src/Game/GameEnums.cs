/*
 * Groups game enums. Three are marked Obsolete, and their messages name the settings types to use
 * instead; MatchState is not marked. Using an Obsolete enum raises a build warning, not an error,
 * because no error flag is passed.
 */
using System;

namespace Game
{
    [Obsolete("ClassicTimeMode is deprecated, use ClassicTimeSettings instead.")]
    public enum ClassicTimeMode
    {
        STANDARD,
        OFFICIAL,
        FAST,
        NO_CHRONO
    }

    [Obsolete("GameMode is deprecated, use GameSettings instead.")]
    public enum GameMode
    {
        NORMAL,
        /// <summary>
        /// The leading underscores are needed because a C# identifier cannot start with a digit.
        /// </summary>
        _7_ON_8,
        _7_AND_8
    }

    public enum MatchState
    {
        IN_PROGRESS,
        ADJOURNED,
        ENDED,
        CANCELED,
        WAIT_FOR_OPPONENT,
        WAIT_FOR_CANCEL,
        WAIT_FOR_OPPONENT_ACCEPT,
        REMIND_TO_PLAY,
        CAN_FORCE_OPP_ABANDON,
        WAITING
    }

    [Obsolete("TimeModeHelper is deprecated, use TimeSettings instead.")]
    public enum TimeMode
    {
        NORMAL,
        HALF_FAST,
        FAST,
        BLITZ,
        NO_CHRONO
    }
}
