/*
 * Schedule frequency; Daily is the default value 0.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities
{
    public enum ReportScheduleOccurence
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2
    }
}
