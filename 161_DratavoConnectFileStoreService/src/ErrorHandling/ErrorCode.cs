/*
 * Numeric error codes used by the service. Each member has an explicit value, so inserting or
 * reordering members never shifts existing numbers. Values fall into bands: 100–110 for file
 * lookup and availability, 200–213 for request and input validation, 1000–1001 for general
 * failures, and 1200–1211 for certificate and configuration handling.
 */
namespace Dratavo.Connect.FileStoreService.ErrorHandling;

public enum ErrorCode
{
    /// <summary>
    /// Numbers between the listed ones, such as 103–109, are unassigned. A new code can take an
    /// unused number in the matching band without touching existing values.
    /// </summary>
    NotFoundFile                              = 100,
    ExpiredFile                               = 101,
    RemovedFile                               = 102,
    UnAvailableServiceAssist                  = 110,
    InputSizeTooLarge                         = 200,
    InvalidMultipartForm                      = 201,
    DuplicateFileName                         = 202,
    InvalidFileName                           = 203,
    NotFinishedUpload                         = 204,
    FailedFileOperation                       = 205,
    InvalidPathSegments                       = 206,
    EmptyOrMissingFileContent                 = 207,
    InvalidUrl                                = 208,
    InvalidSkipParameter                      = 209,
    InvalidTakeParameter                      = 210,
    InvalidSortProperty                       = 211,
    UnauthorizedAccess                        = 212,
    FileDescriptionTooLong                    = 213,
    InternalServerError                       = 1000,
    NullInput                                 = 1001,
    InvalidCertificateFile                    = 1200,
    NotFinishedFileCopy                       = 1201,
    ErrorAccessingConfigFile                  = 1202,
    IncompleteSystemCertificatesCollection    = 1203,
    ExtraItemsInSystemCertificatesCollection  = 1204,
    CouldNotFindCertificatesByRootThumbprint  = 1205,
    CertificateAlreadyActive                  = 1206,
    ForbiddenToChangeThumbprintDefinedCertificate = 1207,
    NoRootCertificateAvailable                = 1208,
    ForbiddenToChangeHttpRoot                 = 1209,
    InvalidConfigurationForCertificateDeployment = 1210,
    ThumbprintNotFoundInCertificateTrustStore  = 1211,
}
