/*
 * Special mode flag; auto-changeover defaults to false.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class SpecialMode
    {
        public bool AutoChangeoverActive { get; set; }
    }
}
