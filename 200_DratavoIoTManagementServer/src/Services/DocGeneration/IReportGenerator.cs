using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.AuditLogging;
using Dratavo.IoT.ManagementServer.WebEntities.UserEntities;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration;

/// <summary>
/// Provides methods to generate reports in various formats, including CSV and PDF, based on device or historical
/// data.
/// </summary>
/// <remarks>Implementations of this interface enable callers to create data reports from collections of device
/// or historical data entries and output them as CSV or PDF files. This is useful for exporting device status
/// information, historical logs, or other structured data for analysis, archiving, or sharing. All data must be
/// provided before report generation methods are called. Thread safety depends on the specific implementation; if
/// unspecified, assume that implementations are not thread-safe.</remarks>
public interface IReportGenerator
{
    /// <summary>
    /// Sets the data source for report generation using the specified device views.
    /// </summary>
    /// <param name="measurementSystemConfig">The configuration settings that define how measurements are displayed in reports. Cannot be null.</param>
    /// <param name="userPreferredMeasurementSystem">The user's preferred measurement system to use when formatting report measurements. If <see langword="null"/>,
    /// the default system is used.</param>
    /// <param name="content">The collection of device views to include in the report. Each item represents a device to be processed and exported.
    /// Cannot be null or contain null items.</param>
    /// <param name="includedNoIndexPropertys">A list of property names that should be included in the report even if they are not normally indexed.
    /// Can be null or empty to use only indexed properties.</param>
    /// <param name="utcOffset">The UTC offset, in hours, to use when formatting date and time values in the report.
    /// Specify null to use the server's local time zone.</param>
    void SetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<DeviceView> content, List<string> includedNoIndexPropertys, int? utcOffset);
    /// <summary>
    /// Sets the collection of historical device data entries to be used for subsequent operations.
    /// </summary>
    /// <param name="measurementSystemConfig">The configuration settings that define how measurements are displayed in reports. Cannot be null.</param>
    /// <param name="userPreferredMeasurementSystem">The user's preferred measurement system to use when formatting report measurements. If <see langword="null"/>,
    /// the default system is used.</param>
    /// <param name="content">The collection of historical data entries to process. Each entry represents a snapshot or event from a device's
    /// history. Cannot be null.</param>
    /// <param name="includedNoIndexPropertys">A list of property names that should be included in the report even if they are not normally indexed.
    /// Can be null or empty to use only indexed properties.</param>
    /// <param name="utcOffset">The UTC offset, in hours, to use when formatting date and time values in the report.
    /// Specify null to use the server's local time zone.</param>
    void SetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<HistoricalDataEntryView> content, List<string> includedNoIndexPropertys, int? utcOffset);
    /// <summary>
    /// Sets the data source for network inventory devices, applying the specified column configuration and optional
    /// time zone offset.
    /// </summary>
    /// <param name="content">The collection of network inventory device views to be used as the data source. Cannot be null.</param>
    /// <param name="columns">The columns to include in the export, along with their configuration settings.
    /// These settings determine which data fields are exported and how they are displayed.</param>
    /// <param name="utcOffset">The UTC offset, in hours, to use when converting date and time values. If null, times are interpreted in
    /// local time.</param>
    void SetInventoryDevicesData(IEnumerable<NetworkInventoryDeviceView> content,
        IEnumerable<IColumnExportConfig> columns, int? utcOffset);
    /// <summary>
    /// Sets the data for the inventory summary using the specified network inventory views and column export configuration.
    /// </summary>
    /// <param name="content">The collection of network inventory summary views to be used as the data source for the summary.
    /// Each view represents a distinct inventory item.</param>
    /// <param name="columns">The column export configurations that define which columns are included in the summary and how they are
    /// formatted.</param>
    /// <param name="utcOffset">An optional UTC offset, in hours, to use when adjusting date and time values in the summary.
    /// Specify null to use the server's local time zone.</param>
    void SetInventorySummaryData(IEnumerable<NetworkInventorySummaryView> content,
        IEnumerable<IColumnExportConfig> columns, int? utcOffset);
    /// <summary>
    /// Audit log events take only a UTC offset. Unlike the device and history setters, there is no
    /// measurement system or extra property list, and unlike the inventory setters there is no
    /// column selection.
    /// </summary>
    void SetAuditLoggingEventsData(IEnumerable<AuditLogEventView> content, int? utcOffset);
    /// <summary>
    /// Generates a CSV-formatted report as a string.
    /// </summary>
    /// <returns>A string containing the CSV report.</returns>
    public string GetCSVReport();
    /// <summary>
    /// Writes the CSV report to the specified file path.
    /// </summary>
    /// <param name="path">The file path to save the CSV report.</param>
    void SaveCSVReport(string path);
    /// <summary>
    /// Generates a stream containing the CSV report.
    /// </summary>
    /// <returns>A stream containing the CSV report.</returns>
    public Stream GetCSVStream();
    /// <summary>
    /// Generates a PDF report as a stream.
    /// </summary>
    /// <returns>A stream containing the PDF report.</returns>
    public Stream GetPDFReport();
    /// <summary>
    /// Generates an Excel report asynchronously and writes it to the specified file path.
    /// </summary>
    /// <param name="stream">The output stream where the Excel report will be written.</param>
    /// <param name="userPreferences">The collection of user preferences to include in the report.</param>
    /// <param name="reportName">The reportName to generate</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task WriteExcelReport(Stream stream, IEnumerable<UserPreferencesView> userPreferences, string reportName);
    /// <summary>
    /// Writes the PDF report to the specified file path.
    /// </summary>
    /// <param name="path">The file path where the report will be saved.</param>
    void SavePDFReport(string path);
    /// <summary>
    /// Report dimensions. The interface remarks require all data to be provided before generating,
    /// so read these only after one of the Set methods has been called.
    /// </summary>
    int RowCount { get; }
    int ColCount { get; }
}
