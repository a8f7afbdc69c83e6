/*
 * Reads and writes FilterExBoolBase polymorphically through a "type" string property that holds a
 * derived class's short name. Read parses the value into a document, looks the name up in a map
 * built once from the KnownType attributes on FilterExBoolBase, and deserializes into that type.
 * Any failure in Read surfaces as a JsonException wrapping the cause. Write serializes the runtime
 * type, copies its properties, then appends "type". For FilterExBoolStrLeftRight, Write also
 * stamps the runtime class names of Left and Right into those nested objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters
{
    /// <summary>
    /// Custom JSON converter for <see cref="FilterExBoolBase"/>.
    /// </summary>
    public class FilterExBoolBaseConverter : JsonConverter<FilterExBoolBase>
    {
        /// <summary>
        /// Built once per process and keyed by Type.Name, matched case-sensitively. If two known
        /// types share a short name, ToDictionary throws and the type initializer fails.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Type> TypeMap = typeof(FilterExBoolBase)
            .GetCustomAttributes(typeof(KnownTypeAttribute))
            .Cast<KnownTypeAttribute>()
            .ToDictionary(attr => attr.Type.Name, attr => attr.Type);

        /// <summary>
        /// Deserializes the json to <see cref="FilterExBoolBase"/>.
        /// </summary>
        /// <param name="reader"> The json reader </param>
        /// <param name="typeToConvert"> The type to convert</param>
        /// <param name="options"> The json serializer options</param>
        /// <returns> The deserialized object</returns>
        /// <exception cref="Exception"> the exception</exception>
        public override FilterExBoolBase Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            // Collects the reason from each failing branch, so the single throw at the end can
            // wrap it.
            Exception innerException = null;

            try
            {
                // ParseValue consumes the whole JSON value from the reader, which leaves the
                // reader positioned past it as the converter contract requires.
                using var doc = System.Text.Json.JsonDocument.ParseValue(ref reader);

                // Read the "type" property to determine the derived type
                if (doc.RootElement.TryGetProperty("type", out var typeElement))
                {
                    // A JSON null maps to an empty string, because TryGetValue throws on a null
                    // key. A non-string value makes GetString throw, and the catch below takes it.
                    string typeName = typeElement.GetString() ?? string.Empty;

                    if (TypeMap.TryGetValue(typeName, out Type derivedType))
                    {
                        // Deserializes with default options, not the caller's options.
                        return (FilterExBoolBase)System.Text.Json.JsonSerializer.Deserialize(doc, derivedType);
                    }

                    innerException = new System.Text.Json.JsonException($"Not supported type \"{typeName}\"");
                }
                else
                {
                    innerException = new System.Text.Json.JsonException($"Could not find the discriminator property \"type\"");
                }
            }
            catch (Exception ex)
            {
                // Also captures exceptions raised while deserializing the derived type itself.
                innerException = ex;
            }

            // Every path that does not return reaches this line, whether from an unknown name, a
            // missing "type" property or an exception.
            throw new System.Text.Json.JsonException("Failed to deserialize FilterExBoolBase", innerException);
        }

        /// <inheritdoc />
        public override void Write(System.Text.Json.Utf8JsonWriter writer, FilterExBoolBase value, System.Text.Json.JsonSerializerOptions options)
        {
            try
            {
                // Serialize the actual runtime type
                System.Text.Json.JsonDocument doc = System.Text.Json.JsonSerializer.SerializeToDocument(value, value.GetType(), options);

                writer.WriteStartObject();

                // FilterExBoolStrLeftRight is a special case because of the inner "type" discriminator
                if (value is FilterExBoolStrLeftRight innerValue)
                {
                    // Serializes the concrete instance to a mutable node with default options, so
                    // the nested objects can be edited before they are written.
                    var jsonNode = System.Text.Json.JsonSerializer.SerializeToNode(innerValue);

                    // Overwrites any "type" already present inside the nested objects with the
                    // runtime class name of each side.
                    jsonNode["left"]["type"] = innerValue.Left.GetType().Name;
                    jsonNode["right"]["type"] = innerValue.Right.GetType().Name;

                    // Replaces the document from the first serialization, so the edited node is
                    // the one written out.
                    doc = System.Text.Json.JsonSerializer.SerializeToDocument(jsonNode);
                }

                foreach (var property in doc.RootElement.EnumerateObject())
                {
                    property.WriteTo(writer);
                }

                // Written after all copied properties, so "type" always comes last in the emitted
                // object.
                writer.WriteString("type", value.GetType().Name);

                writer.WriteEndObject();
            }
            catch (Exception ex)
            {
                throw new System.Exception("Failed to serialize Query Filter", ex);
            }
        }
    }
}
