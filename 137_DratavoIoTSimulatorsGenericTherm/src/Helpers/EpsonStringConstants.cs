namespace Dratavo.IoT.Simulators.GenericThermal.Helpers;

/// <summary>
/// Class that contains the device type and model strings used for the EPSON M30 device.
/// </summary>
public class EpsonStringConstants
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public EpsonStringConstants()
    {
    }

    /// <summary>
    /// The device type for the PIC module for the EPSON M30 device.
    /// </summary>
    public static string PicDeviceType = "Epson@@PICAgent@@1";

    /// <summary>
    /// The model for the PIC module for the EPSON M30 device.
    /// </summary>
    public static string PicModel = "PICAgent";

    /// <summary>
    /// The model for the Printer module for the EPSON M30 device.
    /// </summary>
    public static string PrinterModel = "Epson@@TM-T88VI@@1";
}
