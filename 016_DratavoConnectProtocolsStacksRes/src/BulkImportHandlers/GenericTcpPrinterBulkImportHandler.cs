/*
 * Turns each row of a header-required printer CSV into a printer settings object and decides
 * whether that row is kept. PopulateSettingsFromHeader reads the seven columns by the names in
 * Headers, using the index constants to pick each name, and writes them onto the object from
 * CreateSettings. PopulateSettingsFromIndex refuses headerless input outright. IsRequiredDataValid
 * then reads the same properties back with a row number for logging, so its answer is meaningful
 * only after the header method has filled the object.
 */
using CsvHelper;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.PrintServer.Common.Definitions;
using System;
using System.Linq;

namespace Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;

/// <summary>
/// Handler for bulk import operations of Generic TCP (Print Server) printers.
/// Expects a CSV using the header format defined by <see cref="PrintServerCommonConstants.PrinterImportHeaders"/>:
/// serialNumber, address, port, useTls, manufacturer, model, printLanguage
/// (a header row is required).
/// </summary>
public class GenericTcpPrinterBulkImportHandler : RestBulkImportHandler
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(typeof(GenericTcpPrinterBulkImportHandler));

    /// <summary>
    /// SerialNumber column headers.
    /// </summary>
    private const int SerialNumberIndex = 0;

    /// <summary>
    /// Address column headers.
    /// </summary>
    private const int AddressIndex = 1;

    /// <summary>
    /// Port column headers.
    /// </summary>
    private const int PortIndex = 2;

    /// <summary>
    /// UseTls column headers.
    /// </summary>
    private const int UseTlsIndex = 3;

    /// <summary>
    /// Manufacturer column headers.
    /// </summary>
    private const int ManufacturerIndex = 4;

    /// <summary>
    /// Model column headers.
    /// </summary>
    private const int ModelLanguage = 5;

    /// <summary>
    /// PrintLanguage column headers.
    /// </summary>
    private const int PrintLanguageIndex = 6;

    /// <summary>
    /// Fixed positional columns: serialNumber, address, port, useTls, manufacturer, model, printLanguage.
    /// </summary>
    protected override string[] Headers => PrintServerCommonConstants.PrinterImportHeaders;

    /// <inheritdoc />
    protected override RestSettings CreateSettings() => new Print.PrinterSettings();

    /// <inheritdoc />
    protected override void PopulateSettingsFromHeader(CsvReader reader, RestSettings settings)
    {
        // A settings object of any other type, or null, is logged and left unfilled.
        if (settings is not Print.PrinterSettings printer)
        {
            Log.Error("Invalid Printer Settings provided");
            return;
        }

        // Fields are found by header name, so the column order in the file does not matter, but
        // the header names must match.
        string serialNumber = reader.GetField<string>(Headers[SerialNumberIndex]);
        string address = reader.GetField<string>(Headers[AddressIndex]);
        // A missing or non-numeric port becomes 0, which the range check in IsRequiredDataValid
        // rejects; for example, "abc" gives 0 and the row is skipped.
        int port = reader.TryGetField<int>(Headers[PortIndex], out var parsedPort) ? parsedPort : 0;
        // Stays false unless the field parses as a boolean true; for example, "yes" gives false.
        bool useTls = reader.TryGetField<bool>(Headers[UseTlsIndex], out var parsedTls) && parsedTls;
        string manufacturer = reader.GetField<string>(Headers[ManufacturerIndex]);
        string model = reader.GetField<string>(Headers[ModelLanguage]);
        // If this ends up as PrinterLanguage.Unknown, the row is skipped during validation.
        PrinterLanguage printLanguage = PrinterLanguageExtensions.CreateSafely(reader.GetField<string>(Headers[PrintLanguageIndex]));

        printer.ApiIpAddress = address;
        printer.Port = port;
        printer.UseTls = useTls;
        printer.Manufacturer = manufacturer;
        printer.Model = model;
        printer.PrintLanguage = printLanguage;
        // The serial number becomes the only device id, and validation requires exactly one.
        printer.DeviceIds = new[] { serialNumber };
    }

    /// <inheritdoc />
    protected override void PopulateSettingsFromIndex(CsvReader reader, RestSettings settings)
    {
        // Headerless files are rejected here, so this format is never read by column position.
        throw new CsvHelper.MissingFieldException(reader.Context, "Headers are required");
    }

    /// <inheritdoc />
    protected override bool IsRequiredDataValid(RestSettings setting, int rowNumber)
    {
        // A mismatched settings type fails validation rather than throwing.
        if (setting is not Print.PrinterSettings printerSetting)
        {
            Log.Error("Invalid Printer Settings provided");
            return false;
        }

        // Each check returns at once, so a row with several problems logs only the first one
        // found, starting with the address.
        if (!printerSetting.ApiIpAddress.IsValidAddress())
        {
            Log.Warn($"Device IP or host address is missing or invalid on row {rowNumber}, so this row will be skipped");
            return false;
        }

        int port = printerSetting.Port;
        // Keeps the TCP port range 1 to 65535; 0 from the parse fallback and 70000 are both
        // rejected.
        if (port <= 0 || port > ushort.MaxValue)
        {
            Log.Warn($"Device Port is invalid on row {rowNumber}, so this row will be skipped");
            return false;
        }

        // Only null or empty is rejected; a value of just spaces passes this check.
        if (string.IsNullOrEmpty(printerSetting.Manufacturer))
        {
            Log.Warn($"Manufacturer is missing on row {rowNumber}, so this row will be skipped");
            return false;
        }

        if (string.IsNullOrEmpty(printerSetting.Model))
        {
            Log.Warn($"Model is missing on row {rowNumber}, so this row will be skipped");
            return false;
        }

        // Catches any print language text that did not map to a known value.
        if (printerSetting.PrintLanguage == PrinterLanguage.Unknown)
        {
            Log.Warn($"PrintLanguage is unknown on row {rowNumber}, so this row will be skipped");
            return false;
        }

        if (printerSetting.DeviceIds.Count() != 1)
        {
            Log.Warn($"DeviceId (Serial number) is missing on row {rowNumber}, so this row will be skipped");
            return false;
        }

        // The row passed every check and is kept.
        return true;
    }
}
