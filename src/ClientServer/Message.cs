/*
 * Immutable message envelope holding an id, timestamp, type, sender and optional payload.
 */
using Utils;

namespace ClientServer
{
    public class Message
    {
        /// <summary>
        /// Fills in a fresh id from DatabaseTool.GenerateShortUuid and the current tick time in
        /// milliseconds from StopwatchUtils.
        /// </summary>
        public Message(MessageType messageType, string senderId, Payload payload = null)
            : this(Tools.DatabaseTool.GenerateShortUuid, StopwatchUtils.CurrentTickTimeMillis(), messageType, senderId, payload) { }

        /// <summary>
        /// Takes the id and timestamp exactly as given, with no check.
        /// </summary>
        public Message(string messageId, long messageTimestamp, MessageType messageType, string senderId, Payload payload = null)
        {
            MessageId = messageId;
            MessageTimestamp = messageTimestamp;
            MessageType = messageType;
            SenderId = senderId;
            Payload = payload;
        }

        public string MessageId { get; }
        public long MessageTimestamp { get; }
        public MessageType MessageType { get; }
        public string SenderId { get; }
        public Payload Payload { get; }
    }
}
