using System;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Convert message enum value to string value. Asks a callback for message type
    /// names that are not defined in MessageType enum.
    /// </summary>
    public static class MessageTypeAdapter
    {
        private const int FirstExtendedMessageType = 21;

        /// <summary>
        /// Callback to get extra message type names for MessageTypes that are not defined in MessageType enum.
        /// </summary>
        public static Func<int, string> GetMessageTypeName { get; set; }

        // For backwards compatibility MessageType values should not change.
        internal static string ToString(int messageType)
        {
            // Values from 21 up go only to the callback; below that the enum name is used. With no
            // callback set, 21 gives "Unknown-21".
            var str = messageType >= FirstExtendedMessageType ? GetMessageTypeName?.Invoke(messageType) : Enum.GetName(typeof(MessageType), messageType);
            // A null or empty name from either source becomes "Unknown-" plus the number.
            return string.IsNullOrEmpty(str) ? "Unknown-" + messageType : str;
        }
    }
}
