/*
 * Names the request kinds an SnmpMessage is processed as; payload setup switches on them.
 */
namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public enum RequestProcessingFlag
    {
        DiscoverDevices,
        Set,
        Get,
        Trap,
        DownloadFile,
        UpdateFirmware,
        ExecuteFile,
        DownloadCertificate
    }
}
