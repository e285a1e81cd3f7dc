/*
 * Maps each DgCleaningType value to three settings: a string key, an hours step and a trigger
 * hour. Each setting comes from its own switch over the same five values. A value outside those
 * five makes every one of the three methods throw ArgumentOutOfRangeException.
 */
using System;

namespace ServerBackup
{
    public static class DgCleaningTypeHelper
    {
        /// <summary>
        /// Returns a fixed key string for each of the five cases. Callers get a different key for
        /// every value, so any new enum member needs a case added here, or it reaches the throwing
        /// default.
        /// </summary>
        public static string GetKey(DgCleaningType dgCleaningType)
        {
            switch (dgCleaningType)
            {
                case DgCleaningType.MM_WITHOUT_OPPONENT:
                    return "annuler_matchs_differes_sans_adversaire";
                case DgCleaningType.INACTIVE_MATCH:
                    return "annuler_matchs_inactifs";
                case DgCleaningType.NO_OPPONENT_ANSWER:
                    return "annuler_matchs_differes_sans_reponse";
                case DgCleaningType.REMIND_TO_PLAY:
                    return "lister_matchs_differes_a_relancer";
                case DgCleaningType.CAN_FORCE_ABANDON:
                    return "lister_matchs_differes_peut_forcer_abandon";
                default:
                    throw new ArgumentOutOfRangeException("dgCleaningType", dgCleaningType, null);
            }
        }
        
        /// <summary>
        /// Returns 2 for MM_WITHOUT_OPPONENT, 24 for INACTIVE_MATCH and NO_OPPONENT_ANSWER, and 1
        /// for REMIND_TO_PLAY and CAN_FORCE_ABANDON. Stacked case labels share the return below
        /// them.
        /// </summary>
        public static int GetTriggerHoursStep(DgCleaningType dgCleaningType)
        {
            switch (dgCleaningType)
            {
                case DgCleaningType.MM_WITHOUT_OPPONENT:
                    return 2;
                case DgCleaningType.INACTIVE_MATCH:
                case DgCleaningType.NO_OPPONENT_ANSWER:
                    return 24;
                case DgCleaningType.REMIND_TO_PLAY:
                case DgCleaningType.CAN_FORCE_ABANDON:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException("dgCleaningType", dgCleaningType, null);
            }
        }
        
        /// <summary>
        /// Returns 4 for INACTIVE_MATCH and 5 for NO_OPPONENT_ANSWER, which are the two values with
        /// a step of 24. The other three values return 0.
        /// </summary>
        public static int GetTriggerHour(DgCleaningType dgCleaningType)
        {
            switch (dgCleaningType)
            {
                case DgCleaningType.MM_WITHOUT_OPPONENT:
                    return 0;
                case DgCleaningType.INACTIVE_MATCH:
                    return 4;
                case DgCleaningType.NO_OPPONENT_ANSWER:
                    return 5;
                case DgCleaningType.REMIND_TO_PLAY:
                case DgCleaningType.CAN_FORCE_ABANDON:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException("dgCleaningType", dgCleaningType, null);
            }
        }
    }
}
