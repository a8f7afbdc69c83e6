using System.Linq;
using System.Text.Json;
using Dratavo.Comm.Protocol.JsonConverters;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// JSON text of messages for logs and debug messages: byte arrays and streams appear as their
    /// length, secrets as stars (see the converters).
    /// </summary>
    public static class JsonExtension
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            Converters = { new ByteArrayAsLengthJsonConverter(), new StreamAsLengthJsonConverter() }
        };

        public static string ToJsonString(this Message message)
        {
            return message == null ? "null" : JsonSerializer.Serialize(message, message.GetType(), options);
        }

        public static string ToJsonString(this PocketMessage message)
        {
            return message == null ? "null" : JsonSerializer.Serialize(message, message.GetType(), options);
        }

        public static string ToDebugLogJsonString(this Message message)
        {
            return ToJsonString(message);
        }

        /// <summary>
        /// The keys and values as a JSON object.
        /// </summary>
        public static string ToDebugLogJsonString(this DratavoKeyString keys)
        {
            return keys == null ? "null" : JsonSerializer.Serialize(keys.ToDictionary(k => k.Key, k => k.Value?.ToString()));
        }
    }
}
