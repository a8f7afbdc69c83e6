/*
 * Delegate carrying a device id and a DateTimeOffset for its status check time.
 */
namespace Dratavo.Connect.ManagementServer.Services.Database;

public delegate void DeviceConnectionStatusCheckTimeUpdated(int deviceId, DateTimeOffset offset);
