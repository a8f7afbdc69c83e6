/*
 * Looks up device types, protocol instances, protocol adapters and protocol definitions by ID;
 * each lookup takes a nullable ID, so unset IDs can be passed directly.
 */
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public interface IDeviceInfoResolver
    {
        DeviceType GetDeviceTypeById(int? deviceTypeId);

        ProtocolInstance GetProtocolInstanceByProtocolInstanceId(int? protocolInstanceId);

        ProtocolAdapter GetProtocolAdapterByProtocolAdapterId(int? protocolAdapterId);

        ProtocolDefinition GetProtocolByProtocolId(int? protocolId);
    }
}
