/*
 * The kinds of report column: string, date-time, numeric, or AutoSize.
 */
namespace Dratavo.Connect.Common
{
    public enum ReportColumnType
    {
        String,
        DateTime,
        Numeric,
        AutoSize,
    }
}
