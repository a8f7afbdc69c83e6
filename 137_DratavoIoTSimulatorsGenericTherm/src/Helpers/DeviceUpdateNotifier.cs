using System;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.Telrivia;

namespace Dratavo.IoT.Simulators.GenericThermal.Helpers;

/// <summary>
/// Defines a class that can be used to send a deviceId and an object of type SatoDevice.
/// </summary>
/// <remarks>This is used to alert subscribers of changes to a particular device.</remarks>
public class SatoDeviceUpdatedEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the DeviceId.
    /// </summary>
    /// <value>This is the string containing the deviceId.</value>
    public string DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the updated SatoDevice.
    /// </summary>
    /// <value>This is the SatoDevice containing the update information.</value>
    public SatoDevice UpdatedSatoDevice { get; set; }
}

/// <summary>
/// Defines a class that can be used to send a deviceId and an object of type BluetoothDevice.
/// </summary>
/// <remarks>This is used to alert subscribers of changes to a particular device.</remarks>
public class BluetoothDeviceUpdatedEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the DeviceId.
    /// </summary>
    /// <value>This is the string containing the deviceId.</value>
    public string DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the updated BluetoothDevice.
    /// </summary>
    /// <value>This is the BluetoothDevice containing the update information.</value>
    public BluetoothDevice UpdatedBluetoothDevice { get; set; }
}

/// <summary>
/// Defines a subscriber channel that can be called to alert any attached subscribers.
/// </summary>
public static class DeviceUpdateNotifier
{
    /// <summary>
    /// The event raised when a SatoDevice is updated.
    /// </summary>
    public static event EventHandler<SatoDeviceUpdatedEventArgs> SatoDeviceUpdated;

    /// <summary>
    /// The event raised when a BluetoothDevice is updated.
    /// </summary>
    public static event EventHandler<BluetoothDeviceUpdatedEventArgs> BluetoothDeviceUpdated;

    /// <summary>
    /// Raises the SatoDeviceUpdated event so subscribers are notified of an update.
    /// </summary>
    /// <param name="deviceId">The deviceId to send.</param>
    /// <param name="updatedDevice">The updated SatoDevice to send.</param>
    public static void NotifySatoDeviceUpdated(string deviceId, SatoDevice updatedDevice)
    {
        // Listeners run synchronously on the caller's thread with a null sender, so a throwing
        // handler stops later handlers and reaches the caller.
        SatoDeviceUpdated?.Invoke(null, new SatoDeviceUpdatedEventArgs() { DeviceId = deviceId, UpdatedSatoDevice = updatedDevice });
    }

    /// <summary>
    /// Raises the BluetoothDeviceUpdated event so subscribers are notified of an update.
    /// </summary>
    /// <param name="deviceId">The deviceId to send.</param>
    /// <param name="updatedDevice">The updated BluetoothDevice to send.</param>
    public static void NotifyBluetoothDeviceUpdated(string deviceId, BluetoothDevice updatedDevice)
    {
        // The null check skips raising when nobody has subscribed, so notifying with no listeners
        // does nothing.
        BluetoothDeviceUpdated?.Invoke(null, new BluetoothDeviceUpdatedEventArgs() { DeviceId = deviceId, UpdatedBluetoothDevice = updatedDevice });
    }
}
