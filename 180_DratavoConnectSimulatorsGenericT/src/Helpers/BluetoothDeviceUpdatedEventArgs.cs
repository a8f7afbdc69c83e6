/*
 * Event payload for NotifyBluetoothDeviceUpdated, pairing a device id with the updated Bluetooth
 * device object.
 */
using System;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;                                                                                     

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public class BluetoothDeviceUpdatedEventArgs : EventArgs
    {
        public string DeviceId { get; set; }
        public Simulators.Common.BluetoothDevice.BluetoothDevice UpdatedBluetoothDevice { get; set; }
    }
}
