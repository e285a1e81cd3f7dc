/*
 * Gives a match a priority number from its state and from whether the player identified by myId
 * has to act. States where that player must act score higher than the same state on the opponent's
 * side.
 */
using System;
using UnityEngine;

namespace Game
{
    public static class MatchStateHelper
    {
        /// <summary>
        /// Examples: IN_PROGRESS gives 90 on my turn and 80 otherwise; CAN_FORCE_OPP_ABANDON on my
        /// turn gives the top value of 100; CANCELED always gives 0. A state with no case throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static int GetPriority(ClassicDgSimpleInfo dgInfo, string myId)
        {
            switch (dgInfo.State)
            {
                case MatchState.CAN_FORCE_OPP_ABANDON:
                    return dgInfo.IsMyTurn(myId) ? 100 : 88;
                
                case MatchState.REMIND_TO_PLAY:
                    return dgInfo.IsMyTurn(myId) ? 95 : 80;
                
                case MatchState.IN_PROGRESS:
                    return dgInfo.IsMyTurn(myId) ? 90 : 80;

                case MatchState.WAIT_FOR_CANCEL:
                    return dgInfo.DidAskedForCancel(myId, false) ? 85 : 80;

                case MatchState.WAIT_FOR_OPPONENT_ACCEPT:
                    return dgInfo.IsWaitingForMyAcceptation(myId) ? 90 : 50;

                case MatchState.WAIT_FOR_OPPONENT:
                    return 50;

                case MatchState.ADJOURNED:
                    return 60;

                case MatchState.ENDED:
                    return 40;

                case MatchState.CANCELED:
                    return 0;

                default:
                    throw new ArgumentOutOfRangeException(nameof(dgInfo.State), dgInfo.State, null);
            }
        }
    }
}
