/*
 * Reads JSON dates as UTC. Values that carry a Local or Utc kind are converted to universal time.
 * Values with no zone information are treated as already UTC, so their clock time is not shifted.
 */
using System;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Dratavo.IoT.Common.Json
{
    public class DateTimeAssumeUtcConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var dateTime = reader.GetDateTime();
            return dateTime.Kind != DateTimeKind.Unspecified ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteStringValue(value); //same as default serializer
    }
}
