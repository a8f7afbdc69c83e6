using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;

namespace Dratavo.IoT.ManagementServer.Services.Macros;

/// <summary>
/// Service used for macros handling.
/// </summary>
public interface IMacrosService : IAsyncDisposable
{
    /// <summary>
    /// Populates Data to be used by Macros.
    /// This function needs to be run exactly once, on start up.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Collects macro placeholders from the properties of each device type, leaving out the
    /// excluded property names.
    /// </summary>
    List<string> GetMacroPlaceholdersByDeviceTypeProperties(Dictionary<int, IEnumerable<ProfilePropertyView>> deviceTypeProperties, IEnumerable<string> deviceTypeExcludedProperties);
    /// <summary>
    /// Parses the string once into a probe, which can then resolve macros for many devices.
    /// </summary>
    IMacroProbe AnalyzeString(string stringWithMacros);
    /// <summary>
    /// Reports whether the string contains the macro id for the given property.
    /// </summary>
    bool ContainsMacroId(string stringWithMacros, string property);
}
