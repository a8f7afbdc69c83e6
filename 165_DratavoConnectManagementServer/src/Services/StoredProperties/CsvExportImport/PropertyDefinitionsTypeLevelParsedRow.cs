/*
 * Holds the eight raw text cells of one imported CSV row, in column order, before any validation.
 */
namespace Dratavo.Connect.ManagementServer.Services.StoredProperties.CsvExportImport;

public record PropertyDefinitionsTypeLevelParsedRow(
    string Name,
    string DeviceTypes,
    string DataType,
    string ActionName,
    string RestrictionType,
    string RestrictionValues,
    string Units,
    string InitialValue);
