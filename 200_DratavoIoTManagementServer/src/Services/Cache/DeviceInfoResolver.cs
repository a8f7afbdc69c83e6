/*
 * Resolves device types, protocol adapters, protocol instances and protocol definitions from
 * nullable ids by forwarding each lookup to one of two injected services, so callers depend on one
 * resolver instead of both services.
 */
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
 
namespace Dratavo.IoT.ManagementServer.Services.Cache;
 
public class DeviceInfoResolver(IProtocolAdaptersService protocolAdaptersService, IDeviceTypesInMemoryService deviceTypesInMemoryService) : IDeviceInfoResolver
{
    private IProtocolAdaptersService protocolAdaptersService = protocolAdaptersService;
    private IDeviceTypesInMemoryService deviceTypesInMemoryService = deviceTypesInMemoryService;
 
    /// <summary>
    /// Passes a fixed false as the second argument, so every caller gets the same lookup mode.
    /// </summary>
    public DeviceType GetDeviceTypeById(int? deviceTypeId) => deviceTypesInMemoryService.FindById(deviceTypeId, false);
 
    /// <summary>
    /// Null or unknown ids are handled by the adapter service.
    /// </summary>
    public ProtocolAdapter GetProtocolAdapterByProtocolAdapterId(int? protocolAdapterId) => protocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
 
 
    public ProtocolInstance GetProtocolInstanceByProtocolInstanceId(int? protocolInstanceId) => protocolAdaptersService.GetProtocolInstanceById(protocolInstanceId);
 
    public ProtocolDefinition GetProtocolByProtocolId(int? protocolId) => protocolAdaptersService.GetProtocolById(protocolId);
}
