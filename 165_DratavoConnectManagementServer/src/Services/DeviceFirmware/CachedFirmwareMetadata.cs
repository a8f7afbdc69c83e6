/*
 * Holds a flattened copy of a firmware file's metadata. It is built either empty, to be filled
 * property by property, or from a FirmwareFile entity whose model and device type links are
 * reduced to plain lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;

namespace Dratavo.Connect.ManagementServer.Services.DeviceFirmware;

public class CachedFirmwareMetadata
{
    public int Id { get; set; }

    public string Version { get; set; }

    public IReadOnlyList<string> Models { get; set; }

    public IReadOnlyList<int> DeviceTypes { get; set; }

    public DateTimeOffset? RemovalDate { get; set; }

    public string Description { get; set; }

    public CachedFirmwareMetadata()
    {
    }

    public CachedFirmwareMetadata(FirmwareFile firmwareFile)
    {
        Id = firmwareFile.Id;
        Version = firmwareFile.Version;
        // A null link collection leaves Models or DeviceTypes null rather than empty.
        Models = firmwareFile.FirmwareFileToModels?.Select(f => f.Model)?.ToList();
        DeviceTypes = firmwareFile.FirmwareFileToDeviceTypes?.Select(f => f.DeviceTypeId).ToList();
        RemovalDate = firmwareFile.RemovalDate;
        Description = firmwareFile.Description;
    }
}
