/*
 * Runs push firmware updates per device and handles webhook callbacks, server connection events
 * and agent presence registrations, and keeps the HTTP connection slot. A firmware update reserves
 * the device in FwUpdateChecker, is acknowledged at once, and then runs a state machine on a
 * background task. That task downloads the file, sends it to the device and reboots it, then hands
 * off to firmware version polling. FwUpdateChecker is the shared state: every failure path on the
 * firmware side removes the device so a later request can start. Unregistration removes the
 * webhook subscriptions stored in the removed settings and sends any unsubscribe requests to the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Stacks.Rest.Webhook;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.Connect.Protocols.Utilities.Messages;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;
using Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;

namespace Dratavo.Connect.Protocols.Stacks.Rest
{
	public partial class RestMessageHandler : BaseMessageHandler<RestAPI, ReqRespDefinition>, IMessageHandler<WebhookAsyncResponseData>, IMessageHandler<PresenceRegistrationMsg>, IPicMessagesSender
	{
		/// <summary>
		/// The caller gets only a start acknowledgement or an error; the update's final outcome
		/// reaches the server later, as a failure alert or as the state machine's data.
		/// </summary>
		private async Task ProcessPushFirmwareUpdateAsync(InputNG msg, RestSettings settings, RestAPI apiDefinitions, ReqRespDefinition messageDefinition)
		{
			// False means the device already has a pending update; nothing was reserved then, so
			// the early return must not remove the device.
			var firmwareUpdateState = FwUpdateChecker.TryAddDeviceToPendingUpdate(msg.DeviceId, msg.DeviceType, apiDefinitions.Id, messageDefinition, settings);

			if (!firmwareUpdateState)
			{
				var resp = Error("Another firmware update for this device is in progress.");
				await SendDeviceActionResponseAsync(resp, msg);
				return;
			}

			// Any exception before the acknowledgement releases the reservation taken above, so
			// the device is not left blocked.
			try
			{
				// The long running response definition is what the state machine is built from;
				// without it no machine can be created.
				if (messageDefinition.Response?.LongRunningResponse == null)
				{
					throw new InvalidOperationException($"Cannot start because Long Running Response is not defined for '{messageDefinition.Name}'");
				}

				// Checked here so bad file input gets a synchronous error response instead of
				// failing inside the background task; DownloadFirmware reads the same input again.
				ValidateFileStoreInput(msg, "File");

				async Task start()
				{
					var firmwareStateMachine = new StateMachine<FirmwareState, FirmwareCommand, InputNG>(FirmwareUpdateTransitions, messageDefinition.Response.LongRunningResponse, FirmwareState.Ready);

					// When attaching fails, this is only logged; the loop is not started.
					if (FwUpdateChecker.TrySetStateMachine(msg.DeviceId, firmwareStateMachine))
					{
						await StartFirmwareUpdateStateMachineAsync(firmwareStateMachine, msg, settings, apiDefinitions, messageDefinition);
					}
					else
					{
						Log.Error($"Cannot set firmware update state machine for device {msg.DeviceId}");
					}
				}

				// The task is not awaited, so the acknowledgement goes out at once, and exceptions
				// raised inside start are not caught by the catch below.
				Task.Run(start);

				var ackResp = Success("Firmware download started");
				await SendDeviceActionResponseAsync(ackResp, msg);
			}
			catch (Exception ex)
			{
				FwUpdateChecker.RemoveDeviceFromPendingUpdate(msg.DeviceId);
				var resp = Error("Exception when handling device action", ex);
				await SendDeviceActionResponseAsync(resp, msg);
			}
		}

		/// <summary>
		/// Fires Start, then handles whatever state the machine is in, once per iteration, while
		/// the handler returns true, up to 10 iterations. If three handled states return true, true
		/// and false, the loop ends after three calls with keepMoving false.
		/// </summary>
		private async Task StartFirmwareUpdateStateMachineAsync(StateMachine<FirmwareState, FirmwareCommand, InputNG> st, InputNG msg, RestSettings settings, RestAPI apiDefinitions, ReqRespDefinition messageDefinition)
		{
			st.MoveNext(FirmwareCommand.Start);

			// The same parser inputs go to every request the states send.
			var objList = new List<BaseParserObject> { msg, settings };
			var keepMoving = true;

			var transitionCount = 0;
			while (transitionCount < 10 && keepMoving)
			{
				transitionCount++;

				keepMoving = await HandleStateTransitionAsync(st, apiDefinitions, messageDefinition, settings, msg, objList);
			}

			// Still true only when the tenth call asked to continue, so the cap ended the loop
			// rather than a state.
			if (keepMoving)
			{
				var errorMsg = $"Processing for '{messageDefinition.RequestProcessing}' reaches max 10 transitions. It maybe in a loop and will be terminated.";
				Log.Error(errorMsg);

				// A failure alert from the machine's template goes to the server and the
				// reservation is released.
				var result = ResultAlert(st.AlertTemplate, false, errorMsg);
				result.AssignMissingPropertiesFromIncomingMessage(msg);

				SendToServerConnectionHandler(result, this);
				FwUpdateChecker.RemoveDeviceFromPendingUpdate(msg.DeviceId);
			}
		}

		/// <summary>
		/// True asks the caller's loop to continue. False means the run ended, handed off to
		/// polling, or failed; every exception becomes a failure alert and releases the
		/// reservation.
		/// </summary>
		private async Task<bool> HandleStateTransitionAsync(StateMachine<FirmwareState, FirmwareCommand, InputNG> st, RestAPI apiDef, ReqRespDefinition msgDef, RestSettings settings, InputNG msg, List<BaseParserObject> objList)
		{
			try
			{
				switch (st.CurrentState)
				{
					case FirmwareState.DownloadFirmware:
					{
						var (fileUrl, fileName) = ValidateFileStoreInput(msg, "File");

						// The firmware bytes are then sent as the payload of the message
						// definition's own request.
						var firmwareData = await RestStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileName);
						if (firmwareData == null)
						{
							throw new FileNotFoundException($"Failed to get {fileUrl} from FileStore");
						}

						var fwUpdateResult = await HttpConnection.ExecuteRequestAsync(apiDef, settings, msgDef, objList, firmwareData);
						HandleAsynchronousExecutionResult(fwUpdateResult, msgDef);
						return true;
					}
					case FirmwareState.ApplyFirmware:
					{
						// Applying firmware means issuing the API's reboot request; an API without
						// one fails the update.
						if (!apiDef.TryGetMessageDef(RequestProcessingFlag.Reboot, out var rebootDef))
						{
							throw new Exception("Failed to apply firmware because reboot definition not found");
						}

						var rebootResult = await HttpConnection.ExecuteRequestAsync(apiDef, settings, rebootDef, objList);
						HandleAsynchronousExecutionResult(rebootResult, rebootDef);
						return true;
					}
					case FirmwareState.WaitFirmwareEvent:
					{
						// With a delay of 30, the first version check is scheduled at now plus 30
						// seconds.
						var delay = RestStateObject.Instance.FirmwareUpdateSettings.UpdateDelayCheckSeconds;
						Log.Debug($"Waiting {delay}s before checking firmware...");

						var now = DateTimeOffset.UtcNow;
						TimeSpan timeToWait = TimeSpan.FromSeconds(delay);
						// Further progress comes from FwUpdateChecker polling, so the loop stops
						// here and the reservation stays in place.
						FwUpdateChecker.StartPollingDeviceFwVersion(msg.DeviceId, null, null, now + timeToWait);

						return false;
					}
					case FirmwareState.Exit:
					{
						// With no data, Exit ends the run without sending anything.
						if (st.Data != null)
						{
							st.Data.AssignMissingPropertiesFromIncomingMessage(msg);
							SendToServerConnectionHandler(st.Data, this);
						}
						return false;
					}
					default:
					{
						// Any state without a case, including Ready, lands here and turns into a
						// failure alert through the catch below.
						throw new NotImplementedException($"Handler for state {st.CurrentState} is not implemented");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception when processing state transition", ex);

				FwUpdateChecker.RemoveDeviceFromPendingUpdate(msg.DeviceId);

				var result = ResultAlert(st.AlertTemplate, false, ex.Message);
				result.AssignMissingPropertiesFromIncomingMessage(msg);

				// Unlike the other paths, this one sends through
				// SendResponseToServerConnectionHandler and passes the incoming message.
				SendResponseToServerConnectionHandler(result, msg, this);
				return false;
			}
		}

		/// <summary>
		/// The device reports the outcome of an asynchronous request later, in an alert; a request that
		/// already failed here ends the run through the caller's exception handling.
		/// </summary>
		private static void HandleAsynchronousExecutionResult(TResult result, ReqRespDefinition msgDef)
		{
			// A null result counts as failure too; its message then shows an empty result text.
			if (result == null || result.IsError)
			{
				throw new Exception($"Request '{msgDef.Name}' failed: {result?.Result}");
			}
		}

		/// <summary>
		/// Matches a webhook callback to its stored request by RequestId. The stored info is
		/// removed, so a second callback with the same ID finds nothing.
		/// </summary>
		public async Task<bool> HandleMessageAsync(WebhookAsyncResponseData data, IListenerManager sender)
		{
			var isExpired = MessageExpirationHandler.DisposeInfoAndCheckIfExpired(data.RequestId, out var expirationInfo);

			// For an unknown or already handled ID nothing is sent, but true is still returned.
			if (expirationInfo == null)
			{
				Log.Warn($"No ongoing asynchronous request with ID {data.RequestId} found");
				return true;
			}

			// Only bulk action info carries the connection, device and API identifiers needed to
			// route the reply.
			if (expirationInfo is not RestBulkActionRequestExpirationInfo requestInfo)
			{
				Log.Error($"Invalid expiration info for asynchronous request with ID {data.RequestId}");
				return true;
			}

			var metrics = new PAtoMSMessageMetrics();
			metrics.SignalResponseOrAlertMessageProcessingStart();

			InputNG response;
			// Once the request has expired, a timeout error is sent even though a body arrived,
			// and it counts as a transaction timeout.
			if (isExpired)
			{
				response = Error($"Asynchronous request with ID {data.RequestId} timed out", true);
				StatisticsService.Instance.SignalTransactionTimeout();
			}
			else
			{
				Log.Info($"Received asynchronous response for request with ID {data.RequestId} of length {data.Json.Length}");

				var settings = RestStateObject.Instance.GetSettings(requestInfo.ApiId, requestInfo.ApiInstanceId);
				if (settings == null)
				{
					response = Error("Unable to find settings for API ID " + requestInfo.ApiId + " and API instance ID " + requestInfo.ApiInstanceId, true);
				}
				else
				{
					var parserInputs = new List<BaseParserObject> { settings };
					var responseState = RestDataParser.Parse(data.Json, requestInfo.MessageDefinition, parserInputs, out var discoveredDevices);

					// The status event combines whether parsing succeeded and whether the device
					// is still connected.
					var statusEvent = CalculateConnectionStatusEvent(!responseState.IsError, !responseState.IsDeviceDisconnected, false, false);

					if (responseState.IsDeviceDisconnected == true)
					{
						SendDisconnectedMessage(requestInfo.Connection, requestInfo.DeviceId, requestInfo.DeviceType, requestInfo.ApiId, requestInfo.ApiInstanceId, statusEvent, responseState.Result);
					}

					if (responseState.IsError)
					{
						response = Error(responseState.ErrorMsg, false);
					}
					else if (requestInfo.MessageDefinition.SuccessResponseMessageId == "Success")
					{
						response = Success(responseState.Result?.ToString(), statusEvent);
					}
					else
					{
						response = new InputNG(requestInfo.MessageDefinition.SuccessResponseMessageId, statusEvent) { Resource = responseState.Result };
					}
				}
			}

			// Fills the reply from the stored request, so it routes back to the device and request
			// that started it.
			response.AssignMissingProperties(requestInfo.Connection, data.RequestId, requestInfo.DeviceId, requestInfo.DeviceType, requestInfo.ApiId, requestInfo.ApiInstanceId);
			// Hands over the stopwatch started above, so the reply carries its processing time.
			metrics.TransferStopwatchTo(response.PAtoMSMessageMetrics);
			SendToServerConnectionHandler(response, this);
			return true;
		}

		public override Task<bool> HandleMessageAsync(ServerConnectionEvent data, IListenerManager sender)
		{
			// A null helper skips the notice; base handling runs for every event type.
			if (data.EventType == ServerConnectionEventType.Ack)
			{
				RestStateObject.Instance.NewDeviceHelper?.OnAckReceived(data.AckId);
			}
			else if (data.EventType == ServerConnectionEventType.ActiveTeConnectionStatusChanged)
			{
				RestStateObject.Instance.NewDeviceHelper?.OnTransactionEngineConnectionChange();
				// A transaction engine connection change also cancels downloads of files from
				// devices.
				fileFromDeviceDownloader.CancelDownloads();
			}

			return base.HandleMessageAsync(data, sender);
		}

		public async Task<bool> HandleMessageAsync(PresenceRegistrationMsg data, IListenerManager sender)
		{
			try
			{
				var agentUrl = data.AgentRegistration.PicAgentUrl.Contains(':') ? data.AgentRegistration.PicAgentUrl : $"{data.AgentRegistration.PicAgentUrl}:8043";
				var apiDefs = data.ApiDefs;

				// The agent is identified by its serial number, stored in AuxiliaryString1 among
				// this API's settings; found settings keep their existing address.
				var existingSettings = RestStateObject.Instance.FindSettingsForApi(apiDefs.Id, x => x.AuxiliaryString1 == data.AgentRegistration.SerialNumber);
				if (existingSettings != null)
				{
					if (data.AgentRegistration.Login != existingSettings.ApiKey || data.AgentRegistration.Password != existingSettings.ApiSecret)
					{
						Log.Debug($"Re-registering agent {existingSettings.ApiIpAddress} with new credentials");
						existingSettings.ApiKey = data.AgentRegistration.Login;
						existingSettings.ApiSecret = data.AgentRegistration.Password;
					}
					else
					{
						Log.Debug($"Agent already registered {existingSettings.ApiIpAddress}. Forcing WHR re-subscription.");
					}
				}

				// New settings are built only when none were found; their address is the agent
				// URL, which also keys them below.
				var settings = existingSettings ?? new RestSettings
				{
					ApiIpAddress = agentUrl,
					ApiKey = data.AgentRegistration.Login,
					ApiSecret = data.AgentRegistration.Password,
					AuxiliaryString1 = data.AgentRegistration.SerialNumber
				};

				// Validation comes before storing, so an exception here leaves nothing stored and
				// returns false.
				await FinalizeValidatingRegistrationAsync(apiDefs, data.DiscoverDef, settings);

				RestStateObject.Instance.AddOrUpdateSettings(apiDefs.Id, settings.ApiIpAddress, settings);
				RestStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(apiDefs.Id, settings.ApiIpAddress, apiDefs.RateLimitingOptions);
				SendApiRegisteredMessageToTE(apiDefs.Id, settings.ApiIpAddress, settings);

				// Device discovery runs only when the API defines a discover request.
				if (apiDefs.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDef))
				{
					var discoverMsg = new InputNG(discoverDef.Name) { ApiId = apiDefs.Id, ApiInstanceId = settings.ApiIpAddress };
					await ProcessDiscoverDevicesMsgAsync(discoverMsg, discoverDef, apiDefs);
				}

				return true;
			}
			catch (Exception ex)
			{
				Log.Error($"Exception processing presence message from {data.AgentRegistration.PicAgentUrl}", ex);
				return false;
			}
		}

		public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
		{
			if (type == ConnectionType.Http)
			{
				// The HTTP connection is held here rather than in the base handler, and the
				// periodic job is told about it.
				HttpConnection = (RestHttpConnection)connection;
				PicPeriodicJob.SetConnectionPresent();
				return;
			}

			base.AddConnection(connection, type);
		}

		public void AddCertificateDeployOrchestartor(CustomCertificateDeployOrchestrator certificateDeployOrchestrator)
		{
			CustomCertificateDeployOrchestrator = certificateDeployOrchestrator;
			// Completion of a certificate deployment is routed to OnCertDeployCompleted.
			CustomCertificateDeployOrchestrator.OnCompleted += OnCertDeployCompleted;
		}

		public override IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
		{
			if (type == ConnectionType.Http)
			{
				return HttpConnection;
			}

			return base.GetConnection(type);
		}

		public override void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
		{
			if (type == ConnectionType.Http)
			{
				HttpConnection = null;
				PicPeriodicJob.RemoveConnection();
				return;
			}

			base.RemoveConnection(type);
		}

		/// <summary>
		/// Removes the webhook subscriptions this component recorded in the removed settings, and
		/// sends any unsubscribe requests.
		/// </summary>
		protected override async Task FinalizeUnregistrationAsync(InputNG msg, RestAPI apiDefinitions, SettingsNG removedSettings)
		{
			var restSettings = (RestSettings)removedSettings;

			// With nothing recorded for this component, there is nothing to remove.
			if (!restSettings.WhrSubscriberInfo.TryGetValue(RestStateObject.Instance.ComponentId, out var subscribers) || subscribers.IsNullOrEmpty())
			{
				Log.Info($"No subscribers for component={RestStateObject.Instance.ComponentId} api={msg.ApiId} ip={restSettings.ApiIpAddress}.");
				return;
			}

			// Left null when there are no unsubscribe definitions; the inner loop then never runs,
			// so null is never passed on.
			List<BaseParserObject> parserInputs = null;
			var unsubscribeDefs = apiDefinitions.GetAllMessageDefs(RequestProcessingFlag.Unsubscribe);
			if (unsubscribeDefs.Count > 0)
			{
				InputNGExtensionsREST.PreventPayloadAndHeaderCaching(msg);
				parserInputs = new List<BaseParserObject> { msg, restSettings };
			}
			else
			{
				Log.Info($"Unsubscribe definition missing; will only unregister Webhook. api={msg.ApiId} ip={restSettings.ApiIpAddress}.");
			}

			// Each subscriber's webhook is unregistered locally first, then every unsubscribe
			// definition is sent; two subscribers and three definitions give two unregistrations
			// and six requests.
			foreach (var subscriber in subscribers)
			{
				WhrHandler.Unsubscribe(subscriber.SubscriberId);

				foreach (var unsubscribeDef in unsubscribeDefs)
				{
					await SendUnsubscribeToDevicesAsync(msg, subscriber.SubscriberId, apiDefinitions, restSettings, unsubscribeDef, parserInputs);
				}
			}
		}
	}
}
