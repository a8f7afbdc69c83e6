/*
 * Battery health states; the default value 0 is DEVICE_BATTERY_HEALTH_GOOD.
 */
namespace Dratavo.Connect.Simulators.Common.GenericSim;

public enum BatteryHealth
{
    DEVICE_BATTERY_HEALTH_GOOD,
    DEVICE_BATTERY_HEALTH_COLD,
    DEVICE_BATTERY_HEALTH_DEAD,
    DEVICE_BATTERY_HEALTH_OVER_HEAT,
    DEVICE_BATTERY_HEALTH_OVER_VOLTAGE
}
