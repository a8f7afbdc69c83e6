/*
 * Broadcasts device updates through static events, one for Sato devices and one for Bluetooth
 * devices. Handlers receive a null sender, and a notify call with no subscribers does nothing.
 * Static events keep their handlers for the life of the process unless those handlers unsubscribe.
 */
using System;

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public static class DeviceUpdateNotifier
    {
        public static event EventHandler<SatoDeviceUpdatedEventArgs> SatoDeviceUpdated;
        public static event EventHandler<BluetoothDeviceUpdatedEventArgs> BluetoothDeviceUpdated;

        public static void NotifySatoDeviceUpdated(string deviceId, Simulators.Common.Sato.SatoDevice updatedDevice)
        {
            SatoDeviceUpdated?.Invoke(null, new SatoDeviceUpdatedEventArgs
            {
                DeviceId = deviceId,
                UpdatedSatoDevice = updatedDevice
            });
        }

        public static void NotifyBluetoothDeviceUpdated(string deviceId, Simulators.Common.BluetoothDevice.BluetoothDevice updatedDevice)
        {
            BluetoothDeviceUpdated?.Invoke(null, new BluetoothDeviceUpdatedEventArgs
            {
                DeviceId = deviceId,
                UpdatedBluetoothDevice = updatedDevice
            });
        }
    }
}
