/*
 * Shared System.Text.Json settings and helpers. Provides a default options object, serialization
 * into a pooled memory stream, and a way to find the span of a JSON value inside a raw byte
 * payload by trimming bytes that cannot begin or end one.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.IO;
using Serilog;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Common.Json
{
    public static class JsonSerializerUtilities
    {
        private static readonly ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Streams handed out by this manager belong to the caller, who should dispose them to
        /// return their buffers to the pool.
        /// </summary>
        private static readonly RecyclableMemoryStreamManager RecyclableMemoryStreamManager = RecyclableMemoryStreamManagers.CreateJsonManager();

        /// <summary>
        /// A single shared instance. System.Text.Json locks options after their first use, so
        /// callers who need changes should start from CreateDefaultOptions.
        /// </summary>
        public static JsonSerializerOptions DefaultOptions { get; } = CreateDefaultOptions();

        public static JsonSerializerOptions CreateDefaultOptions()
        {
            var options = new JsonSerializerOptions();
            UpdateOptionsWithDefaults(options);
            return options;
        }

        /// <summary>
        /// Mutates the given options, so it must run before they are used. Nulls are omitted on
        /// write, numbers may be read from strings such as "42", and unknown object types become
        /// JsonNode. Nesting is capped at 64, and trailing commas are accepted.
        /// </summary>
        public static void UpdateOptionsWithDefaults(JsonSerializerOptions options)
        {
            options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            options.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            options.UnknownTypeHandling = JsonUnknownTypeHandling.JsonNode;
            options.MaxDepth = 64;
            options.AllowTrailingCommas = true;
        }

        /// <summary>
        /// Serializes the value into a pooled memory stream positioned at its start.
        /// </summary>
        public static async Task<Stream?> SerializeObjectToJsonStreamAsync<T>(this T value, JsonSerializerOptions options, CancellationToken cancellationToken = default)
        {
            // Null input returns a null stream, so callers must handle null.
            if (value == null)
            {
                return null;
            }

            var stream = RecyclableMemoryStreamManager.GetStream($"{typeof(T).Name}.{nameof(SerializeObjectToJsonStreamAsync)}");
            await JsonSerializer.SerializeAsync(stream, value, options, cancellationToken).ConfigureAwait(false);
            stream.Position = 0L; // reset the pointer, so we can read the stream from the start
            return stream;
        }

        /// <summary>
        /// Extracts the index of the simple JSON structure from the body payload.
        /// </summary>
        /// <param name="data">The raw body that needs to be parsed.</param>
        /// <returns>Indices of the JSON structure - first char and length</returns>
        public static (int Index, int Length) FindValidJsonIndex(byte[] data)
        {
            if (data == null!)
            {
                return (0, 0);
            }

            // Scans back for the last byte that can end a JSON value, then scans forward, within
            // that bound, for the first byte that can start one. For "\0\0{"a":1}\r\n" this gives
            // index 2 and length 7. Bytes are checked one at a time, not parsed.
            var firstValidCharIndex = 0;
            var lastValidCharIndex = data.Length - 1;

            while (lastValidCharIndex >= firstValidCharIndex)
            {
                if (IsValidJsonEnd(data[lastValidCharIndex]))
                {
                    break;
                }

                lastValidCharIndex--;
            }

            while (firstValidCharIndex <= lastValidCharIndex)
            {
                if (IsValidJsonStart(data[firstValidCharIndex]))
                {
                    break;
                }

                firstValidCharIndex++;
            }

            // Reached when no usable byte exists. The whole buffer is returned, so an empty array
            // gives (0, 0).
            if (firstValidCharIndex > lastValidCharIndex)
            {
                Log.Warning("Json is malformed, does not contain any valid chars");
                return (0, data.Length);
            }
            return (firstValidCharIndex, lastValidCharIndex - firstValidCharIndex + 1);
        }

        private static bool IsValidJsonEnd(byte b)
        {
            return b == '}'
                   || b == ']'
                   || b == '\"'
                   || b == 'e' // for 'true' and 'false'
                   || b == 'l' // for 'null'
                   || b >= '0' && b <= '9'; // any digit
        }

        private static bool IsValidJsonStart(byte b)
        {
            return b == '{'
                   || b == '['
                   || b == '\"'
                   || b == 't'
                   || b == 'f'
                   || b == 'n'
                   || b == '-' // for negative numbers
                   || b >= '0' && b <= '9'; // any digit
        }
    }
}
