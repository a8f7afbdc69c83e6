/*
 * Outcomes of checking a file request; None is first, so it is the default value.
 */
namespace Dratavo.IoT.FileStoreService.Services;

public enum RequestFileError
{
    None,
    MultipleFiles,
    EmptyFileName,
    EmptyContent,
    InvalidContentType
}
