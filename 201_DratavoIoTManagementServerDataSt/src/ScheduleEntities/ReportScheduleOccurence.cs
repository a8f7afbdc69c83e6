/*
 * How often a report schedule recurs: daily, weekly or monthly.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities
{
    public enum ReportScheduleOccurence
    {
        Daily,
        Weekly,
        Monthly
    }
}
