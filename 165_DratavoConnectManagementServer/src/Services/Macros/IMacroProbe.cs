using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Macros;

/// <summary>
/// A string with its parsed macros, ready for per-device resolution.
/// </summary>
public interface IMacroProbe
{
    /// <summary>
    /// When false, the string holds no macros to resolve.
    /// </summary>
    bool HasMacros { get; }

    /// <summary>
    /// Parts of the initial string after the specified macros have been resolved.
    /// <remarks>
    /// Effectively, such a representation allows the original string to be 'concatenated'
    /// differently for different devices, and has to be used for device-sensitive macro resolution.
    /// </remarks>
    /// </summary>
    IReadOnlyList<IStringPart> StringParts { get; }
    /// <summary>
    /// Original string unmodified by macro resolution mechanism
    /// </summary>
    string StringWithMacros { get; }

    /// <summary>
    /// Resolve macros for each device of a device collection.
    /// </summary>
    /// <param name="devices">Collection of devices</param>
    /// <param name="perDeviceCallback">Callback to call for each resolved string and corresponding device along with the device argument</param>
    Task ResolveMacrosForDevicesAsync(IEnumerable<IDevice> devices, Action<IDevice/* device */, string /* string */> perDeviceCallback);

    /// <summary>
    /// Same as the overload without a token, but can be cancelled between devices.
    /// </summary>
    Task ResolveMacrosForDevicesAsync(IEnumerable<IDevice> devices, Action<IDevice, string> perDeviceCallback, CancellationToken cancellationToken);

    /// <summary>
    /// Resolves macros for specific device by fetching the device from database and processing it.
    /// This method is used by MacrosService to resolve macros for individual devices.
    /// </summary>
    /// <param name="deviceId">Device identifier</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Resolved string with macros replaced for the device</returns>
    Task<string> ResolveMacrosForDeviceAsync(int deviceId, CancellationToken cancellationToken = default);
}
