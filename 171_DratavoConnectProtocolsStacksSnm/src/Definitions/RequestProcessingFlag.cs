namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions
{
    /// <summary>
    /// Selects which processing path handles a definition and which payload preparation
    /// InitializePayloadRelatedValues applies.
    /// </summary>
    public enum RequestProcessingFlag
    {
        DiscoverDevices,
        // The message handler (008) names the discovery flag Discover.
        Discover = DiscoverDevices,
        Set,
        Get,
        Trap,
        DownloadFile,
        UpdateFirmware,
        ExecuteFile,
        DownloadCertificate
    }
}
