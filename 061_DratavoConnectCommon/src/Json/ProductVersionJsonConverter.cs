/*
 * Reads and writes ProductVersion as its plain string form; a null version is written as JSON
 * null, and reading passes the token's string straight to the ProductVersion constructor.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Json;

public class ProductVersionJsonConverter : JsonConverter<ProductVersion>
{
	public override ProductVersion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		return new(reader.GetString());
	}

	public override void Write(Utf8JsonWriter writer, ProductVersion value, JsonSerializerOptions options)
	{
		writer.WriteStringValue(value?.ToString());
	}
}
