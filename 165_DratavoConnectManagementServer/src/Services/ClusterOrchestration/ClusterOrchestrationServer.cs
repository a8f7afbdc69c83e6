/*
 * Runs the listening side of cluster orchestration: it accepts TLS connections from components,
 * records each one by the SenderId of its Hello message, and sends broadcasts whose replies are
 * collected per message id. StartAsync refreshes certificates, builds and starts the fabric server
 * and polls until it listens. StopAsync tears the server down and clears OnMessage. Each incoming
 * message first completes a matching broadcast or registers a Hello, and is then passed to
 * OnMessage, whose response goes back to the sender. The semaphore guards start, stop and the
 * health check, while clients and broadcasts are concurrent dictionaries used without it.
 */
using static Dratavo.Connect.Common.Extensions.SemaphoreSlimExtensions;
using Dratavo.Connect.Common.Certificate;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CommCommon;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

//-------------------------------------------------------------------------------------------------------------------------------------

public class ClusterOrchestrationServer
{
	private static readonly ILogger                           Log                 = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
	/// <summary>
	/// Together with the delay below, bounds the polling of IsListening after Start; the loop in
	/// StartAsync shows the resulting wait.
	/// </summary>
	private const           int                               ListeningTimeoutRetriesCount = 10;
	private const           int                               ListeningTryTimeoutMSec = 250;

	private readonly        ClusterComponentInfo               myInfo;
	private readonly        ClusterOrchestrationConfiguration  config;
	private readonly        IClusterTcpCommunicationFabric     communicationFabric;

	/// <summary>
	/// Keyed by the component id from Hello messages. The same id is passed to tcpServer.Send and
	/// Disconnect, and an entry is removed when the fabric reports that id disconnected or when
	/// DisconnectComponent removes it.
	/// </summary>
	private readonly        ConcurrentDictionary<string, ClientConnectionInfo> clients    = new();
	/// <summary>
	/// Open broadcasts keyed by their message id, present only while SendBroadcastAsync waits.
	/// Replies are matched by ResponseForId.
	/// </summary>
	private readonly        ConcurrentDictionary<uint, BroadcastRequest>       broadcasts = new();
	private readonly        SemaphoreSlim                     syncObj             = new (1, 1);
	private                 IClusterTcpServer                 tcpServer;
	private                 int                               messageIdCounter;

	/// <summary>
	/// Protected so subclasses can subscribe. StopInternal clears it when a server was running, so
	/// a handler passed to StartAsync must be passed again on each restart.
	/// </summary>
	protected event Func<OrchestrationMessage, Task<(OrchestrationMessage response, OrchestrationResponseAction action)>> OnMessage;
	public   event Func<OrchestrationResponseAction, Task> OnResponseAction;

	//-------------------------------------------------------------------------------------------------------------------------------------

	public ClusterOrchestrationServer(IClusterTcpCommunicationFabric communicationFabric, ClusterOrchestrationConfiguration config, ClusterComponentInfo myInfo)
	{
		this.communicationFabric = communicationFabric;
		this.config = config;
		this.myInfo = myInfo;
	}

	/// <summary>
	/// Stops any running server first and only then subscribes the handler, so a restart drops
	/// earlier handlers. An exception from the certificate refresh escapes to the caller before a
	/// new server is built.
	/// </summary>
	public async Task StartAsync(Func<OrchestrationMessage, Task<(OrchestrationMessage response, OrchestrationResponseAction action)>> messageReceivedHandler = null)
	{
		Log.Debug("Start");

		using (await syncObj.LockAsync().ConfigureAwait(false))
		{
			StopInternal();

			if (messageReceivedHandler != null)
				OnMessage += messageReceivedHandler;

			var certificateHandler = new CertificateHandler($"Server@{myInfo.Port}");

			// Refresh current certificates
			await config.UseLatestCertificatesAsync().ConfigureAwait(false);

			var clustRootCert = config.RootCertificate;
			if (clustRootCert != null)
				certificateHandler.AddCACertificate(clustRootCert);

			X509Certificate2 serverCert = config.ServerCertificate;

			tcpServer = communicationFabric.BuildServer(
				null, myInfo.Port, serverCert,
				certificateHandler.ValidateCertificateIgnoreRemoteAddress);
			tcpServer.Start(ProcessMessageReceived, ProcessClientDisconnected);

			// Wait for successful listening on the port or not enought retries
			// We have to check this, because server could not raise exception if listening on port is unavailable
			var listeningRetries = ListeningTimeoutRetriesCount;
			// The counter is checked after each delay and then decremented, so the loop breaks
			// once it reads -1. Starting at 10, that allows up to 12 delays of 250 ms, about 3 s.
			// A server that never listens is only logged and is not reported to the caller.
			while (!tcpServer.IsListening)
			{
				await Task.Delay(ListeningTryTimeoutMSec).ConfigureAwait(false);
				if (listeningRetries-- < 0)
					break;
			}
			if (tcpServer.IsListening)
				Log.Debug("Started");
			else
				Log.Error("Failed to start listening after {I} tries", ListeningTimeoutRetriesCount);
		}
	}

