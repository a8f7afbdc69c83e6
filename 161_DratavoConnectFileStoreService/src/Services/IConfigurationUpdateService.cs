/*
 * Informs other instances of configuration changes and installs the updates pending for this one.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.FileStoreService.Services;

public interface IConfigurationUpdateService
{
    Task InformOthersAsync();

    Task InstallMyUpdatesAsync();
}
