/*
 * Wraps the file directory under the JSON key "success", the same envelope shape as SatoSettings.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato;

public class SatoDirectory
{
    [JsonPropertyName("success")]
    public DirectoryDetails DirectoryDetails { get; set; } = new();
}
