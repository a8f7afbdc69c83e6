/*
 * Shared string constants: placeholder action values, API client names, login and logout routes, a
 * response header name, the administrator user name and the names of database encryption keys.
 */
namespace Dratavo.IoT.Common;

public static class Constants
{
	public const string PlaceholderActionId = "none#none";
	public const string UnavailableActionName = "Unavailable";

	public const string FrontEndApiClientName = "Front End";
	public const string InstallerApiClientName = "from installer";
	public const string LogLevelDbConfigName = "LogLevel";

	/// <summary>
	/// The local variants carry a "#/" fragment, while ConnectLoginEndpoint below is the plain
	/// path.
	/// </summary>
	public const string ConnectLocalLoginEnpoint = "/Connect/#/login";
	public const string ConnectLocalLogoutEndpoint = "/Connect/#/logout";
	public const string CommonPermissionChangeForcedLogoutExplanation = "common_permission_change_forced_logout_explanation";

	public const string ConnectLoginEndpoint = "/Connect/login";
	public const string DataCollectionActionSuffix = "&datacollection()";

	public const string TotalCountHeaderName = "total-count";

	public const string AdministratorUsername = "Administrator";

	public const string DatabaseFileStoreKeyEncryptionKeyName = "FS_KEK";
	public const string DatabaseFileStoreDataEncryptionKeyName = "FS_DEK";
	public const string DatabaseDataEncryptionKeyName = "MS_DEK";
	public const string DatabaseInstallerDataEncryptionKeyName = "I_DEK";
}
