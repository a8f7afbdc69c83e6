/*
 * Builds a lookup from a (serial number, device type id) pair to a device id, covering only cached
 * devices that are approved and not deleted. For each device, the serial-number property id of its
 * device type is resolved, and that device's value for it is read from the device cache. Non-empty
 * values are indexed. Devices whose type defines no serial-number property are skipped.
 */
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Cache;

namespace Dratavo.Connect.ManagementServer.Services.StoredProperties;

public class SemanticTagIndexBuilder : ISemanticTagIndexBuilder
{
	private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
	private ICacheManagerDevice CacheManagerDevice { get; }
	
	public SemanticTagIndexBuilder(IDeviceTypesInMemoryService deviceTypesInMemoryService, ICacheManagerDevice cacheManagerDevice)
	{
		DeviceTypesInMemoryService = deviceTypesInMemoryService;
		CacheManagerDevice = cacheManagerDevice;
	}

	public Dictionary<Tuple<string, int>, int> BuildIndexForSerialNumberToDeviceId()
	{
		Dictionary<Tuple<string, int>, int> dataPointIndex = new Dictionary<Tuple<string, int>, int>();

		foreach (int deviceId in CacheManagerDevice.GetAllDeviceIds())
		{
			if (!CacheManagerDevice.GetApproved(deviceId) || CacheManagerDevice.GetDeleted(deviceId)) { continue; }

			int deviceTypeId = (CacheManagerDevice.GetDeviceById(deviceId)).DeviceTypeId.Value;
			string? dataPointId = DeviceTypesInMemoryService.GetPropertyIdBySemanticType(deviceTypeId, DataPointSemanticType.SerialNumber);

			if (dataPointId != null)
			{
				// The returned flag is ignored; only the out value is checked, so a missing
				// property and an empty value are both skipped.
				_ = CacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, dataPointId, out string value);
				if (!string.IsNullOrEmpty(value))
				{
					Tuple<string, int> tuple = new Tuple<string, int>(value, deviceTypeId);
					// The indexer assignment means two devices with the same serial and type do
					// not throw; the device iterated later wins the key.
					dataPointIndex[tuple] = deviceId;
				}
			}
		}

		return dataPointIndex;
	}

}
