/*
 * Battery levels; numeric order does not follow charge, since FULL is 1.
 */
namespace Dratavo.Connect.Simulators.Common.GenericSim;

public enum BatteryLevel
{
    EMPTY,
    FULL,
    QUARTER,
    HALF,
    THREE_QUARTERS
}
