/*
 * Vacation hold flag, disabled by default.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class VacationHold
    {
        public bool Enabled { get; set; }
    }
}
