using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using System.Text;

namespace Dratavo.Connect.Protocols.Stacks.Base;
// Uses https://joshclose.github.io/CsvHelper/ for the implementation   
/// <summary>
/// Base implementation of bulk import handler for PAs
/// </summary>
/// <typeparam name="TSettings">Settings class used when reading in a value from the csv file</typeparam>
public abstract class BaseBulkImportHandler<TSettings>() where TSettings : SettingsNG, new()
{
    protected const string CsvFieldDelimiter = ",";
    /// <summary>
    /// Marker character that flags a header row; it is stripped from header names before matching,
    /// so "Ωaddress" matches "address".
    /// </summary>
    protected const char HeaderChar = 'Ω';
    protected const int IpAddressIndex = 0;
    protected const int UsernameIndex = 1;
    protected const int PasswordIndex = 2;
    /// <summary>
    /// Instance state set per call, so concurrent imports on one handler instance can interfere.
    /// </summary>
    protected bool FileHasHeader { get; set; } = false;
    protected virtual string[] Headers { get; } = ["address", "username", "password"];
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod()?.DeclaringType);
    protected static readonly string[] InputFileMimeTypes = ["text/csv", "application/vnd.ms-excel"];
    /// <summary>
    /// Lets a derived handler read extra columns; returning false drops the row without an error.
    /// </summary>
    protected abstract bool ConfigureSettings(CsvReader reader, TSettings settings);

    /// <summary>
    /// This function will validate input and check the csv file for validity.
    /// Then will read the csv and create a list of settings defined in the implementation. 
    /// This will be used to import a bulk amount of devices for the PA to monitor.
    /// </summary>
    public virtual bool TryGetSettingsFromCsvFile(FileType? inputFile, out IList<TSettings>? settings, out string? errMsg)
    {
        settings = null;
        errMsg = null;
        // Validate input
        if (inputFile == null || !InputFileMimeTypes.Contains(inputFile.ContentType, StringComparer.InvariantCultureIgnoreCase))
        {
            errMsg = "File must be CSV format";
            
            if (inputFile != null)
            {
                Log.Error($"File must be CSV format. This content type is unknown: {inputFile.ContentType}");
            }
                
            return false;
        }
        if (inputFile.Size == 0)
        {
            errMsg = "File is empty";
            return false;
        }

        try
        {
            // Content arrives as Base64; invalid Base64 throws and is reported as a general read
            // failure.
            var fileBytes = Convert.FromBase64String(inputFile.Content);
            var bytesToCheck = Encoding.UTF8.GetString(fileBytes.Take(6).ToArray());
            // A leading byte order mark is skipped before the first character is checked, so the
            // header marker is detected with or without one; a file with no character after it
            // throws here and is reported through the general catch.
            FileHasHeader = bytesToCheck.TrimStart('\uFEFF')[0] == HeaderChar;

            // configure the CSV reader
            var config = new Configuration(System.Globalization.CultureInfo.InvariantCulture)
            {
                TrimOptions = TrimOptions.Trim,
                Delimiter = CsvFieldDelimiter,
                PrepareHeaderForMatch = (header, _) => header.TrimStart(HeaderChar).ToLower(),
            };

            using var stream = new MemoryStream(fileBytes);
            using var fileReader = new StreamReader(stream, Encoding.UTF8);
            using var csvReader = new CsvReader(fileReader, config);
            // Rows already added stay in settings if a later row throws, but the method then
            // returns false.
            settings = [];

            if (FileHasHeader)
            {
                // Check for header record
                csvReader.Read();
                // Read must come before ReadHeader, since CsvHelper needs a current record to take
                // the header from.
                csvReader.ReadHeader();
            }

            // Note: this loop structure copes with header not being present
            while (csvReader.Read())
            {
                // create a setup class
                var setting = CreateSettings();
                // Captured before population so warnings name the parser row, which counts the
                // header row too.
                var rowNumber = csvReader.Context.Row;

                // Populate Address, Username and Password properties
                if (FileHasHeader)
                {
                    PopulateSettingsFromHeader(csvReader, setting);
                }
                else
                {
                    PopulateSettingsFromIndex(csvReader, setting);
                }

                // ConfigureSettings runs before validation, so a derived handler can fill or
                // change required fields first.
                if (ConfigureSettings(csvReader, setting) && IsRequiredDataValid(setting, rowNumber))
                {
                    // add the created setup to the return list
                    settings.Add(setting);
                }
            }
        }
        catch (CsvHelper.MissingFieldException ex)
        {
            // Keeps only the first sentence of the CsvHelper message, then lists the expected
            // header names.
            errMsg = "Incorrect headers specified " + ex.Message.Split('.')[0] + ", Expected Headers are " + string.Join(",", Headers);
            Log.Error(errMsg);
            return false;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when reading bulk import csv file", ex);
            errMsg = "Each entry must contain device ip address, public community string and private community string. Delimiter is ','";
            return false;
        }

        return true;
    }

    protected virtual TSettings CreateSettings()
    {
        return new TSettings();
    }

    protected virtual void PopulateSettingsFromHeader(
        CsvReader reader,
        TSettings settings)
    {
        // Header lookups use the names in Headers, which derived classes can override; a missing
        // column throws MissingFieldException.
        settings.ApiIpAddress = GetFieldOrNull(reader, reader.GetFieldIndex(Headers[IpAddressIndex]));
        settings.ApiKey = GetFieldOrNull(reader, reader.GetFieldIndex(Headers[UsernameIndex]));
        settings.ApiSecret = GetFieldOrNull(reader, reader.GetFieldIndex(Headers[PasswordIndex]));
    }

    protected virtual void PopulateSettingsFromIndex(
        CsvReader reader,
        TSettings settings)
    {
        // Without a header, columns are positional: address, username, password.
        settings.ApiIpAddress = GetFieldOrNull(reader, IpAddressIndex);
        settings.ApiKey = GetFieldOrNull(reader, UsernameIndex);
        settings.ApiSecret = GetFieldOrNull(reader, PasswordIndex);
    }

    /// <summary>
    /// A row too short for the column gives null, so the row is skipped as incomplete.
    /// </summary>
    private static string? GetFieldOrNull(CsvReader reader, int index)
    {
        return index < reader.Context.Record.Length ? reader.GetField<string>(index) : null;
    }

    protected virtual bool IsRequiredDataValid(TSettings setting, int rowNumber)
    {
        // Rows missing any of the three values are skipped with a warning rather than failing the
        // whole file.
        if (string.IsNullOrEmpty(setting.ApiIpAddress)
            || string.IsNullOrEmpty(setting.ApiKey)
            || string.IsNullOrEmpty(setting.ApiSecret))
        {
            Log.Warn($"Some data is missing on row {rowNumber}, so this row will be skipped");
            return false;
        }

        if (!setting.ApiIpAddress.IsValidAddress())
        {
            Log.Warn($"Address is not a valid IP address, IP endpoint, or FQDN on row {rowNumber}");
            return false;
        }

        return true;
    }
}
