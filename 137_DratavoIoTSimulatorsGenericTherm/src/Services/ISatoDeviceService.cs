/*
 * Contract for a device service covering discovery, state, firmware install, settings read and
 * change, and directory listing. Its asynchronous members each take an optional cancellation
 * token. Setup and lookup members are synchronous.
 */
using Dratavo.IoT.Simulators.Common.Telrivia;
using Dratavo.IoT.Simulators.Common.Telrivia.DTO;
using Dratavo.IoT.Simulators.GenericThermal.Config;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

public interface ISatoDeviceService
{
    Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default);

    Task<SatoInfo> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default);

    Task<bool> InstallFirmwareAsync(InstallFirmwareDTO body, string deviceId, CancellationToken cancellationToken = default);

    Task<SatoSettings> ChangeSettingsAsync(SatoSettingsDTO body, string deviceId, CancellationToken cancellationToken = default);

    Task<SatoSettings> GetSettingsAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a Task despite lacking the Async suffix, so callers must await it to get the
    /// directory.
    /// </summary>
    Task<SatoDirectory> GetSatoDirectory(string deviceId, CancellationToken cancellationToken = default);

    void InitializeDevices(AppSettings settingsConfig);

    /// <summary>
    /// Synchronous, like InitializeDevices. Callers get no task to await, so loading has finished
    /// when the call returns.
    /// </summary>
    public void LoadDevicesFromFile();

    /// <summary>
    /// Synchronous lookup by id, unlike GetDeviceStateAsync.
    /// </summary>
    SatoDevice GetDevice(string deviceId);
}
