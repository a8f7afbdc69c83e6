using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;


namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters
{
    /// <summary>
    /// Custom JSON converter for <see cref="FilterExBase"/>.
    /// </summary>
    public class FilterExBaseConverter : JsonConverter<FilterExBase>
    {
        /// <summary>
        /// Maps a derived class's short name to its Type, built from the KnownType attributes on
        /// FilterExBase. Two known types with the same short name make ToDictionary throw when the
        /// class is first used.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Type> TypeMap = typeof(FilterExBase)
            .GetCustomAttributes(typeof(KnownTypeAttribute))
            .Cast<KnownTypeAttribute>()
            .ToDictionary(attr => attr.Type.Name, attr => attr.Type);

        /// <summary>
        /// Deserializes the json to <see cref="FilterExBase"/>.
        /// </summary>
        /// <param name="reader"> The json reader </param>
        /// <param name="typeToConvert"> The type to convert</param>
        /// <param name="options"> The json serializer options</param>
        /// <returns> The deserialized object</returns>
        /// <exception cref="Exception"> the exception</exception>
        public override FilterExBase Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            Exception innerException = null;

            try
            {
                using var doc = JsonDocument.ParseValue(ref reader);

                // A missing "type" property throws inside the try and is wrapped below.
                var typeElement = doc.RootElement.GetProperty("type");

                string typeName = typeElement.GetString();

                // An unknown or null type name is not matched and falls through to the generic
                // failure with no inner exception. A null name makes the dictionary lookup throw,
                // which is then wrapped as the inner exception.
                if (TypeMap.TryGetValue(typeName, out Type targetType))
                {
                    // Deserialized without the caller's options, so nested settings and converters
                    // from those options do not apply here.
                    return (FilterExBase)JsonSerializer.Deserialize(doc, targetType);
                }
            }
            catch (Exception ex)
            {
                innerException = ex;
            }

            throw new Exception("Failed to deserialize Query Filter", innerException);
        }

        /// <summary>
        /// Serializes the <see cref="FilterExBase"/> to json.
        /// </summary>
        /// <param name="writer"> The json writer</param>
        /// <param name="value"> The object to write</param>
        /// <param name="options"> The json serializer options</param>
        public override void Write(Utf8JsonWriter writer, FilterExBase value, JsonSerializerOptions options)
        {
            try
            {
                using var doc = JsonSerializer.SerializeToDocument(value, value.GetType(), options);

                writer.WriteStartObject();

                foreach (var property in doc.RootElement.EnumerateObject())
                {
                    property.WriteTo(writer);
                }

                // The discriminator is appended after the copied properties and must match a key
                // of TypeMap for Read to reverse it.
                writer.WriteString("type", value.GetType().Name);

                writer.WriteEndObject();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to serialize Query Filter", ex);
            }
        }
    }

}
