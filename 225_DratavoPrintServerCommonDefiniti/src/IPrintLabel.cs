/*
 * Defines the JSON shape of a print label: a template in a named language, optional template
 * variables and a hash field. PrintLabel implements it with the same JSON names.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public interface IPrintLabel
{
    [JsonPropertyName("id")]
    string? Id { get; set; }

    [JsonPropertyName("name")]
    string Name { get; set; }

    [JsonPropertyName("sha256Hash")]
    string Sha256Hash { get; set; }

    [JsonPropertyName("templateLanguage")]
    string TemplateLanguage { get; set; }

    [JsonPropertyName("templateContent")]
    string TemplateContent { get; set; }

    [JsonPropertyName("templateVariables")]
    IDictionary<string, string>? TemplateVariables { get; set; }
}
