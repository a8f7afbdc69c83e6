/*
 * Immutable result of the file store detection. It records whether the database exists, the stored
 * version (From, possibly null), the version to install (To), the installation case and the
 * secured key.
 */
using Dratavo.Connect.Common;

namespace Dratavo.Connect.Installer.Common.Services.FileStore;

public class FileStoreMigrationInfo
{
    public bool FsDbExists { get; }
    public ProductVersion From { get; }
    public ProductVersion To { get; }
    public FileStoreInstallationCaseId FileStoreInstallationCaseId { get; }
    public string DekSecured { get; }

    public FileStoreMigrationInfo(string dekSecured, bool fsDbExists, ProductVersion from, ProductVersion to, FileStoreInstallationCaseId fileStoreInstallationCaseId)
    {
        FsDbExists = fsDbExists;
        From = from;
        To = to;
        FileStoreInstallationCaseId = fileStoreInstallationCaseId;
        DekSecured = dekSecured;
    }
}
