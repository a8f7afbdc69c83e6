/*
 * Holds the installer's configuration state: the constructor fills Configs from the config file at
 * creation, and ReloadConfigsAsync later passes a database connection test result and the
 * installed services to LoadFromDbAndServices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Installer.Common.Configuration;

namespace Dratavo.Connect.Installer.Common.Services;

public class InstallerConfigsProvider
{
    public InstallerConfigs Configs = new();
    public bool IsLoadedFromDb;
    public InstallerEncryptor Encryptor = new();
    public ExistingInstallation ExistingInstallation = new();

    public InstallerConfigsProvider()
    {
        Configs.InitializeFromConfigFile();
    }

    public async Task ReloadConfigsAsync(SqlTestResult dbConnResult, ICollection<ServiceDescription> installedServices)
    {
        await this.LoadFromDbAndServices(dbConnResult, installedServices);
    }
}
