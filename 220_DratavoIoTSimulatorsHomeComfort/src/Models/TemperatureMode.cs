/*
 * Temperature mode flags, both false by default.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class TemperatureMode
    {
        public bool FeelsLike { get; set; }

        public bool Air { get; set; }
    }
}
