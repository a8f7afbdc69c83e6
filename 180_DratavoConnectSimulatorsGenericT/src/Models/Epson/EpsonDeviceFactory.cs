/*
 * Builds a printer state with all default settings and a fresh random serial number on each call.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    public class EpsonDeviceFactory
    {
        public EpsonDeviceState CreateDevice()
        {
            return new EpsonDeviceState
            {
                General = { SerialNumber = Guid.NewGuid().ToString() }
            };
        }
    }
}
