/*
 * Reads TransportResponse<T> from JSON by parsing it into a JsonDocument, pulling out the
 * exact-case properties Response, Attributes and Exception, and rebuilding the remote exception as
 * a local Exception object.
 */
using Dratavo.CloudLink.Abstractions.Data;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.CloudLinkIntegration.Serializer;

internal class TransportResponseJsonConverter<T> : JsonConverter<TransportResponse<T>>
{
    public override TransportResponse<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var jsonDocument = JsonDocument.ParseValue(ref reader);
        var root = jsonDocument.RootElement;

        T response = default;
        // A missing or JSON-null Response leaves default(T); passing options on lets nested values
        // use the same converters.
        if (root.TryGetProperty("Response", out var responseElement) && responseElement.ValueKind != JsonValueKind.Null)
        {
            response = JsonSerializer.Deserialize<T>(responseElement.GetRawText(), options);
        }

        Dictionary<string, string> attributes = null;
        // A missing Attributes property leaves the dictionary null.
        if (root.TryGetProperty("Attributes", out var attributesElement))
        {
            attributes = JsonSerializer.Deserialize<Dictionary<string, string>>(attributesElement.GetRawText(), options);
        }

        Exception ex = null;
        if (root.TryGetProperty("Exception", out var exceptionElement) && exceptionElement.ValueKind != JsonValueKind.Null)
        {
            // Message and ClassName must both exist, since GetProperty throws outside the try
            // block when either is absent.
            var message = exceptionElement.GetProperty("Message").GetString() ?? string.Empty;
            var className = exceptionElement.GetProperty("ClassName").GetString() ?? string.Empty;
            try
            {
                // This needs a resolvable Exception type name with a public string constructor; any failure
                // falls back to a plain Exception that keeps the class name in its message.
                var exceptionType = Type.GetType(className);
                // For example, ClassName System.InvalidOperationException with Message x yields an
                // InvalidOperationException with message x, while an unresolvable name such as
                // Foo.Bar makes Type.GetType return null and gives an Exception with message
                // [Foo.Bar]: x.
                ex = typeof(Exception).IsAssignableFrom(exceptionType)
                    ? (Exception)Activator.CreateInstance(exceptionType, message)
                    : new Exception($"[{className}]: {message}");
            }
            catch
            {
                ex = new Exception($"[{className}]: {message}");
            }
        }

        // Any of the three values may be null or default in the rebuilt response.
        return new TransportResponse<T>
        {
            Response = response,
            Exception = ex,
            Attributes = attributes
        };
    }

    public override void Write(Utf8JsonWriter writer, TransportResponse<T> value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}
