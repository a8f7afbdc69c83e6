/*
 * Holds the detection outcome, set once in the constructor: whether the database exists, the
 * stored and target versions, the chosen case and the secured key string.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.Installer.Common.Services.FileStore;

public class FileStoreMigrationInfo
{
    public bool FsDbExists {get;}
    /// <summary>
    /// Null for a fresh install whose database has no readable version.
    /// </summary>
    public ProductVersion? From { get; }
    public ProductVersion? To { get; }
    public FileStoreInstallationCaseId FileStoreInstallationCaseId { get; }
    /// <summary>
    /// Null when the database does not exist.
    /// </summary>
    public string DekSecured { get; }

    public FileStoreMigrationInfo(string dekSecured, bool fsDbExists, ProductVersion? from, ProductVersion? to, FileStoreInstallationCaseId fileStoreInstallationCaseId)
    {
        this.FsDbExists = fsDbExists;
        this.From = from;
        this.To = to;
        this.FileStoreInstallationCaseId = fileStoreInstallationCaseId;
        this.DekSecured = dekSecured;
    }
}
