/*
 * Holds three string settings: a device model path, an API version path and an Oem value.
 */
namespace Dratavo.Connect.Protocols.Utilities.PADefinitions
{
    public class DeviceTypeTemplate
    {
        public string DeviceModelPath { get; set; }
        public string ApiVersionPath { get; set; }
        public string Oem { get; set; }
    }
}
