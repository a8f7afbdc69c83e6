/*
 * Binds the device-log size settings. Each carries Range(0, int.MaxValue), so data-annotation
 * validation, where it runs, rejects negative byte counts; a missing key leaves 0.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.GenericThermal.Config;

public class DeviceLogsConfiguration
{
    [ConfigurationKeyName("MaxFileSizeBytes")]
    [Range(0, int.MaxValue)]
    public int MaxFileSizeBytes { get; set; }

    [ConfigurationKeyName("DefaultFileSizeBytes")]
    [Range(0, int.MaxValue)]
    public int DefaultFileSizeBytes { get; set; }

    [ConfigurationKeyName("ChunkSizeBytes")]
    [Range(0, int.MaxValue)]
    public int ChunkSizeBytes { get; set; }
}
