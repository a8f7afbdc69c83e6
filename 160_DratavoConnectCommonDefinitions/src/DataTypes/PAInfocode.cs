/*
 * Enumerates the PAInfoCode values, numbered from 0 for None to 3.
 */
namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  public enum PAInfoCode
  {
    None = 0,
    APIInstanceReconnected = 1,
    BulkImportDevicesFinished = 2,

    DeviceConnectivityChanged = 3,
  }
}
