/*
 * Answers a registry refresh with one PrinterStateSnapshot per printer, serialized under the short
 * JSON name pl.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions.Payload;

public class PrinterRegistryRefreshResponseMessagePayload
{
    public const string MessageType = "PrinterRegistryRefreshResponse";

    [JsonPropertyName("pl")]
    public required List<PrinterStateSnapshot> Printers { get; set; }
}
