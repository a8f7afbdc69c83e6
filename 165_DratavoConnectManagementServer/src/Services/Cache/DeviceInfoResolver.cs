/*
 * Resolves device types and protocol entities by nullable id, passing each lookup straight to one
 * of two injected services. Device types come from the in-memory device type service, while
 * protocol adapters, instances and definitions come from the protocol adapters service. No caching
 * or null handling is added here, so results for a null or unknown id are whatever those services
 * return.
 */
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;

namespace Dratavo.Connect.ManagementServer.Services.Cache
{
    public class DeviceInfoResolver : IDeviceInfoResolver
    {
        private IProtocolAdaptersService protocolAdaptersService;
        private IDeviceTypesInMemoryService deviceTypesInMemoryService;
        public DeviceInfoResolver(IProtocolAdaptersService protocolAdaptersService, IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            this.protocolAdaptersService = protocolAdaptersService;
            this.deviceTypesInMemoryService = deviceTypesInMemoryService;
        }

        public DeviceType GetDeviceTypeById(int? deviceTypeId)
        {
            return deviceTypesInMemoryService.FindById(deviceTypeId, false);
        }

        public ProtocolAdapter GetProtocolAdapterByProtocolAdapterId(int? protocolAdapterId)
        {
            return protocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
        }

        public ProtocolInstance GetProtocolInstanceByProtocolInstanceId(int? protocolInstanceId)
        {
            return protocolAdaptersService.GetProtocolInstanceById(protocolInstanceId);
        }

        public ProtocolDefinition GetProtocolByProtocolId(int? protocolId)
        {
            return protocolAdaptersService.GetProtocolById(protocolId);
        }
    }
}
