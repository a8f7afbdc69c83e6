namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// The name and description of a device before or after an update, as the audit log records them.
/// </summary>
public record DeviceUpdateInfo(int Id, string Name, string Description);