	public async Task StopAsync()
	{
		Log.Debug("Stop");

		using (await syncObj.LockAsync().ConfigureAwait(false))
		{
			StopInternal();
		}
	}

	private void StopInternal()
	{
		if (tcpServer != null)
		{
			// Clearing handlers here is why StartAsync adds its handler only after calling this.
			OnMessage = null;

			tcpServer.Stop();
			tcpServer = null;
		}
	}

	public bool IsServerHealthOk()
	{
		using (syncObj.Lock())
		{
			return tcpServer?.IsListening ?? false;
		}
	}

	/// <summary>
	/// True only after the component's Hello has arrived and until its disconnect. A transport
	/// connection without a Hello is not counted.
	/// </summary>
	public bool IsConnected(string componentId)
	{
		if (clients.TryGetValue(componentId, out _))
			return true;

		return false;
	}

	/// <summary>
	/// Disconnects cluster component by id.
	/// </summary>
	/// <param name="componentId">A component id to disconnect.</param>
	/// <returns>True in case of successfull disconnection.</returns>
	public bool DisconnectComponent(string componentId)
	{
		// The entry is removed before the fabric call, so even if Disconnect throws, the component
		// no longer counts as connected and true is returned.
		if (clients.TryRemove(componentId, out var connectionInfo))
		{
			try
			{
				tcpServer.Disconnect(connectionInfo.ComponentId);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to disconnect {ComponentId}", componentId);
			}
			return true;
		}

		return false;
	}

	public async Task<BroadcastResult> NotifyMaintenanceModeEnabledAsync(int periodSec, int timeoutMSec)
	{
		OrchestrationMessage message = new OrchestrationMessage
		{
			TypeId     = OrchestrationMessageTypeId.MaintenanceModeEnabled,
			SenderId   = myInfo.ComponentId,
			PeriodSec  = periodSec
		};
		return await SendBroadcastAsync(message, timeoutMSec).ConfigureAwait(false);
	}

	public async Task<BroadcastResult> NotifySimpleActivityRequestedAsync(OrchestrationMessageTypeId activityTypeId, int timeoutMSec)
	{
		OrchestrationMessage message = new OrchestrationMessage
		{
			TypeId   = activityTypeId,
			SenderId = myInfo.ComponentId
		};
		return await SendBroadcastAsync(message, timeoutMSec).ConfigureAwait(false);
	}

	public async Task<BroadcastResult> PingComponentsAsync(IEnumerable<string> componentIds, int timeoutMSec)
	{
		OrchestrationMessage message = new OrchestrationMessage
		{
			TypeId   = OrchestrationMessageTypeId.Ping,
			SenderId = myInfo.ComponentId
		};
		return await SendBroadcastAsync(message, timeoutMSec, componentIds).ConfigureAwait(false);
	}

	public async Task<BroadcastResult> BroadcastAppSettingConfigsAsync(int timeoutMSec, Dictionary<string, string> configs, bool validateOnly, bool acceptWithoutValidation)
	{
		OrchestrationMessage message = new OrchestrationMessage()
		{
			TypeId                  = validateOnly ? OrchestrationMessageTypeId.ValidateAppSettings : OrchestrationMessageTypeId.SyncAppSettings,
			AppSettingOverrides     = configs,
			AppSettingIgnoreErrors  = acceptWithoutValidation,
		};

		return await SendBroadcastAsync(message, timeoutMSec).ConfigureAwait(false);
	}

