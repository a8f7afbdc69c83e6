/*
 * Starts device connectivity checks by three routes and records failed REST pings in the device
 * cache. Execute handles RPA and then SPA protocol adapters, each only when the ping tracking
 * service reports that adapter type as due, and stamps that type's last ping time afterwards; it
 * then runs the REST pass. For an adapter type, disconnected adapters are reported as
 * disconnected, and every protocol of each connected adapter gets an untracked
 * CheckDevicesConnectivity message through the transaction engine. For REST devices, one ping
 * action is fired per device-type group with SetLastContactTimesCallback attached, which stamps a
 * connection check time on the device for each failed response.
 */
using System.Reflection;
using Quartz;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs;

public class DeviceConnectionStatusCheckJob : IJob
{
	private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

	private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
	private IDevicePingActionInMemoryService DevicePingActionInMemoryService { get; }
	private IActionCreationService ActionCreationService { get; }
	private IDeviceActionFiringService DeviceActionFiringService { get; }
	private IProtocolAdaptersService ProtocolAdapterService { get; }
	private ICommunicationService CommunicationService { get; }
	private IDeviceProtocolConnectionService DeviceProtocolConnectionService { get; }
	public ICacheManager CacheManager { get; }

	public DeviceConnectionStatusCheckJob(IDeviceTypesInMemoryService deviceTypesInMemoryService, IDevicePingActionInMemoryService devicePingActionInMemoryService,
		IActionCreationService actionCreationService, IDeviceActionFiringService deviceActionFiringService, IProtocolAdaptersService protocolAdapterService,
		ICommunicationService communicationService, IDeviceProtocolConnectionService deviceProtocolConnectionService, ICacheManager cacheManager)
	{
		DeviceTypesInMemoryService = deviceTypesInMemoryService;
		DevicePingActionInMemoryService = devicePingActionInMemoryService;
		ActionCreationService = actionCreationService;
		DeviceActionFiringService = deviceActionFiringService;
		ProtocolAdapterService = protocolAdapterService;
		CommunicationService = communicationService;
		DeviceProtocolConnectionService = deviceProtocolConnectionService;
		CacheManager = cacheManager;
	}

	/// <summary>
	/// The adapter-type passes catch and log their own exceptions, so a failure in the RPA pass
	/// still lets the SPA and REST passes run in the same execution.
	/// </summary>
	public async Task Execute(IJobExecutionContext jobContext)
	{
		// ShouldPingByPa and UpdateLastDevicePingTimeByPa act as a per-type throttle: the job may
		// fire more often than an adapter type needs pinging, and only due types are processed.
		if (DevicePingActionInMemoryService.ShouldPingByPa(ComponentType.RPA))
		{
			await InitiateDeviceConnectivityCheckByPaAsync(ComponentType.RPA);
			// The time is stamped after the attempt even when the attempt logged an exception,
			// because InitiateDeviceConnectivityCheckByPaAsync never rethrows; a failed type
			// therefore waits a full interval before its next try.
			DevicePingActionInMemoryService.UpdateLastDevicePingTimeByPa(ComponentType.RPA);
		}

		if (DevicePingActionInMemoryService.ShouldPingByPa(ComponentType.SPA))
		{
			await InitiateDeviceConnectivityCheckByPaAsync(ComponentType.SPA);
			DevicePingActionInMemoryService.UpdateLastDevicePingTimeByPa(ComponentType.SPA);
		}

		// The REST pass has no gate at this level; which devices are due is decided per device
		// inside GetDevicesNeedingPing.
		await InitiateRestDevicePingsAsync();
	}

	/// <summary>
	/// Initiates device pings for REST API device types by Device Type.
	/// </summary>
	private async Task InitiateRestDevicePingsAsync()
	{
		// Devices are grouped by the pair of device type id and device internal id, so each key
		// yields one ping action shared by all devices in its list.
		Dictionary<(int DeviceTypeId, string DeviceInternalId), List<DeviceConnectionInfo>> devicesNeedingPing = DevicePingActionInMemoryService.GetDevicesNeedingPing();

		if (!devicesNeedingPing.Any())
		{
			return;
		}

		Log.Information("Found {Count} device type(s) for connection status check", devicesNeedingPing.Count);

		foreach ((int deviceTypeId, string deviceInternalId) deviceTypeCombo in devicesNeedingPing.Keys)
		{
			List<DeviceConnectionInfo> deviceInfoList = devicesNeedingPing[deviceTypeCombo];

			// Get device type from cache
			DeviceType? deviceType = DeviceTypesInMemoryService.FindById(deviceTypeCombo.deviceTypeId);
			// An id missing from the device type cache only skips this group; the remaining groups
			// are still pinged.
			if (deviceType == null)
			{
				Log.Warning("Unknown device type id {ValueTuple}", deviceTypeCombo.deviceTypeId);
				continue;
			}

			// Check if device type has ping action configured
			if (!DevicePingActionInMemoryService.TryGetPingOperationId(deviceType.InternalId, deviceTypeCombo.deviceInternalId, out string pingActionId))
			{
				// A group with no ping operation id cannot be pinged, so no action is created for
				// it and its devices get no callback this run.
				Log.Warning("Device type {DeviceTypeInternalId} is not REST api or it does not contain any action with isPingAction defined in semantic model. Skipping ping..", deviceType.InternalId);
				continue;
			}

			// Create action
			var pingAction = ActionCreationService.CreateAction(name: pingActionId, actionId: pingActionId, inputs: new Dictionary<string, string>());
			// The flag marks the created action as a ping, separating it from user-initiated
			// actions built by the same creation service.
			pingAction.IsPingAction = true;

			// Send the action to device action firing sender
			var deviceIds = deviceInfoList.Select(info => info.Id).ToList();
			// The same device id list is given to both the callback and the send call, so each
			// result reported back can be matched to one of the devices the action went to. The
			// rule-run context is empty because this action is not fired from a rule.
			await DeviceActionFiringService.SendDeviceActionToPAAsync(pingAction, ActionResultCallback.Create(deviceIds, SetLastContactTimesCallback), deviceIds, RuleRunCtxOptional.Empty, false);

			Log.Debug("Sent connection status check to {Count} device(s) of device type {DeviceTypeInternalId}, action id {PingActionId}", deviceInfoList.Count, deviceType.InternalId, pingAction.Id);
		}
	}

