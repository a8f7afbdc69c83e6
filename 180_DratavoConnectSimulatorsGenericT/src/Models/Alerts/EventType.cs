/*
 * Alert event kinds, including both plain and _ALERT forms of notification and error.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;

public enum EventType
{
    NOTIFICATION_ALERT,
    ERROR_ALERT,
    NOTIFICATION,
    ERROR,
    INFO,
    INFORMATION,
    WARNING
}
