/*
 * Keeps one outgoing TLS connection from this cluster component to a remote orchestration server
 * and exchanges OrchestrationMessage requests and replies over it. ConnectAsync refreshes
 * certificates through ClusterOrchestrationConfiguration, builds a client through the
 * communication fabric and registers three callbacks. The connected callback sends Hello. The
 * received callback either completes a pending request or hands the message to OnMessage. Each
 * outgoing request waits in sentMessages under a fresh id until a reply with a matching
 * ResponseForId arrives or the wait times out. The semaphore serialises connect, disconnect and
 * the connection check, but sending does not take it.
 */
using Dratavo.Connect.Common.Certificate;
using System.Collections.Concurrent;
using System.Reflection;
using static Dratavo.Connect.Common.Extensions.SemaphoreSlimExtensions;
using System.Security.Cryptography.X509Certificates;
using CommCommon;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	//-------------------------------------------------------------------------------------------------------------------------------------

	public class ClusterOrchestrationClient
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Single-slot semaphore guarding the replacement of tcpClient, config and remoteInfo.
		/// ConnectAsync holds it across its awaits, so IsConnected and Disconnect wait until a
		/// connect attempt has finished.
		/// </summary>
		private readonly SemaphoreSlim syncObj           = new (1, 1);
		/// <summary>
		/// Pending requests keyed by message id. An entry exists only while SendMessageAsync waits,
		/// and ProcessMessageReceivedAsync completes it when a reply carries that id in
		/// ResponseForId.
		/// </summary>
		private readonly ConcurrentDictionary<uint, AwaitableEvent<OrchestrationMessage>> sentMessages = new();

		private readonly IClusterTcpCommunicationFabric    communicationFabric;
		private readonly ClusterComponentInfo              myInfo;
		private          ClusterComponentInfo              remoteInfo;
		private          ClusterOrchestrationConfiguration config;
		private          IClusterTcpClient                 tcpClient;
		/// <summary>
		/// Shared by requests and responses. Interlocked.Increment starts ids at 1 and keeps them
		/// distinct across concurrent senders and the receive callback.
		/// </summary>
		private          int                               messageIdCounter;

		public           bool                              IsConnected
		{
			get
			{
				using (syncObj.Lock())
				{
					// False before the first connect and after Disconnect, because
					// DisconnectInternal sets tcpClient to null.
					return tcpClient != null && tcpClient.Connected;
				}
			}
		}

		public event Func<Task>                                                                                            OnServerDisconnected;
		/// <summary>
		/// Used only for messages that do not answer a pending request. A non-null response is sent
		/// back with ResponseForId set to the incoming Id, and any action other than None is passed
		/// on to OnResponseAction.
		/// </summary>
		public event Func<OrchestrationMessage, Task<(OrchestrationMessage response, OrchestrationResponseAction action)>> OnMessage;
		public event Func<OrchestrationResponseAction, Task>                                                               OnResponseAction;

		//-------------------------------------------------------------------------------------------------------------------------------------

		public ClusterOrchestrationClient(IClusterTcpCommunicationFabric communicationFabric, ClusterComponentInfo myInfo)
		{
			this.communicationFabric = communicationFabric;
			this.myInfo              = myInfo;
		}

		/// <summary>
		/// Returns false when a certificate refresh throws, otherwise the result of
		/// tcpClient.Connect. Config and remoteInfo are stored before the attempt, so they stay
		/// replaced even when it fails.
		/// </summary>
		public async Task<bool> ConnectAsync(ClusterOrchestrationConfiguration config, ClusterComponentInfo remoteInfo)
		{
			Log.Debug("Try to connect to {RemoteInfoHost}, {RemoteInfoPort}", remoteInfo?.Host ?? "-", remoteInfo?.Port ?? 0);

			using (await syncObj.LockAsync().ConfigureAwait(false))
			{
				this.config = config;
				this.remoteInfo = remoteInfo;

				// Any previous connection is disposed first, so at most one tcpClient exists at a
				// time.
				if (tcpClient != null)
				    DisconnectInternal();

				X509Certificate2 clustRootCert;

				try
				{
					await this.config.UseLatestCertificatesAsync().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Failed to use latest certificate in db for new cluster connection");
					return false;
				}

				// The handler gets the cluster root below and supplies the validation callback,
				// built for remoteInfo.Host, that BuildClient receives.
				var certificateHandler = new CertificateHandler($"Client@{this.remoteInfo.Host}");

				try
				{
					// We need to refresh current certificates
					await this.config.UseLatestCertificatesAsync().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Failed to use latest certificate in db for new cluster connection");
					return false;
				}

				// Both values come from the refresh just done. When no root certificate exists,
				// UseLatestCertificatesAsync also sets ClientCertificate to null, and no CA is
				// added.
				X509Certificate2 certificate = this.config.ClientCertificate;
				clustRootCert = this.config.RootCertificate;
				if (clustRootCert != null)
					certificateHandler.AddCACertificate(clustRootCert);

				tcpClient = communicationFabric.BuildClient(this.remoteInfo.Host, this.remoteInfo.Port, certificate,
					myInfo.ComponentId, certificateHandler.VerifyCertificateSpecifyRemoteAddressCallback(this.remoteInfo.Host));
				// Connect sends Hello through ProcessServerConnected, routes incoming traffic
				// through ProcessMessageReceived and raises OnServerDisconnected through
				// ProcessServerDisconnected.
				var result = tcpClient.Connect(ProcessServerConnected, ProcessMessageReceived, ProcessServerDisconnected);

				Log.Debug("Connection result = {Result}", result);

				return result;
			}
		}

		public void Disconnect()
		{
			Log.Debug("Disconnect");

			using (syncObj.Lock())
			{
				DisconnectInternal();
			}
		}

		/// <summary>
		/// Callers must already hold syncObj. Setting tcpClient to null afterwards is what makes
		/// IsConnected report false.
		/// </summary>
		private void DisconnectInternal()
		{
			if (tcpClient != null)
			{
				tcpClient.Dispose();
				tcpClient = null;
			}
		}

		public async Task<OrchestrationMessage> SendPingAsync()
		{
			OrchestrationMessage message = new OrchestrationMessage
			{
				TypeId   = OrchestrationMessageTypeId.Ping,
				SenderId = myInfo.ComponentId
			};
			return await SendMessageAsync(message).ConfigureAwait(false);
		}

        /// <summary>
        /// Sends DbConnectionRecovered when isDbAvailable is true and DbConnectionLost otherwise.
        /// It still waits for a reply or the timeout before returning, and discards whatever comes
        /// back.
        /// </summary>
        public async Task NotifyBossDbConnectionStateChanged(bool isDbAvailable)
        {
            OrchestrationMessageTypeId messageType = isDbAvailable ? OrchestrationMessageTypeId.DbConnectionRecovered : OrchestrationMessageTypeId.DbConnectionLost;

            OrchestrationMessage message = new OrchestrationMessage
            {
                TypeId   = messageType,
                SenderId = myInfo.ComponentId
            };
            await SendMessageAsync(message).ConfigureAwait(false);
            return;     // No response by now
        }

		/// <summary>
		/// The awaiter is registered before sending, so a fast reply cannot arrive unmatched. The
		/// finally removes it even if sending throws, and a reply arriving after that finds no
		/// entry and goes to OnMessage. The wait uses config.ConnectTimeoutMSec, which is 10000 ms
		/// with the default configuration, and null is returned when it expired.
		/// </summary>
		private async Task<OrchestrationMessage> SendMessageAsync(OrchestrationMessage message)
		{
			var messageId = (uint)Interlocked.Increment(ref messageIdCounter);
			message.Id    = messageId;

			var awaiter = new AwaitableEvent<OrchestrationMessage>();

			sentMessages[messageId] = awaiter;
			OrchestrationMessage result;
			try
			{
				SendMessageAsClient(message);
				result = await awaiter.WaitResultAsync(config.ConnectTimeoutMSec).ConfigureAwait(false);
			}
			finally
			{
				sentMessages.TryRemove(messageId, out _);
			}

			return awaiter.IsExpired ? null : result;
		}

		private void SendMessageAsClient(OrchestrationMessage message)
		{
			Log.Debug("Sending {OrchestrationMessageName}: {S}", nameof(OrchestrationMessage), message.ToString());
			OrchestrationWrapped wrappedMessage = new OrchestrationWrapped();

			// The serialised message travels inside the wrapper's wrapped field, the same envelope
			// the server side sends.
			wrappedMessage.wrapped = OrchestrationMessage.Serialize(message);
			tcpClient.Send(wrappedMessage);
		}

		/// <summary>
		/// Hello is sent without an assigned id and without waiting, so no reply is tracked. The
		/// server registers this component under the SenderId it carries.
		/// </summary>
		private void ProcessServerConnected(object sender, EventArgs e)
		{
			try
			{
				Log.Debug("Server is connected, ipPort = {RemoteInfoHost}:{RemoteInfoPort}", remoteInfo.Host, remoteInfo.Port);

				// Send 'Hello' to server
				OrchestrationMessage helloMessage = new OrchestrationMessage
				{
					TypeId   = OrchestrationMessageTypeId.Hello,
					SenderId = myInfo.ComponentId
				};
				SendMessageAsClient(helloMessage);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to process 'server connected' message");
			}
		}

		/// <summary>
		/// This is async void because the fabric invokes it as an event handler. The catch keeps
		/// handler exceptions from escaping into that callback.
		/// </summary>
		private async void ProcessServerDisconnected(object sender, EventArgs e)
		{
			try
			{
				Log.Debug("Server is disconnected");
				if (OnServerDisconnected != null)
					await OnServerDisconnected().ConfigureAwait(false);
			}
			catch (Exception ex)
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
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to process a cluster message");
			}
		}

		private async Task ProcessMessageReceivedAsync(OrchestrationMessage message)
		{
			Log.Debug("Message received: {S}", message.ToString());

			// A message counts as a reply only when its ResponseForId matches a request that is
			// still pending. Anything else, including a reply after its timeout, is treated as a
			// new incoming message.
			if (message.ResponseForId != null && sentMessages.TryGetValue((uint)message.ResponseForId, out var awaiter))
			{
				awaiter.NotifyFinished(message);
			}
			else if (OnMessage != null)
			{
				(OrchestrationMessage response, OrchestrationResponseAction action) = await OnMessage(message).ConfigureAwait(false);
				if (response != null)
				{
					// Add info from original message into the response
					var responseId = (uint)Interlocked.Increment(ref messageIdCounter);
					response.Id = responseId;
					response.SenderId = myInfo.ComponentId;
					response.ResponseForId = message.Id;

					SendMessageAsClient(response);
				}

				if (action != OrchestrationResponseAction.None && OnResponseAction != null)
					await OnResponseAction(action).ConfigureAwait(false);
			}
		}
	}

	//-------------------------------------------------------------------------------------------------------------------------------------

	public class ClusterOrchestrationConfiguration
	{
		/// <summary>
		/// Supplies timing values and the current certificate set. The timing properties are
		/// virtual so a subclass can override them, and the certificates change only through
		/// UseLatestCertificatesAsync or a subclass.
		/// </summary>
		private readonly Certificate.IMsCertificateAccessorService certificateAccessorService;

        public virtual int ConnectTimeoutMSec               => 10000;       // 10 sec
        public virtual int MessageResponseTimeoutMSec       => 15000;       // 15 sec
        public virtual int BossFightTickPeriodMSec          => 5000;        // 5 sec
        public virtual int DelayForPreviousBossSec          => 30;          // 30 sec
        public virtual int DelayForPreferredPrioritySec     => 30;          // 30 sec
        public virtual int DefaultLogicTickPeriodMSec       => 60000;       // 1 min
        public virtual int InstanceInactivityIntervalSec    => 1 * 24 * 3600;// 24 hours
        public virtual int CertificateChangeMaintenanceSec  => 120;         // 2 min

        public virtual X509Certificate2 ServerCertificate { get; protected set; }
        public virtual X509Certificate2 RootCertificate   { get; protected set; }
        public virtual X509Certificate2 ClientCertificate { get; protected set; }

        public ClusterOrchestrationConfiguration(Certificate.IMsCertificateAccessorService certificateAccessorService)
        {
            this.certificateAccessorService = certificateAccessorService;
        }

        /// <summary>
        /// The root certificate is fetched first. If it is null, both other certificates are
        /// cleared. Otherwise the server/client pair is fetched by the root's thumbprint and this
        /// component's id, and the root is handed to logging and telemetry. Exceptions from the
        /// accessor propagate to the caller.
        /// </summary>
        public virtual async Task UseLatestCertificatesAsync()
        {
            // Update latest cert from db
            var caCert = await certificateAccessorService.FetchCaCertificate().ConfigureAwait(false);
            RootCertificate = caCert;

            // Cluster currently not configured ?
            if (RootCertificate == null)
            {
                ServerCertificate = null;
                ClientCertificate = null;
            }
            else
            {
                (X509Certificate2 newServer, X509Certificate2 newClient) = await certificateAccessorService.FetchClusterCertificates(RootCertificate.Thumbprint,
                        MSParameterInfo.ComponentId, X509KeyStorageFlags.DefaultKeySet)
                    .ConfigureAwait(false);

                ServerCertificate = newServer;
                ClientCertificate = newClient;
                Common.Logging.GlobalLogManager.SetLsClientRootCertificate(RootCertificate);
                Telemetry.TelemetryStaticHelper.SetOtelClientRootCertificate(RootCertificate);
            }
        }
	}
}
