/*
 * Health states for Battery.health, which the shared options write to JSON by name.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public enum BatteryHealth { DEVICE_BATTERY_HEALTH_GOOD, DEVICE_BATTERY_HEALTH_COLD, DEVICE_BATTERY_HEALTH_DEAD, DEVICE_BATTERY_HEALTH_OVER_HEAT, DEVICE_BATTERY_HEALTH_OVER_VOLTAGE };
}
