/*
 * Relative time windows for reports, with NotAvailable at zero as the default value.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Reports
{
    public enum ReportRelativeTimePeriod
    {
        NotAvailable,
        Now,
        LastHour,
        LastDay,
        LastWeek,
        LastMonth,
        LastYear
    }
}
