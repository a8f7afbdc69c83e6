using System;

namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Device information
/// </summary>
public class DeviceInfo
{
    /// <summary>
    /// Device ID from Radar
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Device Type from Radar
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public DeviceInfo()
    {
        // Both stay null until filled in, so a serializer that skips nulls leaves them out.
        Id = null;
        Type = null;
    }
}