	/// <summary>
	/// Reports disconnected adapters of one type and asks every protocol on each connected adapter
	/// of that type to check its devices. All exceptions are caught and logged here.
	/// </summary>
	private async Task InitiateDeviceConnectivityCheckByPaAsync(ComponentType paType)
	{
		try
		{
			// The filter is deferred, so the two queries below each run it again over the adapter
			// list returned by this single GetProtocolAdapters call.
			var adapters = ProtocolAdapterService.GetProtocolAdapters()
				.Where(x => x.ComponentType == paType);

			var disconnectedPaIds = adapters.Where(x => !x.IsConnected)
				.Select(x => x.Id)
				.ToHashSet();
			// Update tracking data 
			if (disconnectedPaIds.Any())
			{
				Log.Debug("{ComponentType} Connection status check found {Count} disconnected PA(s)", paType, disconnectedPaIds.Count);

				// Tracking data is updated before the status change is processed, so the
				// disconnect is recorded even if the processing call throws.
				DevicePingActionInMemoryService.SetLastAttemptedContactTimeOnFailedProtocolAdapterPing(disconnectedPaIds);

				await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(disconnectedPaIds, ConnectionStatusEvent.PaDisconnected);
			}

			/* 
			 * This jobs triggers a ping to connected PaType, while there might also be disconnect PaType
			 * which will be discovered by FailedDevicePingJob cleanup job
			 */
			var connectedPAs = adapters.Where(x => x.IsConnected).ToList();

			// With no connected adapter of this type there is nothing to send, and the summary log
			// below is skipped.
			if (!connectedPAs.Any())
			{
				return;
			}

			foreach (var pa in connectedPAs)
			{
				var protocols = ProtocolAdapterService.GetProtocolsByProtocolAdapterId(pa.Id);
				foreach (var protocol in protocols)
				{
					var actionArguments = new Dictionary<string, string>();

					// A fresh action is created for each protocol, so no action object is shared
					// between messages.
					var action = ActionCreationService.CreateAction(name: "CheckDevicesConnectivity", actionId: "CheckDevicesConnectivity",
						inputs: actionArguments);

					// send to PA
					var protocolActionInvocation = new TransactionEngine.Communication.ProtocolActionInvocation()
					{
						ActionTrackingInfo = new TransactionEngine.Communication.ActionTrackingInfo()
						{
							ActionTrackingFlag = TransactionEngine.Communication.ActionTrackingFlag.NoTrackingRequired
						},
						RequestId = Utilities.RequestIdHelper.GetNextRequestId(),
						Action = action,
						ProtocolId = protocol.InternalId,
						ProtocolAdapterId = pa.InternalId
					};
					var messageToSend = new TransactionEngine.Communication.IncomingTransactionEngineMessage() { ProtocolAction = protocolActionInvocation };
					// One message per protocol per adapter: two connected adapters with three and
					// one protocols send four messages, while the summary log below reports a
					// count of 2.
					await CommunicationService.SendMsgToTransactionEngineAsync(messageToSend);

					Log.Debug("Initiated {ComponentType} device connection status check to PA {PaInternalId}, protocol {ProtocolName}", paType, pa.InternalId, protocol.Name);
				}
			}

			Log.Debug("Initiated {ComponentType} device connection status check to {Count} PA(s)", paType, connectedPAs.Count);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Exception when initiating {ComponentType} device pings", paType);
		}
	}

	/// <summary>
	/// Writes a connection check time only for failed ping responses that carry a positive
	/// associated id. Results without an ActionResponseResultItem, a null response or a successful
	/// response are ignored, and every path completes synchronously.
	/// </summary>
	private Task SetLastContactTimesCallback(IActionResultCallbackInfo callbackInfo, ActionResultContext resultContext)
	{
		if (!resultContext.Results.TryGet<ActionResponseResultItem>(out var ledgerItem))
		{
			return Task.CompletedTask;
		}

		if (ledgerItem.ActionResponse == null)
		{
			return Task.CompletedTask;
		}

		// only relevant to failure
		if (ledgerItem.ActionResponse.Success)
		{
			return Task.CompletedTask;
		}

		// An associated id of zero or below names no device whose state could be updated, so the
		// result is dropped.
		if (resultContext.AssociatedId <= 0)
		{
			return Task.CompletedTask;
		}

		// Update device state which will notify subscribers if state is refreshed
		CacheManager.GetCacheManagerDevice().UpdateDeviceState(
			resultContext.AssociatedId,
			null,
			new SyntheticDTO
			{
				LastConnectionCheckTime = DateTimeOffset.UtcNow
			});

		return Task.CompletedTask;
	}
}
