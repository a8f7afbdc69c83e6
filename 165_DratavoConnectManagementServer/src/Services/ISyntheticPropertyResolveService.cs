namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Resolves values that are computed per device instead of stored.
/// </summary>
public interface ISyntheticPropertyResolveService
{
    /// <summary>
    /// Resolves the value of a synthetic property.
    /// </summary>
    bool TryResolveSyntheticProperty(string propertyId, int deviceId, out string value);
}
