namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions
{
    /// <summary>
    /// Selects which processing path handles a definition and which payload preparation
    /// InitializePayloadRelatedValues applies.
    /// </summary>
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
