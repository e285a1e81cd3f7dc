/*
 * Converts delayed-game notification types to and from their string keys. GetFromKey tests each
 * enum value's key in turn and returns null for a null or unmatched key.
 */
using System;
using ServerBackup;
using Tools;
using UnityEngine;
using Firebase.Messaging;

namespace ClientServer
{
    public static class DgNotificationTypeHelper
    {
        public static DgNotificationType? GetFromKey(string typeKey)
        {
            // A linear scan over the enum values; the comparison uses string.Equals, so it is
            // ordinal and case-sensitive.
            if (typeKey != null)
                foreach (DgNotificationType dgNotificationType in System.Enum.GetValues(typeof(DgNotificationType)))
                    if (GetKey(dgNotificationType).Equals(typeKey))
                        return dgNotificationType;
            return null;
        }

        /// <summary>
        /// Maps the six listed types to lowercase keys; any other value triggers
        /// AssertTool.ShouldNotBeCalled and yields null.
        /// </summary>
        public static string GetKey(DgNotificationType type)
        {
            switch (type)
            {
                case DgNotificationType.INVITATION: return "invitation";
                case DgNotificationType.OPPONENT_PLAYED: return "opponent_played";
                case DgNotificationType.OPPONENT_ASKED_CANCEL: return "opponent_asked_cancel";
                case DgNotificationType.GAME_ENDED: return "game_ended";
                case DgNotificationType.REMIND_TO_PLAY: return "remind_to_play";
                case DgNotificationType.CAN_MAKE_OPP_ABANDON: return "can_make_opp_abandon";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return null;
            }
        }
    }
}
