/*
 * Lists semantic tags grouped by comment; values are implicit, so Default is zero and adding a
 * member mid-list shifts the number of every member after it.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews
{
    public enum SemanticType
    {
        // For internal use only
        Default,

        // General
        FQDN, IPv4, IPv6, macaddress, serialnumber, modelId,

        // Manufacturer specific.
        manufacturer,

        // Device Alert
        AlertID, AlertDescription, AlertType, AlertTimestamp,

        /// <summary>
        /// Has no group comment of its own.
        /// </summary>
        firmwareVersion,

        // Printer Agent-Zebra
        LinkedPrinterId, LinkedAgentId, PrintLanguage, Dpi, ActiveEncodingForLabels, LabelWidth, LabelHeight, ConnectionStatus, Location, MediaType, Darkness, PrintSpeed, DeviceName,
        TcpPort
    }
}
