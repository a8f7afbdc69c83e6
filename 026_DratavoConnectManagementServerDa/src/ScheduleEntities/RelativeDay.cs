/*
 * Day selector for schedules; Custom is 0 and Last is 1.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities
{
    public enum RelativeDay
    {
        Custom = 0,
        Last = 1,
    }
}
