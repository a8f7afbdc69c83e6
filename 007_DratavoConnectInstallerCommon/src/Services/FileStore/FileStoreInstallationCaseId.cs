namespace Dratavo.Connect.Installer.Common.Services.FileStore;

/// <summary>
/// Unknown is 0 and thus the default, so an unset case reads as Unknown rather than FreshInstall.
/// </summary>
public enum FileStoreInstallationCaseId
{
	Unknown,

	/// <summary>
	/// This is a FreshInstall on this machine.
	/// Assumes the IPMDB is nowhere presented.
	/// </summary>
	FreshInstall,

	/// <summary>
	/// Connect IPMDB exists either not migrated (pre 24.2) DB or migrated to the defined schema in the DB but other data is NOT migrated yet.
	/// </summary>
	SecondInstanceOrUpdateNoMigrations,

	/// <summary>
	/// Update from Connect 23.x to Connect.MS 24.2. Starts from old Connect Server version 23.x.
	/// </summary>
	MigrationFrom23To24
}
