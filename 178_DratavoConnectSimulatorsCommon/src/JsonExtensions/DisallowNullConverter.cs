/*
 * Throws JsonException whenever a member's value is null, both when reading and when writing. Any
 * non-null value is handed back to JsonSerializer with the same options.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.JsonExtensions
{
    /// <summary>
    /// Disallows NULL value explicitly.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DisallowNullConverter<T> : JsonConverter<T>
    {
        private readonly string _propertyName;
        /// <summary>
        /// Without this, System.Text.Json would not call the converter for null and would assign or
        /// write null directly. The checks below would then never see it.
        /// </summary>
        public override bool HandleNull => true;
        public DisallowNullConverter(string propertyName) => _propertyName = propertyName;

        public override T? Read(
				            ref Utf8JsonReader reader,
				            Type typeToConvert,
				            JsonSerializerOptions options)
        {
	        if (reader.TokenType == JsonTokenType.Null)
	        {
		        throw new JsonException($"Null value is not allowed for {_propertyName}.");
	        }
	        // A non-null token, such as a string or object, is deserialized normally as T.
	        return JsonSerializer.Deserialize<T>(ref reader, options);
        }

        public override void Write(
				            Utf8JsonWriter writer,
				            T? value,
				            JsonSerializerOptions options)
        {
	        // For a non-nullable value type T, value cannot be null, so this throw only happens
	        // for reference types or Nullable<T>.
	        if (value is null)
	        {
		        throw new JsonException($"Null value is not allowed for {_propertyName}.");
	        }
	        JsonSerializer.Serialize(writer, value, options);
        }
    }
}
