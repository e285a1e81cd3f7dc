/*
 * Converts Message objects to and from a JSON envelope with snake_case keys. The message type
 * travels as an integer id through MessageTypeHelper. The payload is serialized on its own and
 * stored as a JSON string inside the envelope. From reads the envelope first, then hands that
 * inner string and the decoded type to PayloadHelper to rebuild the payload. GetJson does the
 * reverse.
 */
using Newtonsoft.Json;

namespace ClientServer
{
    [System.Serializable]
    public class MessageJson
    {
        /// <summary>
        /// Serializes the payload separately, so "payload" carries an escaped JSON string rather
        /// than a nested object; a null payload stays null.
        /// </summary>
        public MessageJson(string messageId, long messageTimestamp, MessageType messageType, string senderId, Payload payload = null) :
            this(messageId, messageTimestamp, MessageTypeHelper.GetMessageId(messageType), senderId,
                payload == null ? null : JsonConvert.SerializeObject(payload))
        {

        }

        /// <summary>
        /// Json.NET calls this constructor when reading; the payload arrives still as raw JSON
        /// text.
        /// </summary>
        [JsonConstructor]
        public MessageJson(string messageId, long messageTimestamp, int messageTypeId, string senderId, string payloadJson = null)
        {
            MessageId = messageId;
            MessageTimestamp = messageTimestamp;
            MessageTypeId = messageTypeId;
            SenderId = senderId;
            PayloadJson = payloadJson;
        }

        [JsonProperty("message_id")] public string MessageId { get; set; }

        [JsonProperty("message_timestamp")] public long MessageTimestamp { get; set; }

        [JsonProperty("message_type_id")] public int MessageTypeId { get; set; }

        [JsonProperty("sender_id")] public string SenderId { get; set; }

        [JsonProperty("payload")] public string PayloadJson { get; set; }

        /// <summary>
        /// The concrete payload class is chosen by PayloadHelper from the decoded message type.
        /// </summary>
        private Payload GetPayload(PayloadHelper payloadHelper)
        {
            return payloadHelper.Load(MessageType, PayloadJson);
        }

        /// <summary>
        /// Computed on each access from the stored id; JsonIgnore keeps it off the wire, so only
        /// message_type_id is written.
        /// </summary>
        [JsonIgnore] public MessageType MessageType => MessageTypeHelper.GetMessageType(MessageTypeId);

        /// <summary>
        /// Two-step read: the envelope, then the payload text decoded according to the message
        /// type.
        /// </summary>
        public static Message From(string jsonData, PayloadHelper payloadHelper)
        {
            return JsonConvert.DeserializeObject<MessageJson>(jsonData).GetMessage(payloadHelper);
        }

        private Message GetMessage(PayloadHelper payloadHelper)
        {
            return new Message(MessageId, MessageTimestamp,
                MessageType, SenderId, GetPayload(payloadHelper));
        }

        public static string GetJson(Message message)
        {
            return JsonConvert.SerializeObject(new MessageJson(message.MessageId, message.MessageTimestamp,
                message.MessageType, message.SenderId, message.Payload));
        }
    }
}
