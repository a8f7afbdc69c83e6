using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Simulators.Common.Sato;
using Dratavo.Connect.Simulators.Common.Sato.DTO;
using Dratavo.Connect.Simulators.GenericThermal.Config;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using System.Collections.Generic;
using static Dratavo.Connect.Simulators.GenericThermal.Services.ChannelService;
using static Dratavo.Connect.Simulators.GenericThermal.Services.FileService;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

/// <summary>
/// Contract for simulated Sato printers, which keep their own settings and file directory model.
/// </summary>
public interface ISatoDeviceService
{
    /// <summary>
    /// Discovers connected ports with SLCD or OPOS device
    /// </summary>
    /// <returns> List of Devices Detected </returns>
    Task<IEnumerable<GeneralInfo>> DiscoverDevicesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Get Sato device by id
    /// </summary>
    /// <param name="deviceId">Device Id</param>
    /// <returns>Device Object</returns>
    Task<SatoInfo> GetDeviceStateAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Installs a specified firmware on a specified device
    /// </summary>
    /// <param name="body">Object containing information about the firmware to install</param>
    /// <param name="deviceId">Device ID. Cannot be null or empty, and must exist</param>
    /// <returns>Boolean represents if the firmware install was successful or not</returns>
    Task<bool> InstallFirmwareAsync(InstallFirmwareDTO body, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes settings on a provided Connect Device if they exists
    /// </summary>
    Task<SatoSettings> ChangeSettingsAsync(SatoSettingsDTO body, string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get the Settings on a provided Connect Device if they exists
    /// </summary>
    /// <param name="deviceId">Device ID. Cannot be null or empty, and must exist</param>
    Task<SatoSettings> GetSettingsAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the device's simulated file directory.
    /// </summary>
    Task<SatoDirectory> GetSatoDirectory(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a file entry to the device's simulated directory; the type is "File" unless given.
    /// Returns false when the file is not added.
    /// </summary>
    bool AddFile(string deviceId, string fileName, int fileSize, string type = "File");

    /// <summary>
    /// Returns false when the file is not removed.
    /// </summary>
    bool DeleteFile(string deviceId, string fileName);

    /// <summary>
    /// Validate a certificate on a given device
    /// </summary>
    bool ValidateCert(string deviceId, string content, int length, string hash, string fileName);

    /// <summary>
    /// Initialize with predefined devices from configurations
    /// </summary>
    void InitializeDevices(AppSettings settingsConfig);

    /// <summary>
    /// Loads the device set from a file instead of from configuration settings.
    /// </summary>
    void LoadDevicesFromFile();

    /// <summary>
    /// Looks up a single device by id without going through a task.
    /// </summary>
    SatoDevice GetDevice(string deviceId);
}
