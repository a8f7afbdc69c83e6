/*
 * Normalises every DateTime read from JSON to UTC kind.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Json;

public class DateTimeAssumeUtcConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetDateTime();
        // A value without an offset keeps its clock time and is only labelled UTC, so 10:00 reads
        // as 10:00 UTC; 10:00 with an offset of +02:00 becomes 08:00 UTC.
        return value.Kind is DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(value, DateTimeKind.Utc) // Assume UTC if not specified
            : value.ToUniversalTime(); // Convert to UTC if already specified
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }
}
