/*
 * Names the unit (days, weeks or months) that goes with a numeric time value in the truncation
 * settings.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings;

public enum TimeUnit
{
    Days = 0, Weeks = 1, Months = 2
}
