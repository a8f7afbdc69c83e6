/*
 * Pairs a list of device ids with a single Enabled flag.
 */
namespace Dratavo.Connect.Simulators.Common.BluetoothDevice.Requests;

public class SwitchDevicesRequest
{
    public List<string> DeviceIds { get; set; }
    
    public bool Enabled { get; set; }
}
