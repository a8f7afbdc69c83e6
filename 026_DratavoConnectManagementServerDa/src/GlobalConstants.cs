namespace Dratavo.Connect.ManagementServer
{
    /// <summary>
    /// Constants shared by the management server and its data structures (declared nowhere else;
    /// written from its callers). Stored property ids read "{StoredPropertyPrefix}#{device type id}_{name}{time}",
    /// and those of device group stored properties "{StoredPropertyPrefix}#{StoredPropertyDeviceGroupIdentifier}_...".
    /// </summary>
    public static class GlobalConstants
    {
        public const string StoredPropertyPrefix = "storedproperty";

        public const string StoredPropertyDeviceGroupIdentifier = "devicegroup";
    }
}
