/*
 * Holds an error identifier and message, mapping the capitalized JSON keys onto lowercase
 * properties and converting with the shared serializer settings.
 */
namespace Dratavo.Connect.Simulators.Common.Sato.DTO;

using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.GenericSim;

public class Error
{
    [JsonPropertyName("ErrorId")]
    public ErrorId? errorId { get; set; }

    [JsonPropertyName("ErrorMessage")]
    public string? errorMessage { get; set; }

	/// <summary>
	/// Deserialize returns null for the JSON literal null, even though the return type is declared
	/// non-nullable.
	/// </summary>
	public static Error FromJson(string data) => JsonSerializer.Deserialize<Error>(data, SerializerSettings.Settings);
	public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
}
