/*
 * Creates a default printer state whose serial number is a fresh GUID string.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class EpsonDeviceFactory
    {
        public EpsonDeviceState CreateDevice()
        {
            return new EpsonDeviceState
            {
                General = { SerialNumber = Guid.NewGuid().ToString() },
            };
        }
    }
}
