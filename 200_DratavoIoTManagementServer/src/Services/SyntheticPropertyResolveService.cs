/*
 * Resolves property identifiers that start with "synthetic#" to string values for one device.
 * TryResolveSyntheticProperty rejects other identifiers, then passes a struct visitor to
 * PropertyHelper.SwitchSyntheticProperty, which returns the value of one of the visitor's case
 * methods. Each case reads device data from the cache managers, the device type service or the
 * protocol adapter service, all reached through the outer service. The visitor's NotFound flag,
 * which only Default sets, tells the caller whether the identifier matched a known case.
 */
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using System.Collections.Concurrent;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;

namespace Dratavo.IoT.ManagementServer.Services
{
	/// <summary> 
	/// Class responsible for resolving synthetic properties.
	/// </summary>
	public class SyntheticPropertyResolveService : ISyntheticPropertyResolveService
	{
		/// <summary>
		/// The device, device-state and device-group caches all come from the injected cache
		/// manager in the constructor, so they share its data.
		/// </summary>
		private readonly ICacheManagerDevice cacheManagerDevice;
		private readonly ICacheManagerDeviceState cacheManagerDeviceState;
		private readonly ICacheManagerDeviceGroup cacheManagerDeviceGroup;
		private readonly ICacheManager cacheManager;
		private readonly IProtocolAdaptersService protocolAdaptersService;
		private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;

		public SyntheticPropertyResolveService(IProtocolAdaptersService protocolAdaptersService, IDeviceTypesInMemoryService deviceTypesInMemoryService, ICacheManager cacheManager)
		{
			this.cacheManagerDevice = cacheManager.GetCacheManagerDevice();
			this.cacheManagerDeviceGroup = cacheManager.GetCacheManagerDeviceGroup();
			this.protocolAdaptersService = protocolAdaptersService;
			this.deviceTypesInMemoryService = deviceTypesInMemoryService;
			this.cacheManager = cacheManager;
			this.cacheManagerDeviceState = cacheManager.GetCacheManagerDeviceState();
		}

		/// <summary>
		/// Tries to resolve a synthetic property as a string value.
		/// </summary>
		/// <param name="propertyId">Synthetic property identifier.</param>
		/// <param name="deviceId">Device identifier.</param>
		/// <param name="value">Value of the synthetic property.</param>
		/// <returns>True if the property is resolved; otherwise false.</returns>
		public bool TryResolveSyntheticProperty(string propertyId, int deviceId, out string value)
		{
			// The out value is null on every path that returns false.
			value = null;

			// Null, empty or unprefixed identifiers are rejected before any cache is touched.
			if (string.IsNullOrEmpty(propertyId) || !propertyId.StartsWith("synthetic#"))
			{
				return false; // Not a synthetic property
			}

			var visitor = new SyntheticPropertyResolver(deviceId, this);
			// The visitor is a struct passed by ref, so the NotFound flag that Default sets
			// reaches the local copy read on the next line; a by-value copy would lose it.
			value = PropertyHelper.SwitchSyntheticProperty(propertyId, ref visitor);
			// The result depends only on NotFound, so a case that returns null still counts as
			// resolved; CaseSyntheticDeviceHistoryRuleId, for example, yields true with a null
			// value.
			return !visitor.NotFound;
		}

		/// <summary>
		/// As a nested type, the struct can read the outer service's private fields through
		/// environment, and deviceId is captured once for every case.
		/// </summary>
		private struct SyntheticPropertyResolver(int deviceId, SyntheticPropertyResolveService environment, bool notFound = false) : ISyntheticPropertyVisitor<string>
		{
			public bool NotFound = notFound;

			public string CaseSyntheticDeviceName()
			{
				return environment.cacheManagerDevice.GetName(deviceId);
			}

			public string CaseSyntheticDeviceStatus()
			{
				return environment.cacheManagerDevice.GetDeviceStatus(deviceId).ToString();
			}

			public string CaseSyntheticActiveIpAddress()
			{
				return environment.cacheManagerDevice.GetActiveIpAddress(deviceId);
			}

			public string CaseSyntheticLastSeenTime()
			{
				// A missing last-seen time becomes an empty string; otherwise the "F" pattern
				// gives the full date and time in the current culture.
				return environment.cacheManagerDevice.GetLastSeenTime(deviceId)?.ToString("F") ?? string.Empty;
			}

			public string CaseSyntheticConnectionStatus()
			{
				return environment.cacheManagerDevice.GetConnectionStatus(deviceId).ToString();
			}

			public string CaseSyntheticLastConnectionCheckTime()
			{
				return environment.cacheManagerDevice.GetLastConnectionCheckTime(deviceId)?.ToString("F") ?? string.Empty;
			}

			public string CaseSyntheticLastConnectionUpdateTime()
			{
				return environment.cacheManagerDevice.GetLastConnectionUpdateTime(deviceId)?.ToString("F") ?? string.Empty;
			}

			public string CaseSyntheticComplianceStatus()
			{
				return environment.cacheManagerDevice.GetComplianceStatus(deviceId).ToString();
			}

