/*
 * Int status codes grouped by area into numeric ranges: general 0–4, package 5–16 plus 99, server
 * 100–115 plus 118, file sync 200–205, content sync 250–251, authentication 300–310, enrollment
 * 400–405, hub documents 450–451, shared-device sign-on 500–504, and 550. Several members report
 * progress or success rather than failure, such as NoError, EnrollmentOK, FileSyncTransferComplete
 * and ContentSyncDownloadBegin. Within each range, members after the first take implicit
 * consecutive values, so inserting or reordering a member renumbers every later code in that
 * range. StartRemoteControlMsg casts NoError to int and writes error codes into its pocket records
 * as plain ints.
 */
namespace Dratavo.TelnoNex.DataTypes
{
    public enum ErrorCode : int
    {
        NoError = 0,
        /// <summary>
        /// Implicit values continue from 0: UnspecificError is 1 through CreateFileError at 4, so
        /// the explicit 5 below follows without a gap.
        /// </summary>
        UnspecificError,
        CommError,
        FileNotFound,
        CreateFileError,

        /// <summary>
        /// The package range runs from 5 up to PackageNotImplemented at 16.
        /// </summary>
        PackageFileIoError = 5,
        PackageIncompatibleVersion,
        PackageDuplicatePackage,
        PackageNotEnoughSpace,
        PackageIncompatible,
        PackageInvalidFileFormat,
        PackageAborted,
        PackageDependencyFailure,
        PackageScriptAborted,
        PackageNotSupported,
        PackageJobError,
        PackageNotImplemented, //Feature is not supported on agent/device
        /// <summary>
        /// Set explicitly, outside the 5–16 run.
        /// </summary>
        PackageDeferred = 99,

        /// <summary>
        /// The server codes run consecutively from 100 to ServerInvalidOsVersion at 115.
        /// </summary>
        ServerUnexpectedMessage = 100,
        ServerDuplicateDeviceId,
        ServerUnknownDeviceClass,
        ServerInvalidDeviceVersion,
        ServerInvalidMessage,
        ServerDatabaseError,
        ServerDisabledDevice,
        ServerLicenseError,
        ServerSitenameError,
        ServerSnapshotSequenceError,
        ServerAuthenticationError,
        ServerAuthenticationServiceUnavailable,
        ServerInvalidAgentId,
        ServerInvalidMethodId,
        ServerInvalidAndroidPlatformSignature,
        ServerInvalidOsVersion,
        /// <summary>
        /// The explicit 118 means no member has 116 or 117.
        /// </summary>
        ServerDevicePendingApproval = 118,

        FileSyncLastBlock = 200,
        FileSyncEnd,
        FileSyncUpload,
        FileSyncTransferComplete,
        FileSyncTransferFailed,
        FileSyncTransferPaused,

        ContentSyncDownloadBegin = 250,
        ContentSyncDownloadEnd,

        /// <summary>
        /// Consecutive from 300 to AuthenticationTokenExpiredRequireAd at 310.
        /// </summary>
        AuthenticationFailed = 300,
        AuthenticationPasswordExpired,
        AuthenticationPasswordChangeNotAllowed,
        AuthenticationBadPassword,
        AuthenticationRefused,
        AuthenticationDeferred,
        AuthenticationSimpleAuthFailed,
        AuthenticationSimpleAuthRequired,
        AuthenticationRequired,
        AuthenticationTokenExpiredRequireSimple,
        AuthenticationTokenExpiredRequireAd,

        EnrollmentIdNotFound = 400,
        EnrollmentOK,
        EnrollmentSnapshotError,
        EnrollmentVersionError,
        EnrollmentMethodError,
        EnrollmentDeviceIdUpdated,

        HubDocumentsSyncCompleted = 450,
        HubDocumentsSyncFailed,

        MicrosoftSsoSharedDeviceStatusProcessed = 500,
        MicrosoftSsoSharedDeviceLoginInitiated,
        MicrosoftSsoSharedDeviceLoginFailed,
        MicrosoftSsoSharedDeviceLogoutInitiated,
        MicrosoftSsoSharedDeviceLogoutFailed,

        SharedDeviceStateRetrieved = 550
    }
}
