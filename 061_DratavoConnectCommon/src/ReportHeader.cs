namespace Dratavo.Connect.Common
{
    /// <summary>
    /// A column's title paired with its type data, kept as a value record.
    /// </summary>
    public record struct ReportHeader(string Title, ReportColumnTypeData ColumnType);
}
