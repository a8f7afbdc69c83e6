using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.LanguageConverter;

/// <summary>
/// Represents the configuration class for language converters.
/// </summary>
public class LanguageConverterConfig
{
    /// <summary>
    /// The default language converter configuration.
    /// </summary>
    public static LanguageConverterConfig Default { get; } = new LanguageConverterConfig();

    /// <summary>
    /// Gets or sets the directory path of all the language converter dlls.
    /// </summary>
    [JsonPropertyName("path")]
    public string Path { get; set; } = "./LanguageConverters/";
}