			public string CaseSyntheticGroupName()
			{
				var deviceGroups = environment.cacheManagerDeviceGroup.GetAllGroupIdsForDevice(deviceId);
				// A device in no group yields an empty string without a second cache call.
				if (deviceGroups.Count <= 0)
				{
					return string.Empty;
				}

				List<IDeviceGroup> groups = environment.cacheManagerDeviceGroup.GetGroupsByIds(deviceGroups).ToList();

				// Group names are joined with ';', so groups "North" and "Lab" give "North;Lab".
				return string.Join(';', groups.Select(g => g.GroupName));
			}

			public string CaseSyntheticDeviceTypeName()
			{
				int deviceTypeId = environment.cacheManagerDevice.GetDeviceTypeId(deviceId);

				var deviceType = environment.deviceTypesInMemoryService.FindById(deviceTypeId);
				// An unknown device type id yields an empty string.
				return deviceType?.Name ?? String.Empty;
			}

			public string CaseSyntheticProtocolAdapterName()
			{
				int? protoAdapterId = environment.cacheManagerDevice.GetProtocolAdapterId(deviceId);
				// Both a missing adapter id and an adapter that can't be found give an empty
				// string.
				return protoAdapterId.HasValue ? environment.protocolAdaptersService.GetProtocolAdapterById(protoAdapterId.Value)?.Name ?? String.Empty : string.Empty;
			}

			public string CaseSyntheticProtocolInstanceName()
			{
				int? protoInstanceId = environment.cacheManagerDevice.GetProtocolInstanceId(deviceId);
				return protoInstanceId.HasValue ? environment.protocolAdaptersService.GetProtocolInstanceById(protoInstanceId.Value)?.Name ?? String.Empty : string.Empty;
			}

			public string CaseSyntheticProtocolName()
			{
				int protocolId = environment.cacheManagerDevice.GetProtocolId(deviceId);
				var protocol = environment.protocolAdaptersService.GetProtocolById(protocolId);
				// When no protocol matches the id, this returns null rather than an empty string.
				return protocol?.Name;
			}

			public string CaseSyntheticActiveProtocol()
			{
				// The active protocol uses the same lookup as the protocol name.
				return CaseSyntheticProtocolName();
			}

			public string CaseSyntheticSupportedProtocols()
			{
				int deviceTypeId = environment.cacheManagerDevice.GetDeviceTypeId(deviceId);
				var deviceType = environment.deviceTypesInMemoryService.FindById(deviceTypeId);
				int protocolId = environment.cacheManagerDevice.GetProtocolId(deviceId);
				var protocol = environment.protocolAdaptersService.GetProtocolById(protocolId);

				// Names come back joined with ", ", and the device type or protocol passed in may
				// be null if the lookups failed.
				return string.Join(", ", environment.protocolAdaptersService.GetSupportedProtocolNamesForDevice(deviceType, protocol));
			}

			public string CaseSyntheticDeviceHistoryRuleId()
			{
				// This always returns null but still counts as resolved.
				return null;
			}

			public string CaseSyntheticNewFirmwareAvailable()
			{
				return environment.cacheManagerDevice.GetNewFirmwareAvailable(deviceId).ToString();
			}

			public string CaseSyntheticLinkedPrinterId()
			{
				// The value is read from the device-state cache under the same synthetic
				// identifier, and a missing entry gives null.
				var hasProp = environment.cacheManagerDeviceState.TryGetDeviceProp(deviceId, "synthetic#linked_printer_id", out var value);
				return hasProp ? value : null;
			}

			public string CaseSyntheticLinkedPrinterName()
			{
				var hasProp = environment.cacheManagerDeviceState.TryGetDeviceProp(deviceId, "synthetic#linked_printer_name", out var value);
				return hasProp ? value : null;
			}

			public string CaseSyntheticLinkedAgentId()
			{
				var hasProp = environment.cacheManagerDeviceState.TryGetDeviceProp(deviceId, "synthetic#linked_agent_id", out var value);
				return hasProp ? value : null;
			}

			public string CaseSyntheticLinkedAgentName()
			{
				var hasProp = environment.cacheManagerDeviceState.TryGetDeviceProp(deviceId, "synthetic#linked_agent_name", out var value);
				return hasProp ? value : null;
			}

			public string Default()
			{
				// Only this path sets NotFound, so the caller returns false.
				NotFound = true;
				return null;
			}

			/// <summary>
			/// A stored value that parses as a DateTimeOffset is formatted with "F" and the suffix
			/// " (UTC)"; a missing or unparseable value gives an empty string.
			/// </summary>
			private string ReadDeviceStateUtcDateTime(string propId)
			{
				if (environment.cacheManager.GetCacheManagerDeviceState().TryGetDeviceProp(deviceId, propId, out var propValue) && DateTimeOffset.TryParse(propValue, out var dateTimeOffset))
				{
					return $"{dateTimeOffset:F} (UTC)";
				}

				return String.Empty;
			}
		}
	}
}