	private async Task<BroadcastResult> SendBroadcastAsync(OrchestrationMessage message, int timeoutMSec, IEnumerable<string> componentIds = null)
	{
		// Without explicit ids, every currently registered component is targeted. An empty target
		// list returns at once with expired set to false, no responses and no client ids.
		var clientIds = componentIds ?? clients.Keys.ToList();
		if (!clientIds.Any())
		{
			Log.Debug("Send broadcast, but no recipients");
			return new BroadcastResult(false, new (), Array.Empty<string>());
		}

		Log.Debug("Send broadcast...");

		var requests    = new BroadcastRequest(clientIds);
		// The id is assigned and the request registered before any send, so an early reply finds
		// it. The same message instance goes to every recipient.
		var messageId   = (uint) Interlocked.Increment(ref messageIdCounter);

		broadcasts.TryAdd(messageId, requests);
		message.Id = messageId;

		foreach (var id in clientIds)
		{
			if (clients.TryGetValue(id, out var connection))
			{
				try
				{
					SendMessageAsServer(connection.ComponentId, message);
					continue;
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error sending message to cluster clients");
				}
			}
			// Reached when the id is not registered or the send threw. The continue above skips
			// this line for successful sends, so explicit ids that are not connected count as
			// failed.
			requests.RegisterFailedRequest();
		}
		// Waits up to timeoutMSec. Whether the wait ended by completion or by timeout is reported
		// through IsExpired in the result.
		await requests.AwaitableEvent.WaitAsync(timeoutMSec).ConfigureAwait(false);

		Log.Debug("Send broadcast result: {S}", requests.ToString());

		broadcasts.TryRemove(messageId, out _);

		return new BroadcastResult(requests.AwaitableEvent.IsExpired, requests.Responses, requests.ClientIds);
	}

	private async void ProcessMessageReceived(object sender, OrchestrationMessage message)
	{
		try
		{
			await ProcessMessageReceivedAsync(message);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error processing received message by cluster server");
		}
	}

	private async Task ProcessMessageReceivedAsync(OrchestrationMessage message)
	{
		Log.Debug("Message received: {S}", message.ToString());

		// Broadcast replies are matched by ResponseForId. A Hello with a non-empty sender id
		// registers that component again, overwriting any earlier entry.
		if (message.ResponseForId.HasValue && broadcasts.TryGetValue(message.ResponseForId.Value, out var request))
		{
			request.RegisterResponse(message);
		}
		else
		{
			if (message.TypeId == OrchestrationMessageTypeId.Hello && !string.IsNullOrEmpty(message.SenderId))
			{
				// Client is connected
				clients[message.SenderId] = new ClientConnectionInfo { ComponentId = message.SenderId };
			}
		}

		// Unlike the client, every message reaches OnMessage here, including broadcast replies and
		// Hello.
		if (OnMessage != null)
		{
			(OrchestrationMessage response, OrchestrationResponseAction action) = await OnMessage(message).ConfigureAwait(false);
			if (response != null)
			{
				// Add info from original message into the response
				response.ResponseForId = message.Id;
				response.SenderId      = myInfo.ComponentId;

				SendMessageAsServer(message.SenderId, response);
			}

			if (action != OrchestrationResponseAction.None && OnResponseAction != null)
				await OnResponseAction(action).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Handles disconnection event of a cluster component.
	/// </summary>
	/// <param name="sender">The object that has sent event.</param>
	/// <param name="disconnectionEventArgs">The event object.</param>
	private void ProcessClientDisconnected(object sender, ClientDisconnectedEventArgs disconnectionEventArgs)
	{
		Log.Debug("Client is disconnected: {ConnectionRemoteEndPointAsString} Guid: {ClientId}",
			disconnectionEventArgs.connection.RemoteEndPointAsString, disconnectionEventArgs.clientId);

		// Removes the entries whose ComponentId equals the fabric's client id, working from a
		// snapshot taken before removal.
		foreach (var cluster in clients.Values.Where(x => x.ComponentId == disconnectionEventArgs.clientId).ToList())
			clients.TryRemove(cluster.ComponentId, out _);
	}

	private void SendMessageAsServer(string clientId, OrchestrationMessage message)
	{
		Log.Debug("Sending {OrchestrationMessageName} to {ClientId}: {S}", nameof(OrchestrationMessage), clientId, message.ToString());
		OrchestrationWrapped wrappedMessage = new OrchestrationWrapped();

		wrappedMessage.wrapped = OrchestrationMessage.Serialize(message);
		// Addressed by component id and called both for broadcasts and for replies, outside
		// syncObj.
		tcpServer.Send(clientId, wrappedMessage);
	}
}
