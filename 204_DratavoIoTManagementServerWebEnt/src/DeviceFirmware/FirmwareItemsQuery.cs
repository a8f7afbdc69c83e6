/*
 * Adds an expiry filter to the shared item query; it defaults to All when the caller leaves it
 * unset.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions.FileStoreModels;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;

public class FirmwareItemsQuery : ItemsQuery
{
    public FileRemovalFilter ExpiryFilter { get; set; } = FileRemovalFilter.All;
}
