/*
 * File-level CSV errors such as an oversize, empty or malformed file, or too many rows.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.StoredProperties;

public enum CsvErrorCode
{
    UnknownError,
    FileSizeLimitExceeded,
    EmptyFile,
    InvalidFileFormat,
    RowLimitExceeded
}
