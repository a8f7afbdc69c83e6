namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Notifies that the connection status check time of a device has been updated.
    /// </summary>
    /// <param name="deviceId">Id of the device.</param>
    /// <param name="offset">The updated check time.</param>
    public delegate void DeviceConnectionStatusCheckTimeUpdated(int deviceId, DateTimeOffset offset);
}
