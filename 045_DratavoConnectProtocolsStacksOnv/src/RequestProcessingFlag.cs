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
        UpdateFirmware,

        // The names the ONVIF message handler looks definitions up by (a later revision of the same kinds).
        InitialInfo = Discover,
        DeviceTime = SystemDateAndTime,
        AlertInfo = PullPointCreate,
        AlertPull = PullMessages
    }
}
