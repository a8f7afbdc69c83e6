/*
 * Reasons an incoming request file can be rejected; None means no error.
 */
namespace Dratavo.Connect.FileStoreService.Services;

public enum RequestFileError
{
    None = 0,
    MultipleFiles,
    EmptyFileName,
    EmptyContent,
    InvalidContentType
}
