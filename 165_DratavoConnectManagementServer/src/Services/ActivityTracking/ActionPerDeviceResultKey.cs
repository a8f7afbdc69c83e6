/*
 * Value-equal key combining an action tracking id and a device tracking id.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    public record struct ActionPerDeviceResultKey(int ActionTrackingId, int DeviceTrackingId)
    {
    }
}
