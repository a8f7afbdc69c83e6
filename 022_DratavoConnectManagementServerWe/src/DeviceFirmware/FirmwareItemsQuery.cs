/*
 * Adds firmware expiry filtering to the shared item query.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

public class FirmwareItemsQuery : ItemsQuery
{
  /// <summary>
  /// Defaults to OnlyActive, so a query that names no filter lists only active files.
  /// </summary>
  public FileRemovalFilter ExpiryFilter { get; set; } = FileRemovalFilter.OnlyActive;
}
