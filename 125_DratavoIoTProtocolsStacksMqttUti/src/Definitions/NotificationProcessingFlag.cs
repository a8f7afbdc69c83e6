/*
 * Four notification processing flags; the default zero value is Notification.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;

public enum NotificationProcessingFlag
{
    Notification,
    Response,
    DiscoverDevices,
    Disconnect
}
