/*
 * Typed view of a light state request, which HueLightService fills by sending the request
 * dictionary through JSON; properties the request lacks keep their defaults.
 */
namespace Dratavo.IoT.Simulators.Hue.Models.Huelight
{
    public class LightStateUpdate
    {
        public bool On { get; set; }
        public int Bri { get; set; }
        public int Hue { get; set; }
        public int Sat { get; set; }
        public int Ct { get; set; }
        public string Alert { get; set; }
        public string Effect { get; set; }
        public int Transitiontime { get; set; }
        public int BriInc { get; set; }
        public int SatInc { get; set; }
        public int HueInc { get; set; }
        public int CtInc { get; set; }
        public LightStateUpdate() { }
    }
}
