namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Value types of device fields used when filtering devices.
    /// </summary>
    public enum DeviceFieldValueType
    {
        /// <summary>
        /// Values are explicit, so renumbering changes what any stored integer means.
        /// </summary>
        String = 0,
        Number = 1,
        Date = 2,
        DateTime = 3,
        Common = 4,
    }
}
