namespace Dratavo.TelnoNex.DraveNia.Interfaces
{
    /// <summary>
    /// Interface denotes that the object is related to an device.
    /// </summary>
    public interface IHaveDeviceId
    {
        /// <summary>
        /// Gets id of the device on which the object is related to.
        /// </summary>
        string DeviceId { get; }
    }
}
