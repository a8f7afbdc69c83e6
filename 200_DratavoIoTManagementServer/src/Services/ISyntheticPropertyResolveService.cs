/*
 * Tries to resolve a synthetic property for a device, reporting success as a bool and the value
 * through an out string.
 */
namespace Dratavo.IoT.ManagementServer.Services;

public interface ISyntheticPropertyResolveService
{
    bool TryResolveSyntheticProperty(string propertyId, int deviceId, out string value);
}
