/*
 * Exposes a finished tabular report: typed headers, their titles, string rows, and row and column
 * counts.
 */
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration;
public interface IReportBuilder
{
    ReportHeader[] Headers { get; }

    string[] GetHeaderTitles();

    List<string[]> Data { get; }

    int RowCount { get; }

    int ColCount { get; }
}
