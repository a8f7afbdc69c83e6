/*
 * Keys change tracking by device and protocol instance; deletions leave ProtocolInstanceId at 0.
 */
namespace Dratavo.Connect.ManagementServer.Cache;

public partial class DeviceInternalInfoCache
{
   private record struct DeviceIdProtocolInstanceIdPair(int DeviceId, int ProtocolInstanceId = 0);
}
