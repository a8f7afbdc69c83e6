namespace Dratavo.Connect.Common
{
    /// <summary>
    /// Size is optional; null means no size given for the column.
    /// </summary>
    public record struct ReportColumnTypeData
    {
        // The callers name the type argument typeArg and often leave the size out.
        public ReportColumnTypeData(ReportColumnType typeArg, int? size = null)
        {
            Type = typeArg;
            Size = size;
        }

        public ReportColumnType Type { get; init; }

        public int? Size { get; init; }
    }
}
