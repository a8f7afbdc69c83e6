/*
 * Shared state for one backup or restore run: the manifest being built or read, connection
 * strings, availability flags and services, plus a per-run temporary folder whose layout the clone
 * steps use. The folder gets a random name under the given directory, so two contexts built from
 * the same directory get different folders. The path helpers only combine paths and create
 * nothing. The query helpers match machine names against the manifest case-insensitively.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Installer.Common.Actions;
using Convert = System.Convert;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

public class CloneContext
{
    public readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(1);
    public ConnectManifestInfo Manifest { get; set; } = new();
    public InstallerEncryptor InstallerEncryptor { get; set; } = new();
    public List<string> Warnings { get; set; } = new();

    /// <summary>
    /// Example: tempDir "C:\Temp" gives a folder such as C:\Temp\Connect_ab12cd34.ef5_BACKUPTEMP;
    /// the folder itself is not created here.
    /// </summary>
    public CloneContext(string tempDir)
    {
        TempDir = Path.Combine(tempDir, "Connect_" + Path.GetRandomFileName() + "_BACKUPTEMP");
    }

    public InstallerConfigs InstallerConfigs { get; set; }
    public InstallerActionFactory InstallerActionFactory { get; set; }
    public BaseFirewallService FirewallService { get; set; }
    public IServiceInstaller ServiceInstaller { get; set; }
    public Installer.InstallStatusUpdate StatusUpdate { get; set; }
    public List<ServiceDescription> InstalledServices { get; set; }
    public string TempDir { get; }
    public string MasterConnStr { get; set; }
    public string MsConnStr { get; set; }
    public string FsConnStr { get; set; }
    public string LsConnStr { get; set; }
    public bool MsDbAvailable { get; set; }
    public bool FsDbAvailable { get; set; }
    public bool LsDbAvailable { get; set; }
    public bool MsInstalled { get; set; }
    public bool FsInstalled { get; set; }
    public ProductVersion CommonProductVersion { get; set; }
    public string CommonLsAddress { get; set; }
    public int? CommonLsHttpsPort { get; set; }

    /// <summary>
    /// True only with two or more MS component entries in the manifest; a single one does not count
    /// as a cluster.
    /// </summary>
    public bool HasMsCluster() => Manifest.ConnectComponents.OfType<MsComponentInfo>().Count() > 1;

    /// <summary>
    /// Case-insensitive comparison against the SQL machine recorded in the manifest, so "HOST1"
    /// matches "host1".
    /// </summary>
    public bool IsRestoringSqlBackups(string machineName) =>
        string.Equals(Manifest.SqlInfo.SqlMachineName, machineName,
            StringComparison.InvariantCultureIgnoreCase);

    public bool IsRestoringMs(string machineName) =>
        Manifest.ConnectComponents.OfType<MsComponentInfo>()
            .Any(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));

    public bool IsRestoringFs(string machineName) =>
        Manifest.ConnectComponents.OfType<FsComponentInfo>()
            .Any(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));

    public bool IsRestoringPa(string machineName) =>
        Manifest.ConnectComponents.OfType<PaComponentInfo>()
            .Any(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));

    public IEnumerable<ConnectComponentInfo> GetComponentsByMachineName(string machineName) =>
        Manifest.ConnectComponents.Where(x =>
            string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// Layout under TempDir: manifest.json, ProgramData/&lt;machine&gt;, DbBackups, Certs,
    /// FileStore and ProgramFiles.
    /// </summary>
    public string GetTempPathManifestFile() => Path.Combine(TempDir, "manifest.json");
    public string GetTempPathProgramData(string machineName) => Path.Combine(TempDir, "ProgramData", machineName);
    public string GetTempPathDbBackups() => Path.Combine(TempDir, "DbBackups");
    public string GetTempPathCerts() => Path.Combine(TempDir, "Certs");
    public string GetTempPathCustomFileStore() => Path.Combine(TempDir, "FileStore");

    /// <summary>
    /// Builds the .pfx/.txt pair that certificate export writes; the thumbprint is used as given
    /// here, while the export names its files with the upper-cased thumbprint.
    /// </summary>
    public (string pfxPath, string txtPath) GetTempPathForCert(string thumbprint)
    {
        var pfxPath = Path.Combine(GetTempPathCerts(), $"{thumbprint}.pfx");
        var txtPath = Path.Combine(GetTempPathCerts(), $"{thumbprint}.txt");
        return (pfxPath, txtPath);
    }

    public string GetTempPathProgramFiles() => Path.Combine(TempDir, "ProgramFiles");

    /// <summary>
    /// True when the ProgramFiles folder in the temp area holds a subfolder with exactly this
    /// component name.
    /// </summary>
    public bool ContainsProgramFileForComponent(string componentName) =>
        Directory.Exists(Path.Combine(GetTempPathProgramFiles(), componentName));
}
