/*
 * Builds a lookup from a pair of serial number and device type id to device id, covering only
 * approved, non-deleted cached devices. For each device it asks the device-type service which
 * property carries the serial semantic, then reads that property's current value from the
 * device-state cache. Devices whose type has no such property, or whose value is missing or empty,
 * are left out.
 */
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;

namespace Dratavo.IoT.ManagementServer.Services.StoredProperties;

public class SemanticTagIndexBuilder
{
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private ICacheManagerDevice CacheManagerDevice { get; }
    private ICacheManagerDeviceState CacheManagerDeviceState { get; }

    public SemanticTagIndexBuilder(
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ICacheManagerDevice cacheManagerDevice,
        ICacheManagerDeviceState cacheManagerDeviceState)
    {
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        CacheManagerDevice = cacheManagerDevice;
        CacheManagerDeviceState = cacheManagerDeviceState;
    }

    public Dictionary<Tuple<string, int>, int> BuildIndexForSerialNumberToDeviceId()
    {
        var indexedDict = new Dictionary<Tuple<string, int>, int>();

        var allDeviceIds = CacheManagerDevice.GetAllDeviceIds();

        foreach (var deviceId in allDeviceIds)
        {
            if (!CacheManagerDevice.GetApproved(deviceId) || CacheManagerDevice.GetDeleted(deviceId))
            {
                continue;
            }

            var device = CacheManagerDevice.GetDeviceById(deviceId);

            var deviceType = device.DeviceTypeId.Value;
            // A null result means the device type declares no property tagged as a serial number.
            var propertyName = DeviceTypesInMemoryService.GetPropertyIdBySemanticType(deviceType, SemanticEngine.Parser.DataPointSemanticType.Serial);

            if (propertyName == null)
            {
                continue;
            }

            // The returned flag is ignored; a failed lookup shows up as a null or empty value,
            // which the check below skips.
            CacheManagerDeviceState.TryGetDeviceProp(deviceId, propertyName, out var serialNumber);
            if (string.IsNullOrEmpty(serialNumber))
            {
                continue;
            }

            var currentItem = new Tuple<string, int>(serialNumber, deviceType);
            // Tuple keys compare by value. The indexer overwrites rather than throws, so if two
            // devices share a serial and type, the one visited last wins.
            indexedDict[currentItem] = deviceId;
        }

        return indexedDict;
    }
}
