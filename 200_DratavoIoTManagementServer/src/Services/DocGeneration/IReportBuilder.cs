using System.Collections.Generic;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration;

public interface IReportBuilder
{
    /// <summary>
    /// Managed Files Headers
    /// </summary>
    ReportHeader[] Headers { get; }

    /// <summary>
    /// Managed Files Data translated for .CSV reports
    /// </summary>
    List<string[]> Data { get; }

    /// <summary>
    /// Number of rows and columns in the built report, exposed next to Headers and Data.
    /// </summary>
    int RowCount { get; }
    int ColCount { get; }

    /// <summary>
    /// Retrieves the headers of the Managed Files for processing.
    /// </summary>
    /// <returns>array of report headers</returns>
    string[] GetHeaderTitles();
}
