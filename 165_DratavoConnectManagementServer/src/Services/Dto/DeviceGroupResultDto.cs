namespace Dratavo.Connect.ManagementServer.Services.Dto;

using System.Collections.Generic;

/// <summary>
/// Result for Add Devices to Device Group API
/// </summary>
public class DeviceGroupResultDto
{
    /// <summary>
    /// List of In valid Devices Ids
    /// </summary>
    public List<int> InvalidDeviceIds { get; set; } = [];

    /// <summary>
    ///List of Device Ids with same root as device group's device
    /// </summary>
    public List<int> SameRootDeviceIds { get; set; } = [];
}
