// ReSharper disable InconsistentNaming
namespace Dratavo.IoT.Simulators.Common.MQTT;




/// <summary>
/// Plain identity record for a device: an identifier and a type string.
/// </summary>
public class DeviceInfo
{
    public string Id { get; set; }
    public string Type { get; set; }
}
