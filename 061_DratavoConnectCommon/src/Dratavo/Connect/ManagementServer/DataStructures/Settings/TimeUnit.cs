/*
 * Calendar units paired with an integer count in truncation settings.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public enum TimeUnit
{
    Days,
    Weeks,
    Months,
    Year
}
