/*
 * Charge steps for Battery.chargeLevel, serialized by name rather than by number.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public enum BatteryLevel { EMPTY, FULL, QUARTER, HALF, THREE_QUARTERS };
}
