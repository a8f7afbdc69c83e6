/*
 * Decides which file store installation case applies. It checks whether the file store database
 * exists, reads the product version and secured data encryption key stored in it, and records the
 * version being installed. The findings are packed into FileStoreMigrationInfo.
 */
using Dratavo.Connect.Common;

namespace Dratavo.Connect.Installer.Common.Services.FileStore;

public class FileStoreMigrationDetector
{
    private InstallerConfigs configurations;

    public FileStoreMigrationDetector(InstallerConfigs configurations)
    {
        this.configurations = configurations;
    }

    public FileStoreMigrationInfo DetectFileStoreMigration(string productVersionToInstall, bool isFreshInstall)
    {
        var fileStoreDbName = "DratavoConnectFileStoreService";

        // Existence is checked over the master connection because the file store database itself
        // may be absent.
        var dbExists = SQLHelperSync.DatabaseExists(InstallerExtras.GetConnectionStringFromConfig(configurations, "master").Item1, fileStoreDbName);

        var fileStoreVersionToInstall = (new ProductVersion(productVersionToInstall));

        var connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, fileStoreDbName).Item1;

        ProductVersion
            fileStoreDbProductVersion = null; // version which is maintained inside the file store database

        // Fetch the database version
        if (dbExists)
        {
            var queryResult = SQLHelperSync.QueryProductInformationVersion(connectionString);
            // A null query result leaves the version null, which the fallback below handles for
            // non-fresh installs.
            if (queryResult != null)
            {
                fileStoreDbProductVersion = new ProductVersion(queryResult);
            }
        }

        // if it is not a fresh installation, but the version is not fetched, use fallback version 2.3.1.0
        if (!isFreshInstall && fileStoreDbProductVersion == null)
        {
            fileStoreDbProductVersion = new ProductVersion("2.3.1.0");
        }

        string dekSecured = null;
        if (dbExists)
        {
            // The key is read only when the database exists; otherwise dekSecured stays null.
            dekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(connectionString, "FS_DEK");
        }

        if (!isFreshInstall && fileStoreDbProductVersion == null)
        {
            throw new Exception($"File store version is not detected, but it is not a fresh installation");
        }

        var fileStoreInstallationCaseId = FileStoreInstallationCaseId.Unknown;
        if (fileStoreDbProductVersion == null && string.IsNullOrEmpty(dekSecured))
        {
            fileStoreInstallationCaseId = FileStoreInstallationCaseId.FreshInstall;
        }

        if (fileStoreDbProductVersion != null && !string.IsNullOrEmpty(dekSecured))
        {
            fileStoreInstallationCaseId =
                FileStoreInstallationCaseId.SecondInstanceOrUpdateNoMigrations;
        }

        var versionFilemetadataMigration = new ProductVersion("2.4.0.0");

        if (fileStoreDbProductVersion is not null
            && fileStoreDbProductVersion < versionFilemetadataMigration)
        {
            fileStoreInstallationCaseId = FileStoreInstallationCaseId.MigrationFrom23To24;
        }

        return new FileStoreMigrationInfo(dekSecured, dbExists, fileStoreDbProductVersion, fileStoreVersionToInstall, fileStoreInstallationCaseId);
    }
}
