/*
 * Defines the JSON shape of printer settings for a job. PrintersInfo implements it, but collects
 * AuxiliaryData as extension data instead.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public interface IPrintersInfo
{
    [JsonPropertyName("printerLanguage")]
    string PrinterLanguage { get; set; }

    [JsonPropertyName("dpi")]
    int Dpi { get; set; }

    [JsonPropertyName("auxiliaryData")]
    IDictionary<string, object>? AuxiliaryData { get; set; }
}
