/*
 * Turns management-server JSON and device profiles into objects, and builds the messages sent to
 * the transaction engine for protocol and device actions. Both public device overloads reserve one
 * request id per device and pass a callback that reduces each input item to a device id, internal
 * id and address. The shared generic builder then asks the macros service whether the action needs
 * per-device variants. If it does, each device gets its own message and request id. If not, one
 * message carries every device and every id.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Macros;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <inheritdoc cref="IMessageParser" />
public class MessageParser : IMessageParser
{
	/// <summary>
	/// The message parsing logic for all outgoing messages from the manager.
	/// </summary>
	/// <param name="macrosService">Used to get macros details.</param>
	/// <param name="protocolAdaptersService">Used for getting protocol adapter and protocol instance info</param>
	/// <param name="actionCreationService">Used to get the action service</param>
	public MessageParser(IMacrosService macrosService, IProtocolAdaptersService protocolAdaptersService, IActionCreationService actionCreationService, ICacheManager cacheManager)
	{
		MacrosService = macrosService;
		ProtocolAdaptersService = protocolAdaptersService;
		ActionCreationService = actionCreationService;
		CacheManager = cacheManager;
	}
	private IActionCreationService ActionCreationService { get; }
	private ICacheManager CacheManager { get; }
	private IMacrosService MacrosService { get; }
	private IProtocolAdaptersService ProtocolAdaptersService { get; }
	/// <summary>
	/// The logger is tagged with the declaring type, so entries from this class can be filtered by
	/// source.
	/// </summary>
	private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
	/// <inheritdoc/>
	public IncomingManagementServerMessage GetManagementServerMessage(string message)
	{
		// A null message and a message that fails to parse both end in null, so callers must check
		// for null. Only parse failures are logged.
		if (message != null)
		{
			try
			{
				return MessageSerializer<IncomingManagementServerMessage>.DeserializeFromJson(message);
			}
			catch (Exception e)
			{
				Log.Error(e, "Tried to parse an incoming management server message and failed");
			}
		}
		return null;
	}
	/// <inheritdoc />
	public List<Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> GetProfileActions(string deviceProfile)
	{
		if (string.IsNullOrEmpty(deviceProfile))
		{
			throw new ArgumentException(nameof(deviceProfile));
		}

		try
		{
			// Event actions are filtered out, so only invocable actions are returned. Any failure,
			// such as malformed JSON or a missing action map, surfaces as a
			// FailedOperationException with ProfileParsingError.
			return ProfileRepresentation.Deserialize(deviceProfile).Actions.Values
				.Where(x => !x.IsEvent).ToList();
		}
		catch (Exception e)
		{
			throw new FailedOperationException(ErrorCode.ProfileParsingError, "Failed to parse profile", e);
		}
	}
	/// <inheritdoc/>
	public IncomingTransactionEngineMessage CreateManualProtocolActionMessage(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, string internalProtocolAdapterId, int? userId, string internalProtocolId, string protocolInstanceId)
	{
		// A single request id is reserved because a manual protocol action targets one protocol
		// instance.
		uint requestId = RequestIdHelper.GetNextRequestId();
		IncomingTransactionEngineMessage message = CreateProtocolActionMessage(action, internalProtocolAdapterId, requestId,
			internalProtocolId, protocolInstanceId);

		// Tracking is set after the message is built and marks the action as user-initiated. The
		// user id may be null.
		message.ProtocolAction.ActionTrackingInfo = new ActionTrackingInfo { ActionTrackingFlag = ActionTrackingFlag.UserAction, UserId = userId };

		return message;
	}
	/// <inheritdoc />
	public async Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessagesAsync(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, IEnumerable<IDevice> devices, DeviceType deviceType, int protocolAdapterId)
	{
		// Ids are reserved before any lookup, one per device. The devices sequence is enumerated
		// several times here and in the callback, so it must yield the same items each time.
		List<uint> requestIds = RequestIdHelper.GetNextMultipleRequestIds(devices.Count()).ToList();

		IDevice firstDevice = devices.FirstOrDefault();
		// The protocol is taken from the first device only. With no devices, a null id is passed.
		var protocol = ProtocolAdaptersService.GetProtocolById(firstDevice?.ProtocolId);
		var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);

		var cachedProtocolInstances = ProtocolAdaptersService.GetProtocolInstanceCachedCollection(devices.Select(x => x.ProtocolInstanceId));
		
		return await CreateDeviceActionMessageAsync(action, deviceType.InternalId, devices, requestIds,
			protocol?.InternalId, protocolAdapter.InternalId, (thisDevice) =>
		{
			string modifiedInternalId = thisDevice.InternalId;
			// A device without a protocol instance id throws here, because Value is read on a null
			// Nullable.
			string apiDeviceId = CacheManager.GetCacheManagerDevice().GetApiDeviceId(thisDevice.Id, thisDevice.ProtocolInstanceId!.Value);
			// The cache may map a device to a different id for its protocol instance. For example,
			// internal id "A" with a cached id "B" sends "B" in the message, while DeviceId stays
			// the same.
			if(apiDeviceId is not null && thisDevice.InternalId != apiDeviceId)
			{
				Log.Debug($"Device internal Id is {thisDevice.InternalId} but protocol instance needs {apiDeviceId}");
				modifiedInternalId = apiDeviceId;
			}

			// The address comes from the protocol instance cache that was fetched in one call for
			// all devices.
			var protocolInstance = cachedProtocolInstances[thisDevice.ProtocolInstanceId];
			return new DeviceShortInfo
			{
				DeviceId = thisDevice.Id,
				InternalId = modifiedInternalId,
				Address = protocolInstance.Address
			};
		});
	}
	/// <inheritdoc />
	public async Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessagesAsync(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, IEnumerable<DeviceConnectionInfo> deviceInfos, string deviceTypeInternalId, string protocolInternalId, string protocolAdapterInternalId, string protocolInstanceInternalId)
	{
		List<uint> requestIds = RequestIdHelper.GetNextMultipleRequestIds(deviceInfos.Count()).ToList();
		// Every device in this overload shares the given protocol instance internal id as its
		// address.
		return await CreateDeviceActionMessageAsync(action, deviceTypeInternalId, deviceInfos, requestIds,
			protocolInternalId, protocolAdapterInternalId, (x) => new DeviceShortInfo
			{
				DeviceId = x.Id,
				InternalId = x.InternalId,
				Address = protocolInstanceInternalId
			});
	}
	private IncomingTransactionEngineMessage CreateProtocolActionMessage(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, string internalProtocolAdapterId, uint requestId,
		string internalProtocolId, string protocolInstanceId = null)
	{
		var invocation = new ProtocolActionInvocation
		{
			Action = action,
			ProtocolId = internalProtocolId,
			ProtocolAdapterId = internalProtocolAdapterId,
			RequestId = requestId,
			ProtocolInstanceId = protocolInstanceId
		};

		return new IncomingTransactionEngineMessage
		{
			ProtocolAction = invocation
		};
	}

	private async Task<IReadOnlyList<IncomingTransactionEngineMessage>> CreateDeviceActionMessageAsync<T>(
		Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, string internalDeviceProfileId, IEnumerable<T> deviceInfos, List<uint> requestIds,
		string internalProtocolId, string protocolAdapterInternalId, Func<T, DeviceShortInfo> deviceInfoParcer)
	{
		// Select is deferred, so the parser callback runs again each time this sequence is
		// enumerated.
		var devices = deviceInfos.Select(x => deviceInfoParcer.Invoke(x));
		MacrosActionDevicesCollection<DeviceShortInfo> macrosActionDevicesCollection = new MacrosActionDevicesCollection<DeviceShortInfo>(
			MacrosService, action, devices, (x) => x.DeviceId);

		var result = new List<IncomingTransactionEngineMessage>();
		// When macros apply, the action may differ per device, so one message per device is built.
		if (macrosActionDevicesCollection.HasMacros)
		{
			int requestIdIndex = 0;
			// Each yielded pair consumes the next reserved id in order: the first pair uses
			// requestIds[0], the second requestIds[1], and so on.
			await foreach ((Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action tempAction, DeviceShortInfo deviceInfo) in macrosActionDevicesCollection.GetActionDeviceEnumerableAsync())
			{
				var info = new DeviceIdentificationInfo
				{
					DeviceId = deviceInfo.DeviceId,
					DeviceInternalId = deviceInfo.InternalId,
					ProtocolAdapterInternalId = protocolAdapterInternalId,
					ProtocolInstanceAddress = deviceInfo.Address
				};

				var deviceInvocation = new DeviceActionInvocation
				{
					Devices = { info },
					DeviceProfileInternalId = internalDeviceProfileId,
					Action = tempAction,
					ProtocolInternalId = internalProtocolId,
					RequestIds = new List<uint> { requestIds[requestIdIndex++] }
				};

				result.Add(new IncomingTransactionEngineMessage()
				{
					DeviceAction = deviceInvocation
				});
			}
		}
		else
		{
			// Devices don't need to be modified individually
			var deviceInvocation = new DeviceActionInvocation();
			// Without macros, all devices share one invocation and the unmodified action.
			foreach (var info in devices)
			{
				var deviceInfo = new DeviceIdentificationInfo
				{
					DeviceId = info.DeviceId,
					DeviceInternalId = info.InternalId,
					ProtocolAdapterInternalId = protocolAdapterInternalId,
					ProtocolInstanceAddress = info.Address
				};
				deviceInvocation.Devices.Add(deviceInfo);
			}

			deviceInvocation.DeviceProfileInternalId = internalDeviceProfileId;
			deviceInvocation.Action = action;
			deviceInvocation.ProtocolInternalId = internalProtocolId;
			// The whole id list is attached, so three devices produce one message carrying three
			// ids.
			deviceInvocation.RequestIds = requestIds;
			result.Add(new IncomingTransactionEngineMessage()
			{
				DeviceAction = deviceInvocation
			});
		}

		// The result holds one message per device when macros apply, and a single message
		// otherwise.
		return result;
	}

	/// <summary>
	/// Holds only the three values the builder reads, which lets both input shapes share one path.
	/// </summary>
	private struct DeviceShortInfo
	{
		public int DeviceId;
		public string InternalId;
		public string Address;
	}
}
