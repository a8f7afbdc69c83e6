/*
 * Defines a report generator that is fed device, historical, inventory or audit-log views through
 * a setter and then renders them as CSV text, stream or file, as a PDF stream or file, or as an
 * Excel workbook. None of the render methods take content as an argument, so the content set by a
 * setter lives in the generator between calls.
 */
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration;

public interface IReportGenerator
{
    void SetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<DeviceView> content, List<string> includedNoIndexPropertys, int? utcOffset);
    void SetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<HistoricalDataEntryView> content, List<string> includedNoIndexPropertys, int? utcOffset);
    void SetInventoryDevicesData(IEnumerable<NetworkInventoryDeviceView> content, IEnumerable<IColumnExportConfig> columns, int? utcOffset = null);
    void SetInventorySummaryData(IEnumerable<NetworkInventorySummaryView> content, IEnumerable<IColumnExportConfig> columns, int? utcOffset = null);
    void SetAuditLoggingEventsData(IEnumerable<AuditLogEventView> content, int? utcOffset = null);

    string GetCSVReport();

    void SaveCSVReport(string path);

    Stream GetCSVStream();
    public Stream GetPDFReport();

    /// <summary>
    /// The only asynchronous renderer; it writes into a stream the caller supplies and also takes
    /// user preferences and a report name.
    /// </summary>
    Task WriteExcelReport(Stream stream, IEnumerable<UserPreferencesView> userPreferences, string reportName);

    void SavePDFReport(string path);

    int RowCount { get; }

    int ColCount { get; }
}
