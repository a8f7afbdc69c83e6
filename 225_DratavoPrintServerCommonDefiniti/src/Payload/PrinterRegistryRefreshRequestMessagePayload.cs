/*
 * Carries the filters of a printer registry refresh request, tagged by the MessageType constant;
 * both lists must be set on creation.
 */
namespace Dratavo.PrintServer.Common.Definitions.Payload;

public class PrinterRegistryRefreshRequestMessagePayload
{
    public const string MessageType = "PrinterRegistryRefreshRequest";

    public required List<string> DeviceTypeFilters { get; set; }

    public required List<string> Models { get; set; }
}
