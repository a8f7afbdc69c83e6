using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters
{
    /// <summary>
    /// Deserializes polymorphic FilterExValue using the Type property
    /// </summary>
    public class FilterExValueConverter : JsonConverter<FilterExValue>
    {
        /// <summary>
        /// Known types for deserialization
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Type> TypeMap = typeof(FilterExValue)
            .GetCustomAttributes<KnownTypeAttribute>()
            .ToDictionary(a => a.Type.Name, a => a.Type);

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="typeToConvert">Type of the object.</param>
        /// <param name="options">The calling serializer.</param>
        /// <returns></returns>
        /// <exception cref="Exception">Failed to read json</exception>
        public override FilterExValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Holds whatever failed inside the try so it can travel as the inner exception of the
            // single error thrown at the end.
            Exception? internalException = null;
            try
            {
                // ParseValue consumes the whole object from the reader, so the reader is left past
                // it whether or not a known type is found.
                using var doc = JsonDocument.ParseValue(ref reader);
                // GetProperty is case-sensitive and throws when "type" is absent; that error is
                // caught below and wrapped.
                var typeElement = doc.RootElement.GetProperty("type");
                var typeId = typeElement.GetString();

                // A type name missing from the KnownType list falls through to the generic
                // exception with no inner exception.
                if (TypeMap.TryGetValue(typeId, out var targetType))
                {
                    // Uses default serializer options rather than the caller's, so naming or
                    // converter settings in the caller do not apply to the concrete type.
                    var instance = JsonSerializer.Deserialize(doc, targetType);
                    return (FilterExValue)instance;
                }
            }
            catch (Exception exception)
            {
                internalException = exception;
            }

            // Reached both on a caught error and on an unknown type name, so callers get one
            // exception type for every failure.
            throw new Exception("Failed to deserialize FilterExValue", internalException);
        }

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="options">The calling serializer.</param>
        /// <exception cref="Exception">Failed to serialize Query Filter </exception>
        public override void Write(Utf8JsonWriter writer, FilterExValue value, JsonSerializerOptions options)
        {
            try
            {
                // Serializing as object makes the runtime type's own properties get written, not
                // only those of FilterExValue.
                using var doc = JsonSerializer.SerializeToDocument<object>(value, options);

                writer.WriteStartObject();

                foreach (var prop in doc.RootElement.EnumerateObject())
                {
                    prop.WriteTo(writer);
                }

                // Written after the copied properties, so a property already named "type" would
                // appear twice in the output.
                writer.WriteString("type", value.GetType().Name);
                writer.WriteEndObject();
            }
            catch (Exception exception)
            {
                // Any failure, including a null value reaching GetType, surfaces wrapped with this
                // message.
                throw new Exception("Failed to serialize Query Filter", exception);
            }
        }
    }
}
