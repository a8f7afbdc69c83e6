using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading.Tasks;
using Dratavo.IoT.Installer.Common.Configuration;

namespace Dratavo.IoT.Installer.Common.Services
{
    /// <summary>
    /// Configs come from the config file at construction. IsLoadedFromDb turns true only after a
    /// database reload completes.
    /// </summary>
    public class InstallerConfigsProvider
    {
        public bool IsLoadedFromDb = false;

        public InstallerConfigs Configs = new();

        public InstallerEncryptor Encryptor = new();

        public InstallerConfigsProvider()
        {
            Configs.InitializeFromConfigFile();
        }

        /// <summary>
        /// Reload <see cref="Configs"/> from database information extracted from installed services
        /// </summary>
        /// <remarks>This doesn't update <see cref="Encryptor"/> which is a separate configs scope</remarks>
        public async Task ReloadConfigsAsync(SqlTestResult dbConnResult, ICollection<ServiceDescription> installedServices)
        {
            // If loading throws, IsLoadedFromDb keeps its previous value.
            await Configs.LoadFromDbAndServices(Encryptor, dbConnResult, installedServices);
            IsLoadedFromDb = true;
        }
    }
}
