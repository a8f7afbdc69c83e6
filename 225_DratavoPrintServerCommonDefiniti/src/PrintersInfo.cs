/*
 * Names the printer language, resolution and target devices for a print request.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrintersInfo: IPrintersInfo
{
    [JsonPropertyName("printerLanguage")]
    public required string PrinterLanguage { get; set; }

    [JsonPropertyName("dpi")]
    public int Dpi { get; set; }

    /// <summary>
    /// Collects every JSON member that no other property matches; a key named auxiliaryData would
    /// land inside it as one entry.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, object>? AuxiliaryData { get; set; }

    /// <summary>
    /// PrinterDevice has no Equals override, so the set compares by reference and keeps two devices
    /// that share a deviceId.
    /// </summary>
    [JsonPropertyName("devices")]
    public required ISet<PrinterDevice> Devices { get; set; }

    public override string ToString()
    {
        return $"PrintersInfo<PrinterLanguage={this.PrinterLanguage} Dpi={this.Dpi} DevicesLen={this.Devices.Count}>";
    }
}
