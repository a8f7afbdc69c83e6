/*
 * What IMacrosService.AnalyzeString returns for a string: the original text, its macro parts, and
 * methods that resolve those macros for one device or many.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Macros;

public interface IMacroProbe
{
    bool HasMacros { get; }
    IReadOnlyList<IStringPart> StringParts { get; }
    string StringWithMacros { get; }
    /// <summary>
    /// For many devices, each resolved string goes to the callback with its device instead of being
    /// returned.
    /// </summary>
    Task ResolveMacrosForDevicesAsync(IEnumerable<IDevice> devices, Action<IDevice, string> perDeviceCallback);
    Task ResolveMacrosForDevicesAsync(IEnumerable<IDevice> devices, Action<IDevice, string> perDeviceCallback, CancellationToken cancellationToken);
    Task<string> ResolveMacrosForDeviceAsync(int deviceId, CancellationToken cancellationToken = default);
}
