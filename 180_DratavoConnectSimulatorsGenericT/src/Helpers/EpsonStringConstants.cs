/*
 * Fixed Epson identifiers: '@@'-separated strings for a PIC agent device type and a printer model,
 * plus a plain model name.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public class EpsonStringConstants
    {
        public EpsonStringConstants()
        {
        }

        public static string PicDeviceType = "Epson@@PICAgent@@1";

        public static string PicModel = "PICAgent";

        public static string PrinterModel = "Epson@@TM-T88VI@@1";
    }
}
