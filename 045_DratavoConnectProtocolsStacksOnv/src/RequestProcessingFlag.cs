namespace Dratavo.Connect.Protocols.Stacks.Onvif.Utilities
{
    /// <summary>
    /// Processing kind per message; Regular is the default value for an unset property.
    /// </summary>
    public enum RequestProcessingFlag
    {
        Regular,
        Discover,
        SystemDateAndTime,
        SearchNewDevices,
        PullPointCreate,
        PullMessages,
        UpdateFirmware
    }
}
