namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// Represents the error codes for the installer.
    /// </summary>
    public enum InstallerErrorCode
    {
        /// <summary>
        /// No error.
        /// </summary>
        None = 0,

        /// <summary>
        /// Missing command line arguments.
        /// </summary>
        MissingCommandLineArguments = 1,

        /// <summary>
        /// Invalid username.
        /// </summary>
        InvalidUsername = 2,

        /// <summary>
        /// Fail to upsert admin user.
        /// </summary>
        FailToUpsertAdminUser = 3,

        /// <summary>
        /// Invalid client id.
        /// </summary>
        InvalidClientId = 4,

        /// <summary>
        /// Invalid client secret.
        /// </summary>
        InvalidClientSecret = 5,

        /// <summary>
        /// Api client already exist.
        /// </summary>
        ApiClientAlreadyExist = 6,

        /// <summary>
        /// Fail to add client id.
        /// </summary>
        FailToAddClientId = 7,

        /// <summary>
        /// Fail to encrypt database data.
        /// </summary>
        FailToEncryptDatabaseData = 8,

        /// <summary>
        /// Fail to retrieve existing ms encryption keys.
        /// </summary>
        FailToRetrieveExistingMsEncryptionKeys = 9,

        /// <summary>
        /// Unknown protocol adapter type.
        /// </summary>
        UnknownProtocolAdapterType = 10,

        /// <summary>
        /// Fail to rename protocol adapter.
        /// </summary>
        FailToRenameProtocolAdapter = 11,

        /// <summary>
        /// Fail to restart service.
        /// </summary>
        FailToRestartService = 12,

        /// <summary>
        /// Not enough disk space.
        /// </summary>
        NotEnoughDiskSpace = 500,

        /// <summary>
        /// Management Server not configured to use Sql Server Locally
        /// </summary>
        SqlServerIsNotLocal = 501,

        /// <summary>
        /// CloneConfiguration password did not follow setup restrictions
        /// </summary>
        InvalidClonePassword = 502,

        /// <summary>
        /// UncPath is only supported on Windows 
        /// </summary>
        UncPathOnlySupportedOnWindows = 503,

        /// <summary>
        /// Failed to decrypt certificate because incorrect password.
        /// </summary>
        FailToDecryptCertificate = 504,

        /// <summary>
        /// Failed to close windows admin utils
        /// </summary>
        FailedToCloseWindowsAdminUtils = 505

    }
}
