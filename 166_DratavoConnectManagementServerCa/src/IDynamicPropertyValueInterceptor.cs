/*
 * Resolves a dynamic property value as a string for a device.
 */
namespace Dratavo.Connect.ManagementServer.Cache
{
    public interface IDynamicPropertyValueInterceptor
    {
        string ResolveDynamicProperty(int deviceId, string propertyId);
    }
}
