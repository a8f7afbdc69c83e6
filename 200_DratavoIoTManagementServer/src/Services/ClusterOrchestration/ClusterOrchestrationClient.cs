/*
 * Keeps a client connection from this component to a remote cluster peer and exchanges
 * orchestration messages over it. ConnectAsync, under the semaphore, disposes any earlier client,
 * reloads certificates from the configuration, builds a TCP client through the fabric with a
 * certificate check bound to the remote host, and registers the connected, received and
 * disconnected callbacks. Each outgoing request takes an id from a shared counter and parks an
 * awaitable in sentMessages until a reply whose ResponseForId matches completes it. Other incoming
 * messages go to OnMessage; its reply is sent back tagged with the request id, and its action is
 * passed to OnResponseAction. ConnectAsync must run before any send, because it sets config and
 * tcpClient.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Extensions;
using Serilog;
using CommCommon = Dratavo.IoT.ProtocolDefinitions.Models.V30CommCommon;
using Dratavo.IoT.Common.Certificate;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

public class ClusterOrchestrationClient
{
	private readonly IClusterTcpCommunicationFabric communicationFabric;
	private readonly ClusterComponentInfo myInfo;

	private ClusterComponentInfo remoteInfo;
	private ClusterOrchestrationConfiguration config;

	private IClusterTcpClient tcpClient;
	/// <summary>
	/// Shared by requests and replies. Interlocked.Increment wraps from int.MaxValue to
	/// int.MinValue, and the uint cast turns that into 2147483648, so ids keep rising.
	/// </summary>
	private int messageIdCounter;

	public bool IsConnected
	{
		get
		{
			using(syncObj.Lock())
			{
				return tcpClient != null && tcpClient.Connected;
			}
		}
	}

	public event Func<Task> OnServerDisconnected;
	public event Func<OrchestrationMessage, Task<(OrchestrationMessage, OrchestrationResponseAction)>> OnMessage;
	public event Func<OrchestrationResponseAction, Task> OnResponseAction;

	/// <summary>
	/// Guards tcpClient, config and remoteInfo in ConnectAsync, Disconnect and IsConnected.
	/// </summary>
	private readonly SemaphoreSlim syncObj = new(1, 1);
	/// <summary>
	/// Pending requests keyed by message id. An entry exists only while SendMessageAsync is waiting
	/// for its reply.
	/// </summary>
	private readonly ConcurrentDictionary<uint, AwaitableEvent<OrchestrationMessage>> sentMessages = new();

	private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);

	public ClusterOrchestrationClient(IClusterTcpCommunicationFabric communicationFabric, ClusterComponentInfo myInfo)
	{
		this.communicationFabric = communicationFabric;
		this.myInfo = myInfo;
	}

	public async Task<bool> ConnectAsync(ClusterOrchestrationConfiguration config, ClusterComponentInfo remoteInfo)
	{
		Log.Debug("Try to connect to {RemoteInfoHost}, {RemoteInfoPort}", remoteInfo?.Host ?? "-", remoteInfo?.Port ?? 0);

		using(await syncObj.LockAsync().ConfigureAwait(false))
		{
			this.config = config;
			this.remoteInfo = remoteInfo;

			// Disconnect old tcpClient without state reset
			if(tcpClient != null)
			{
				DisconnectInternal();
			}

			// Update certificates so not need to call UseLatestCertificatesAsync later, only when certificate change actually
			try
			{
				await this.config.UseLatestCertificatesAsync().ConfigureAwait(false);
			}
			catch(Exception e)
			{
				Log.Error(e, "Failed to use latest certificate in db for new cluster connection");
				// By this point any earlier client is already disposed, so a certificate failure
				// leaves tcpClient null and IsConnected false.
				return false;
			}

			var certificate = this.config.ClientCertificate;
			var certificateHandler = new CertificateHandler($"Client@{this.remoteInfo.Host}");
			var rootCertificate = this.config.RootCertificate;
			// With no stored root certificate, the handler is given no CA certificate.
			if(rootCertificate != null)
			{
				certificateHandler.AddCACertificate(rootCertificate);
			}
			tcpClient = communicationFabric.BuildClient(
				this.remoteInfo.Host,
				this.remoteInfo.Port,
				certificate,
				myInfo.ComponentId,
				certificateHandler.VerifyCertificateSpecifyRemoteAddressCallback(this.remoteInfo.Host)
			);
			// The three handlers are registered here, and the boolean result is returned unchanged
			// to the caller.
			var connected = tcpClient.
							Connect(ProcessServerConnected, ProcessMessageReceived, ProcessServerDisconnected);

			Log.Debug("Connection result = {Result}", connected);
			return connected;
		}
	}

	public void Disconnect()
	{
		Log.Debug("Disconnect");

		using(syncObj.Lock())
		{
			DisconnectInternal();
		}
	}

	// Caller holds syncObj
	private void DisconnectInternal()
	{
		if(tcpClient != null)
		{
			// Setting the field to null makes IsConnected report false and makes a repeat call do
			// nothing.
			tcpClient.Dispose();
			tcpClient = null;
		}
	}


	public async Task<OrchestrationMessage> SendPingAsync()
	{
		var message = new OrchestrationMessage
		{
			TypeId = OrchestrationMessageTypeId.Ping,
			SenderId = myInfo.ComponentId
		};

		var response = await SendMessageAsync(message).ConfigureAwait(false);

		return response;
	}

	/// <summary>
	/// Maps the flag to one of two message types and ignores the reply. It completes once a reply
	/// arrives or the timeout passes.
	/// </summary>
	public async Task NotifyBossDbConnectionStateChanged(bool isDbAvailable)
	{
		var typeId = isDbAvailable ? OrchestrationMessageTypeId.DatabaseConnected : OrchestrationMessageTypeId.DatabaseDisconnected;

		var message = new OrchestrationMessage
		{
			TypeId = typeId,
			SenderId = myInfo.ComponentId
		};

		await SendMessageAsync(message).ConfigureAwait(false);
	}




	/// <returns>
	/// Server response, or null if no response arrived before the timeout.
	/// </returns>
	private async Task<OrchestrationMessage> SendMessageAsync(OrchestrationMessage message)
	{
		var id = (uint)Interlocked.Increment(ref messageIdCounter);
		message.Id = id;

		var awaiter = new AwaitableEvent<OrchestrationMessage>();
		// Registered before sending, so a reply that arrives quickly still finds its awaiter.
		sentMessages[id] = awaiter;

		OrchestrationMessage resp;

		try
		{
			SendMessageAsClient(message);

			// Waits up to ConnectTimeoutMSec, which is 10000 ms by default.
			resp = await awaiter.WaitResultAsync(config.ConnectTimeoutMSec).ConfigureAwait(false);
		}
		finally
		{
			// Runs on reply, timeout or a throwing send. A reply arriving after removal finds no
			// entry and takes the OnMessage branch.
			sentMessages.TryRemove(id, out _);
		}

		// After a timeout the caller gets null.
		return (awaiter.IsExpired) ? null : resp;
	}

	private void SendMessageAsClient(OrchestrationMessage message)
	{
		Log.Debug("Sending {OrchestrationMessageName}: {S}", nameof(OrchestrationMessage), message.ToString());

		var wrapped = new CommCommon.OrchestrationWrapped
		{
			wrapped = OrchestrationMessage.Serialize(message)
		};
		tcpClient.Send(wrapped);
	}


	private void ProcessServerConnected(object sender, EventArgs e)
	{
		try
		{
			Log.Debug("Server is connected, ipPort = {RemoteInfoHost}:{RemoteInfoPort}", remoteInfo.Host, remoteInfo.Port);

			var message = new OrchestrationMessage
			{
				TypeId = OrchestrationMessageTypeId.Hello,
				SenderId = myInfo.ComponentId
			};

			// Hello gets no id from the counter and no waiter, so nothing waits for a reply to it.
			SendMessageAsClient(message);
		}
		catch(Exception ex)
		{
			Log.Error(ex, "Failed to process 'server connected' message");
		}
	}

	/// <summary>
	/// Nothing awaits an async void handler, so every exception has to be caught and logged here.
	/// </summary>
	private async void ProcessServerDisconnected(object sender, EventArgs e)
	{
		try
		{
			Log.Debug("Server is disconnected");

			if(OnServerDisconnected != null)
			{
				await OnServerDisconnected().ConfigureAwait(false);
			}
		}
		catch(Exception ex)
		{
			Log.Error(ex, "Failed to process 'server disconnected' message");
		}
	}

	private async void ProcessMessageReceived(object sender, OrchestrationMessage message)
	{
		try
		{
			await ProcessMessageReceivedAsync(message).ConfigureAwait(false);
		}
		catch(Exception ex)
		{
			Log.Error(ex, "Failed to process a cluster message");
		}
	}

	private async Task ProcessMessageReceivedAsync(OrchestrationMessage message)
	{
		Log.Debug("Message received: {S}", message.ToString());

		// Message contains response to our request
		if(message.ResponseForId != null && sentMessages.TryGetValue(message.ResponseForId.Value, out var awaiter))
		{
			awaiter.NotifyFinished(message);
		}
		// Message sent to us or the orchestration instance
		else if(OnMessage != null)
		{
			// The handler returns an optional reply and an action. A null reply sends nothing, and
			// None raises nothing.
			var (response, responseAction) = await OnMessage(message).ConfigureAwait(false);

			if(response != null)
			{
				// The reply gets a fresh id, and ResponseForId is set to the request's id so the
				// peer can match it to its own pending request.
				var id = (uint)Interlocked.Increment(ref messageIdCounter);

				response.Id = id;
				response.SenderId = myInfo.ComponentId;
				response.ResponseForId = message.Id;

				SendMessageAsClient(response);
			}

			// The action is raised only after any reply has been handed to the client.
			if(responseAction != OrchestrationResponseAction.None)
			{
				if(OnResponseAction != null)
				{
					await OnResponseAction(responseAction).ConfigureAwait(false);
				}
			}
		}
	}
}
