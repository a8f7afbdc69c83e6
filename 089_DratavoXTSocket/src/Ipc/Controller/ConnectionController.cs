/*
 * Wraps a client connection to one producer program. ConnectServiceAsync hooks the client's
 * connection and message events, connects, and checks the connect acknowledgement. After that,
 * GetIRequest exposes the client for requests, and incoming events are forwarded to the response
 * manager under the stored program id. Reset detaches the events, tells the response manager about
 * the disconnect, and clears its listener and the program id; it runs on a refused connect, a
 * disconnect event or DisconnectService.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Error.Authentication;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using System.Diagnostics;

namespace Dratavo.XTSocket.Ipc.Controller
{
    internal class ConnectionController : IConnection
    {
        private readonly ILogger<ConnectionController> logger;

        private IClient concreteClient;

        private IResponse responseManager;

        /// <summary>
        /// Null until a connect succeeds and again after Reset, so GetIRequest returns null while
        /// not connected.
        /// </summary>
        private IRequest.IRequestClient communicator;

        private string progId;

        private readonly object stateLock;

        public ConnectionController(IClient client, IResponse responseManager, ILogger<ConnectionController> logger = null)
        {
            concreteClient = client;
            this.responseManager = responseManager;
            this.logger = logger ?? NullLogger<ConnectionController>.Instance;
            progId = "";
            stateLock = new object();
        }

        public async Task<bool> ConnectServiceAsync(string programId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Handlers are attached before connecting so connection events raised during
            // ConnectAsync reach OnConnectionEvent; a refused connect detaches them again through
            // Reset.
            concreteClient.ConnectionEvent += OnConnectionEvent;
            concreteClient.EventReceived += OnEventReceived;
            progId = programId;
            if (!await concreteClient.ConnectAsync(programId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                Reset();
                return false;
            }
            communicator = concreteClient;
            // Only status 1 in the acknowledgement counts as success; a null reply, or a non-1
            // status without an error, returns false without disconnecting.
            XTSResponse connectAckResponse = await concreteClient.ConnectAck(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return IsConnectionSuccessful(connectAckResponse);
        }

        public IRequest.IRequestClient GetIRequest()
        {
            return communicator;
        }

        public void SetListener(XTSockListener listener)
        {
            responseManager.SetListener(listener);
        }

        public ProcessData GetProducerProcessData()
        {
            return concreteClient.GetServerProcessData();
        }

        public void DisconnectService()
        {
            Reset();
            concreteClient.Disconnect();
        }

        private void OnConnectionEvent(object sender, ConnectionData connectionData)
        {
            logger.LogDebug("OnConnectionEvent {isConnected}", connectionData.isConnected);
            if (!connectionData.isConnected)
            {
                Reset();
            }
        }

        private void OnEventReceived(object sender, MessageEvent messageEvent)
        {
            responseManager.OnEvent(progId, messageEvent.xtsResponse);
        }

        private bool IsConnectionSuccessful(XTSResponse connectAckResponse)
        {
            if (connectAckResponse != null)
            {
                if (connectAckResponse.status == 1)
                {
                    return true;
                }
                if (connectAckResponse.error != null)
                {
                    HandleConnectAckError(connectAckResponse.error);
                }
            }
            return false;
        }

        private void HandleConnectAckError(Common.Error.XTSException exception)
        {
            // Logged before DisconnectService because Reset clears progId to an empty string.
            logger.LogWarning(exception, "Connecting to {ProgrId} failed with error", progId);
            DisconnectService();
            // For this one status code the failure is raised as SignatureMismatchException
            // carrying the current process name; other errors only log and disconnect, leaving the
            // caller with false.
            if (exception.Status == 133121)
            {
                throw new SignatureMismatchException(Process.GetCurrentProcess().ProcessName, (Common.Error.XTSStatus)133121L);
            }
        }

        private void Reset()
        {
            // The lock covers clearing the communicator and program id, since Reset can run from
            // the client's connection event as well as from the caller.
            lock (stateLock)
            {
                communicator = null;
                concreteClient.ConnectionEvent -= OnConnectionEvent;
                concreteClient.EventReceived -= OnEventReceived;
                responseManager.OnDisconnected(progId);
                responseManager.SetListener(null);
                progId = "";
            }
        }
    }
}
