/*
 * Holds the shared limits and title text used by the custom attribute CSV strategies. These are
 * the allowed MIME type, the size and row caps, the comma delimiter, and the title prefixes for
 * definition and value files of device and group properties.
 */
namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport.Common;

public class CsvFileConstants
{
    public const string InputFileMimeType = "text/csv";
    /// <summary>
    /// 100,000,000 bytes, which is 100 MB in decimal units rather than 100 MiB.
    /// </summary>
    public const int MaxFileSizeBytes = 100000000;
    public const int MaxRowsAllowedInCsvValues = 100000;
    public const int MaxRowsAllowedInCsvDefinitions = 100;
    public const string CsvFieldDelimiter = ",";
    /// <summary>
    /// Each prefix ends in "v", so the full title is longer than the prefix alone.
    /// </summary>
    public const string CustomAttributeTypeDefinitionsHeaderPrefix = "Custom Attribute Device Property v";
    public const string CustomAttributeGroupDefinitionsHeaderPrefix = "Custom Attribute Group Property v";
    public const string CustomAttributeTypeValuesHeaderPrefix = "Custom Attribute Values Device Property v";
    public const string CustomAttributeGroupValuesHeaderPrefix = "Custom Attribute Values Group Property v";
}
