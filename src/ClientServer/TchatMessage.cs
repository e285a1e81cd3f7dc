/*
 * Holds one chat message: its sender, text, time and a display flag, all fixed at construction.
 * Messages built from stored lines parse the timestamp text, while messages built from payloads
 * take the payload's DateTime directly.
 */
using System;
using Tools;

namespace ClientServer
{
    public class TchatMessage
    {
        public OnlinePlayer Sender { get; }
        public string Message { get; }
        public DateTime DateTime { get; }
        public bool CanBeDisplayed { get; }

        public TchatMessage(OnlinePlayer sender, string message, DateTime dateTime, bool canBeDisplayed)
        {
            Sender = sender;
            Message = message;
            // Truncates to whole milliseconds and keeps the Kind. A time ending in 12.3456789
            // seconds becomes 12.345, the same precision as the .fff text the chat stores write.
            DateTime = new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerMillisecond, dateTime.Kind);
            CanBeDisplayed = canBeDisplayed;
        }

        public static TchatMessage BuildFromTchatLine(OnlinePlayer player, string text, string timestamp, bool canBeDisplayed)
        {
            DateTime dateTime = DateTools.ParseTchatTimestamp(timestamp);
            return new TchatMessage(player, text, dateTime, canBeDisplayed);
        }

        public static TchatMessage BuildFromPayload(TchatTimestampMessagePayload tchatMessagePayload, bool canBeDisplayed)
        {
            return new TchatMessage(tchatMessagePayload.Player, tchatMessagePayload.Text, tchatMessagePayload.Timestamp, canBeDisplayed);
        }
    }
}
