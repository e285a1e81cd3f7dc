/*
 * Maps MessageType values to wire ids and back. Three types have fixed negative ids. Every other
 * value uses its underlying enum integer, so the two methods invert each other.
 */
namespace ClientServer
{
    public abstract class MessageTypeHelper
    {
        public static int GetMessageId(MessageType messageType)
        {
            return messageType switch
            {
                MessageType.TRY_CONNECT_AS_NOT_LICENCIE => -3,
                MessageType.WRONG_ONLINE_MODE_VERSION => -2,
                MessageType.TRY_CONNECT_AS_LICENCIE => -1,
                _ => (int)messageType
            };
        }

        public static MessageType GetMessageType(int messageTypeId)
        {
            // Any other integer is cast unchecked, so an unknown id yields an enum value with no
            // named member rather than an error.
            return messageTypeId switch
            {
                -3 => MessageType.TRY_CONNECT_AS_NOT_LICENCIE,
                -2 => MessageType.WRONG_ONLINE_MODE_VERSION,
                -1 => MessageType.TRY_CONNECT_AS_LICENCIE,
                _ => (MessageType)messageTypeId
            };
        }
    }
}
