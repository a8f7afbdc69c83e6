/*
 * Time units Days, Weeks and Months, valued 0, 1 and 2.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum TimeUnit
    {
        Days,
        Weeks,
        Months
    }
}
