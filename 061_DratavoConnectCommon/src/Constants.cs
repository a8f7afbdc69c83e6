namespace Dratavo.Connect.Common;

/// <summary>
/// Defines the constant values.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Key sizes in bytes.
    /// </summary>
    public static class Sizes
    {
        public const int AES256 = 32;
    }

    public const string PlaceholderActionId = "none#none";

    public const string UnavailableActionName = "Unavailable";

    public const string FrontEndApiClientName = "Front End";

    public const string InstallerApiClientName = "from installer";

    public const string LogLevelDbConfigName = "LogLevel";

    /// <summary>
    /// Client-side route: the part after '#' is handled in the browser and is not sent to the
    /// server.
    /// </summary>
    public const string ConnectLocalLoginEnpoint = "/Connect/#/login";

    public const string ConnectLocalLogoutEndpoint = "/Connect/#/logout";

    public const string CommonPermissionChangeForcedLogoutExplanation = "common_permission_change_forced_logout_explanation";

    public const string CommonManuallyForcedLogoutExplanation = "common_manually_forced_logout_explanation";

    /// <summary>
    /// Server-side login path, with no '#' fragment, unlike the two routes above.
    /// </summary>
    public const string ConnectLoginEndpoint = "/Connect/login";

    public const string DataCollectionActionSuffix = "&datacollection()";
    
    public const string TotalCountHeaderName = "total-count";

    public const string AdministratorUsername = "Administrator";

    #region Db

    /// <summary>
    /// Names of stored key entries. Changing one means keys saved under the old name are no longer
    /// found.
    /// </summary>
    public const string DatabaseFileStoreKeyEncryptionKeyName = "FS_KEK";

    public const string DatabaseFileStoreDataEncryptionKeyName = "FS_DEK";

    public const string DatabaseDataEncryptionKeyName = "MS_DEK";

    public const string DatabaseInstallerDataEncryptionKeyName = "I_DEK";

    #endregion
}
