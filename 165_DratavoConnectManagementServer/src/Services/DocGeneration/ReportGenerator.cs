/*
 * Turns one set of report rows into CSV, PDF or Excel output. Each Set method builds a report
 * builder for its kind of content, fills it and makes it the current one. Every output method and
 * RowCount/ColCount then read headers and rows from that builder, so a Set method must run before
 * any output call. A later Set call replaces the earlier data. ReportGeneratorHelper picks the
 * format from a DocType and a zip flag, then returns the stream with a file name carrying the
 * matching extension.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.DocGeneration;
using Dratavo.Connect.ManagementServer.Services.UnitConversion;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;
using Dratavo.Connect.Pdf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ErrorCode = Dratavo.Connect.ManagementServer.WebEntities.ErrorCode;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration;

public class ReportGenerator : IReportGenerator
{
    /// <summary>
    /// The three services are passed on only to the device-view and historical-entry builders; the
    /// inventory, inventory-summary and audit-log builders are created without them.
    /// </summary>
    public ReportGenerator(IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ITranslationService translationService,
        IPropertyConversionService propertyConversionService)
    {
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        TranslationService = translationService;
        PropertyConversionService = propertyConversionService;
    }

    /// <summary>
    /// Counts come from whichever builder the most recent Set call installed.
    /// </summary>
    public int RowCount => currentBuilder.RowCount;

    public int ColCount => currentBuilder.ColCount;

    public void SetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<DeviceView> content, List<string> includedNoIndexProperties, int? utcOffset)
    {
        // currentBuilder is replaced before the new builder is filled, so if the builder's SetData
        // throws, the generator keeps the new builder, not the previous one.
        var builder = new ReportBuilderDeviceView(DeviceTypesInMemoryService, TranslationService, PropertyConversionService);
        currentBuilder = builder;
        builder.SetData(measurementSystemConfig, userPreferredMeasurementSystem, content, includedNoIndexProperties, utcOffset);
    }

    public void SetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<HistoricalDataEntryView> content, List<string> includedNoIndexProperties, int? utcOffset)
    {
        var builder = new ReportBuilderHistoricalDataEntryView(DeviceTypesInMemoryService, TranslationService, PropertyConversionService);
        currentBuilder = builder;
        builder.SetData(measurementSystemConfig, userPreferredMeasurementSystem,
            content, includedNoIndexProperties, utcOffset);
    }

    /// <summary>
    /// Inventory data takes an explicit column configuration instead of the measurement settings
    /// and property list used for device views.
    /// </summary>
    public void SetInventoryDevicesData(IEnumerable<NetworkInventoryDeviceView> content, IEnumerable<IColumnExportConfig> columns,
        int? utcOffset = null)
    {
        var builder = new ReportBuilderInventoryDevice();
        currentBuilder = builder;
        builder.SetData(content, columns, utcOffset);
    }

    public void SetInventorySummaryData(IEnumerable<NetworkInventorySummaryView> content, IEnumerable<IColumnExportConfig> columns,
        int? utcOffset = null)
    {
        var builder = new ReportBuilderInventorySummaryView();
        currentBuilder = builder;
        builder.SetData(content, columns, utcOffset);
    }

    public void SetAuditLoggingEventsData(IEnumerable<AuditLogEventView> content, int? utcOffset = null)
    {
        var builder = new ReportBuilderAuditLoggingEventView();
        currentBuilder = builder;
        builder.SetData(content, utcOffset);
    }
    #region Public methods

    /// <summary>
    /// Get a string corresponding to a CSV file with the current data.
    /// </summary>
    /// <returns> Complete csv file as a string </returns>
    public string GetCSVReport()
    {
        // CSV output uses GetHeaderTitles, while the Excel path uses Headers.
        return CSVBuilder.Build(
            currentBuilder.GetHeaderTitles(),
            currentBuilder.Data);
    }
    public void SaveCSVReport(string path)
    {
        var csv = CSVBuilder.Build(
            currentBuilder.GetHeaderTitles(),
            currentBuilder.Data);

        // File.WriteAllText creates or overwrites the file and writes UTF-8 without a byte-order
        // mark.
        File.WriteAllText(path, csv);
    }

    public Stream GetCSVStream()
    {
        var csv = CSVBuilder.Build(
            currentBuilder.GetHeaderTitles(),
            currentBuilder.Data);
        // The MemoryStream wraps the encoded bytes and starts at position 0, so the caller can
        // read it at once and is responsible for disposing it.
        return new MemoryStream(Encoding.UTF8.GetBytes(csv));
    }

    public Stream GetPDFReport()
    {
        var builder = new PdfBuilder();
        builder.CreateTable(
            currentBuilder.GetHeaderTitles(),
            currentBuilder.Data);

        return builder.SavePdfToStream();
    }

    public async Task WriteExcelReport(Stream stream, IEnumerable<UserPreferencesView>? userPreferences, string reportName)
    {
        // Preferences are scanned in order, so if "dateFormat" or "timeFormat" appears twice, the
        // last value wins.
        string? userDateFormat = null;
        string? userTimeFormat = null;
        if (userPreferences != null)
        {
            foreach (var preference in userPreferences)
            {
                if (preference.PropertyName == "dateFormat")
                {
                    userDateFormat = preference.PropertyValue;
                }

                if (preference.PropertyName == "timeFormat")
                {
                    userTimeFormat = preference.PropertyValue;
                }
            }
        }

        // Null or empty values fall back to defaults. The date uses the current culture's short
        // pattern, for example "M/d/yyyy" under en-US. The time uses the 12-hour "h:mm a", which
        // renders 14:05 as "2:05 PM".
        if (string.IsNullOrEmpty(userDateFormat))
        {
            userDateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }
        if (string.IsNullOrEmpty(userTimeFormat))
        {
            userTimeFormat = "h:mm a";
        }

        // Both formats are non-empty at this point, which is why the null-forgiving operators are
        // used.
        await ExcelBuilder.BuildAsync(
            stream,
            reportName,
            currentBuilder.Headers,
            currentBuilder.Data,
            new ValueTuple<string, string>(userDateFormat!, userTimeFormat!)
        );
    }

    public void SavePDFReport(string path)
    {
        var builder = new PdfBuilder();
        builder.CreateTable(
            currentBuilder.GetHeaderTitles(),
            currentBuilder.Data);

        // Same table as GetPDFReport, but written directly to the given path instead of returned
        // as a stream.
        builder.SavePdfToFile(path);
    }
    #endregion
    #region attributes

    /// <summary>
    /// Null until one of the Set methods runs.
    /// </summary>
    private IReportBuilder? currentBuilder;

    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private ITranslationService TranslationService { get; }
    private IPropertyConversionService PropertyConversionService { get; }

    #endregion
}

//Separating the actual call to the ReportGenerator to keep DocService less cluttered and easier to unit test
public class ReportGeneratorHelper
{
    /// <summary>
    /// The format is chosen from docType and isZipped. CSV with isZipped false gives "name.csv".
    /// CSV with isZipped true, or CSVZipped regardless of the flag, gives "name.zip" holding
    /// "name.csv". PDF ignores isZipped and gives "name.pdf".
    /// </summary>
    public static (Stream Stream, string Filename) ExportReportToStream(IReportGenerator reportGenerator, DocType docType, string fileName, bool isZipped = false)
    {
        Stream reportStream;
        string reportFileName;
        //CSV
        if (docType == DocType.CSV && !isZipped)
        {
            var csvText = reportGenerator.GetCSVReport();
            // The CSV text is encoded as UTF-8, and the stream starts at position 0.
            reportStream = new MemoryStream(Encoding.UTF8.GetBytes(csvText));
            reportFileName = fileName + ".csv";
        }
        //ZIP
        else if ((docType == DocType.CSV && isZipped) || docType == DocType.CSVZipped)
        {

            // The zip entry is named after fileName with ".csv" appended, while the returned name
            // gets ".zip".
            reportStream = Compression.ZipStringToStream(reportGenerator.GetCSVReport(), fileName + ".csv");
            reportFileName = fileName + ".zip";
        }
        //PDF
        else if (docType == DocType.PDF)
        {

            reportStream = reportGenerator.GetPDFReport();

            reportFileName = fileName + ".pdf";
        }
        else //unknown doc type
        {
            // Any DocType not handled above throws InvalidArgumentException with
            // InvalidDocumentType.
            throw new InvalidArgumentException(ErrorCode.InvalidDocumentType, "Invalid document type");
        }

        return (reportStream, reportFileName);
    }
}
