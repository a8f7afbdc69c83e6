/*
 * Concrete IPrintLabel used inside print requests. Its required members make System.Text.Json
 * deserialization fail when name, hash, template language or template content is missing from the
 * JSON.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrintLabel: IPrintLabel
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("sha256Hash")]
    public required string Sha256Hash { get; set; }

    [JsonPropertyName("templateLanguage")]
    public required string TemplateLanguage { get; set; }

    [JsonPropertyName("templateContent")]
    public required string TemplateContent { get; set; }

    [JsonPropertyName("templateVariables")]
    public IDictionary<string, string>? TemplateVariables { get; set; }

    /// <summary>
    /// Logs lengths instead of the template body. A null TemplateVariables prints
    /// "TemplateVariablesLen=" with nothing after it, because the null count renders as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"PrintLabel<Id={this.Id} Name={this.Name} Sha256={this.Sha256Hash} TemplateLanguage={this.TemplateLanguage} TemplateContentLen={this.TemplateContent.Length} TemplateVariablesLen={this.TemplateVariables?.Count}>";
    }
}
