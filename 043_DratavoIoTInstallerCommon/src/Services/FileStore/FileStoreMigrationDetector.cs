/*
 * Chooses the file store installation case. It checks whether the file store database exists,
 * reads its stored product version and fetches its secured data encryption key. An upgrade with no
 * stored version is treated as coming from 2.3.1.0. The findings are returned together with the
 * version being installed.
 */
using System;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.Installer.Common.Services.FileStore;

public class FileStoreMigrationDetector
{
    private InstallerConfigs configurations;
    public FileStoreMigrationDetector(InstallerConfigs configurations) {
        this.configurations = configurations;
    }

    public FileStoreMigrationInfo DetectFileStoreMigration(string productVersionToInstall, bool isFreshInstall)
    {
        // Existence is checked through the master database connection string.
        var isFsDbAlreadyCreated = SQLHelperSync.DatabaseExists(InstallerExtras.GetConnectionStringFromConfig(configurations, "master").connectionString, "DratavoConnectFileStoreService");

        var productVersionToInstallInstance = new ProductVersion(productVersionToInstall);

        var fsDbInstallationCase = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService");
        ProductVersion fsDbExistingProductVersion = null;

        if (isFsDbAlreadyCreated)
        {
            var fsExistedVersionString = SQLHelperSync.QueryProductInformationVersion(fsDbInstallationCase.connectionString);
            if (fsExistedVersionString != null)
            {
                fsDbExistingProductVersion = new ProductVersion(fsExistedVersionString);
            }
        }

        // After this assignment, a non-fresh install always has a version.
        if (!isFreshInstall && fsDbExistingProductVersion == null)
        {
            fsDbExistingProductVersion = new ProductVersion("2.3.1.0");
        }

        string dekSecured = null;
        if (isFsDbAlreadyCreated)
        {
            // Stays null when the database does not exist.
            dekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(fsDbInstallationCase.connectionString, "FS_DEK");
        }

        if (!isFreshInstall && fsDbExistingProductVersion == null)
        {
            throw new Exception("File store version is not detected, but it is not a fresh installation");
        }

        FileStoreInstallationCaseId caseId = FileStoreInstallationCaseId.Unknown;
        if (fsDbExistingProductVersion == null && string.IsNullOrEmpty(dekSecured))
        {
            caseId = FileStoreInstallationCaseId.FreshInstall;
        }

        if (fsDbExistingProductVersion != null && !string.IsNullOrEmpty(dekSecured))
        {
            caseId = FileStoreInstallationCaseId.SecondInstanceOrUpdateNoMigrations;
        }

        ProductVersion migrationStartNewSecureServieDbVersion = new ProductVersion("2.4.0.0");
        if (fsDbExistingProductVersion != null && fsDbExistingProductVersion < migrationStartNewSecureServieDbVersion)
        {
            caseId = FileStoreInstallationCaseId.MigrationFrom23To24;
        }

        var fileStoreInfo = new FileStoreMigrationInfo(dekSecured, isFsDbAlreadyCreated, fsDbExistingProductVersion, productVersionToInstallInstance, caseId);
        return fileStoreInfo;
    }
}
