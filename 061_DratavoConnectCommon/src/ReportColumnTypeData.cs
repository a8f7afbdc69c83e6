namespace Dratavo.Connect.Common
{
    /// <summary>
    /// Size is optional; null means no size given for the column.
    /// </summary>
    public record struct ReportColumnTypeData(ReportColumnType Type, int? Size);
}
