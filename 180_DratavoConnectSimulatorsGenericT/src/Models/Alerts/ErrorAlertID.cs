/*
 * Error alert identifiers, pairing a battery-low alert with its clear.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;

public enum ErrorAlertID
{
    BATTERY_LOW,
    BATTERY_LOW_CLEAR
}
