/*
 * Turns an uploaded CSV file, which arrives as a base64 payload with a content type and size, into
 * a list of TSettings with one entry per usable row. Failure is reported as false plus an error
 * message instead of an exception. After checking the type and size, it decodes the bytes and
 * looks for a leading marker character to choose between reading columns by header name or by
 * position. The abstract ConfigureSettings hook then sees the same reader and row, and a row is
 * kept only if the hook accepts it and the address, key and secret are all non-empty.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public abstract class BaseBulkImportHandler<TSettings>
        where TSettings : SettingsNG, new()
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
        private static readonly string[] InputFileMimeTypes = ["text/csv", "application/vnd.ms-excel"];

        /// <summary>
        /// Header names for the address, key and secret columns, in that order. Header cells are
        /// stripped of the marker and lowercased before matching, so an override must use lowercase
        /// names to be found.
        /// </summary>
        protected virtual string[] Headers { get; } = ["address", "username", "password"];

        protected BaseBulkImportHandler()
        {
        }

        private const string CsvFieldDelimiter = ",";
        private const char HeaderChar = '\u2126';

        protected abstract bool ConfigureSettings(CsvReader reader, TSettings settings);

        /// <summary>
        /// Set on every call from the first character of the file and kept afterwards, so
        /// ConfigureSettings can tell whether to look up its own columns by name or by index.
        /// </summary>
        protected bool FileHasHeader { get; set; }

        public bool TryGetSettingsFromCsvFile(FileType inputFile, out IList<TSettings> settings, out string errMsg)
        {
            settings = null;
            errMsg = null;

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
                var contentBytes = Convert.FromBase64String(inputFile.Content);

                // Six bytes are enough for a byte order mark followed by one multi-byte character.
                var header = Encoding.UTF8.GetString(contentBytes.Take(6).ToArray());
                // A leading byte order mark is skipped before the first character is checked, so
                // the header marker is detected with or without one. A file with no character after
                // it throws here and ends up in the general catch below.
                FileHasHeader = header.TrimStart('\uFEFF')[0] == HeaderChar;

                // The first header cell carries the marker, so it is stripped here and case is
                // removed. Field values are trimmed of surrounding whitespace.
                var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = CsvFieldDelimiter,
                    TrimOptions = TrimOptions.Trim,
                    PrepareHeaderForMatch = args => args.Header.TrimStart(HeaderChar).ToLower()
                };
                using var stream = new MemoryStream(contentBytes);
                using var reader = new StreamReader(stream, Encoding.UTF8);
                using var csv = new CsvReader(reader, configuration);

                settings = new List<TSettings>();

                if (FileHasHeader)
                {
                    // The first Read loads the marker row, and ReadHeader turns it into the name
                    // map that GetFieldIndex uses. A name in Headers that is missing from that row
                    // makes GetFieldIndex throw MissingFieldException, which is handled below.
                    csv.Read();
                    csv.ReadHeader();

                    while (csv.Read())
                    {
                        var setting = new TSettings
                        {
                            ApiIpAddress = GetFieldOrNull(csv, csv.GetFieldIndex(Headers[0])),
                            ApiKey = GetFieldOrNull(csv, csv.GetFieldIndex(Headers[1])),
                            ApiSecret = GetFieldOrNull(csv, csv.GetFieldIndex(Headers[2])),
                        };

                        // The hook runs before the empty-field check, so it can fill or change the
                        // three fields before they are tested.
                        if (ConfigureSettings(csv, setting) && !MissingDataExist(setting))
                        {
                            settings.Add(setting);
                        }
                    }
                }
                else
                {
                    while (csv.Read())
                    {
                        var setting = new TSettings
                        {
                            ApiIpAddress = GetFieldOrNull(csv, 0),
                            ApiKey = GetFieldOrNull(csv, 1),
                            ApiSecret = GetFieldOrNull(csv, 2),
                        };

                        if (ConfigureSettings(csv, setting) && !MissingDataExist(setting))
                        {
                            settings.Add(setting);
                        }
                    }
                }
            }
            catch (CsvHelper.MissingFieldException mfe)
            {
                // Only the text before the first period of the library message is kept, followed
                // by the expected names, e.g. "Expected Headers are address,username,password".
                errMsg = "Incorrect headers specified " + mfe.Message.Split('.')[0] + ", Expected Headers are " + string.Join(",", Headers);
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

        private static string GetFieldOrNull(CsvReader csv, int index)
        {
            return index < csv.Parser.Count ? csv.GetField<string>(index) : null;
        }

        private static bool MissingDataExist(SettingsNG setting)
        {
            if (string.IsNullOrEmpty(setting.ApiIpAddress)
                || string.IsNullOrEmpty(setting.ApiKey)
                || string.IsNullOrEmpty(setting.ApiSecret))
            {
                Log.Warn("Some data is missing, so this row will be skipped");
                return true;
            }
            return false;
        }
    }
}
