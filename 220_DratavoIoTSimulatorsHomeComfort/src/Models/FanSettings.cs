namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    /// <summary>
    /// The changeable part of a thermostat's fan: its mode, one of the Fan's allowed modes. A new
    /// fan runs in Auto. The fan route's POST body replaces it as bound, with no check of the mode.
    /// </summary>
    public class FanSettings
    {
        public FanSettings()
        {
            Mode = EnumFanMode.Auto.ToString();
        }

        public string Mode { get; set; }
    }
}
