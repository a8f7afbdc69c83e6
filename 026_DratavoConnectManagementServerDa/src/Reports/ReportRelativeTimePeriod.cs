/*
 * Relative report periods numbered from 0: NotAvailable is 0, Now 1 and LastYear 6.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Reports
{
    public enum ReportRelativeTimePeriod
    {
        NotAvailable = 0,
        Now,
        LastHour,
        LastDay,
        LastWeek,
        LastMonth,
        LastYear
    }
}
