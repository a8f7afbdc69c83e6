/*
 * Schedule day option: Custom at zero or Last at one.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities
{
    public enum RelativeDay
    {
        Custom,
        Last
    }
}
