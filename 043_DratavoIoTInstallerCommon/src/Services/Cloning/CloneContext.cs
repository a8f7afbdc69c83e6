/*
 * Holds the state shared by the clone steps. This includes the manifest being built or read,
 * installer configs, the encryptor, connection strings, availability and install flags, and the
 * warnings that helpers append instead of failing. Each instance gets its own temp directory, and
 * the path helpers lay out fixed subfolders under it for the manifest, program data, database
 * backups, certificates, file store and program files. Machine-name queries against the manifest
 * compare names without regard to case.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Installer.Common.Actions;

namespace Dratavo.IoT.Installer.Common.Services.Cloning
{
    public class CloneContext
    {
        public readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(1);
        public string TempDir { get; }

        /// <summary>
        /// Initialised to an empty manifest so helpers can add entries without a null check.
        /// </summary>
        public ConnectManifestInfo Manifest { get; set; } = new ConnectManifestInfo();

        public InstallerEncryptor InstallerEncryptor { get; set; } = new InstallerEncryptor();
        public InstallerConfigs InstallerConfigs { get; set; }
        public InstallerActionFactory InstallerActionFactory { get; set; }

        public Installer.InstallStatusUpdate StatusUpdate { get; set; }

        /// <summary>
        /// Non-fatal problems collected during cloning, such as certificates that were not found or
        /// failed to export.
        /// </summary>
        public List<string> Warnings { get; set; } = [];
        public List<ServiceDescription> InstalledServices { get; set; }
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
        /// A cluster means more than one management-server component in the manifest.
        /// </summary>
        public bool HasMsCluster() => Manifest.ConnectComponents.OfType<MsComponentInfo>().Count() > 1;

        public CloneContext(string tempDir)
        {
            // The random file name makes the folder unique per context, for example
            // Connect_ab12cd34.xyz_BACKUPTEMP under tempDir. The folder itself is not created
            // here.
            TempDir = Path.Combine(tempDir, $"Connect_{Path.GetRandomFileName()}_BACKUPTEMP");
        }

        /// <summary>
        /// Requires Manifest.SqlInfo to be set; compares the machine recorded as the SQL host.
        /// </summary>
        public bool IsRestoringSqlBackups(string machineName) => string.Equals(Manifest.SqlInfo.SqlMachineName, machineName, StringComparison.InvariantCultureIgnoreCase);
        public bool IsRestoringMs(string machineName) => Manifest.ConnectComponents.OfType<MsComponentInfo>().Any(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));
        public bool IsRestoringFs(string machineName) => Manifest.ConnectComponents.OfType<FsComponentInfo>().Any(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));
        public bool IsRestoringPa(string machineName) => Manifest.ConnectComponents.OfType<PaComponentInfo>().Any(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));

        public IEnumerable<ConnectComponentInfo> GetComponentsByMachineName(string machineName) => Manifest.ConnectComponents.Where(x => string.Equals(x.MachineName, machineName, StringComparison.InvariantCultureIgnoreCase));

        public string GetTempPathManifestFile() => Path.Combine(TempDir, "manifest.json");

        /// <summary>
        /// Program data is kept per machine, so several machines from one manifest do not collide.
        /// </summary>
        public string GetTempPathProgramData(string machineName) => Path.Combine(TempDir, "ProgramData", machineName);

        public string GetTempPathDbBackups() => Path.Combine(TempDir, "DbBackups");

        public string GetTempPathCerts() => Path.Combine(TempDir, "Certs");

        public string GetTempPathCustomFileStore() => Path.Combine(TempDir, "FileStore");

        /// <summary>
        /// Gives the .pfx and .txt pair for a thumbprint used as given. The export step writes
        /// these names with the thumbprint upper-cased.
        /// </summary>
        public (string pfx, string password) GetTempPathForCert(string thumbprint)
        {
            var pfx = Path.Combine(GetTempPathCerts(), $"{thumbprint}.pfx");
            var password = Path.Combine(GetTempPathCerts(), $"{thumbprint}.txt");

            return (pfx, password);
        }

        public string GetTempPathProgramFiles() => Path.Combine(TempDir, "ProgramFiles");

        /// <summary>
        /// True when a folder named after the component exists under the ProgramFiles temp folder.
        /// </summary>
        public bool ContainsProgramFileForComponent(string componentName) => Directory.Exists(Path.Combine(GetTempPathProgramFiles(), componentName));
    }
}
