/*
 * Resolves device types, protocol instances, adapters and protocol definitions from nullable ids;
 * an instance is passed to ICacheManager.InitAsync.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Cache
{
    public interface IDeviceInfoResolver
    {
        DeviceType GetDeviceTypeById(int? deviceTypeId);
        ProtocolInstance GetProtocolInstanceByProtocolInstanceId(int? protocolInstanceId);
        ProtocolAdapter GetProtocolAdapterByProtocolAdapterId(int? protocolAdapterId);
        ProtocolDefinition GetProtocolByProtocolId(int? protocolId);
    }
}
