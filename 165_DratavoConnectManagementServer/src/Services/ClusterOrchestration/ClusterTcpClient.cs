/*
 * Wraps a CommCommon.ConnectClient so cluster code can talk to a peer server using
 * OrchestrationMessage values. The constructor builds the underlying client and registers the
 * OrchestrationWrapped type with MessageFactory. Connect must then be called: it stores the three
 * caller callbacks, hooks the connect and disconnect events, registers the wrapped-message
 * processor on the global factory and starts the client. Incoming wrapped payloads are
 * deserialized and forwarded to the message callback, while Send hands outgoing messages straight
 * to the underlying client. Dispose unhooks the connection events and stops the client, logging a
 * failure instead of throwing it.
 */
using Serilog;
using Dratavo.Comm.Protocol;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class ClusterTcpClient : IClusterTcpClient
    {
        #region Private Fields

        private readonly CommCommon.ConnectClient commClient;

        private EventHandler serverConnected;
        private EventHandler serverDisconnected;
        private EventHandler<OrchestrationMessage> messageReceived;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Fields

        #region Public Properties

        public bool Connected
        {
            get
            {
                // Reads the live state of the underlying client on every access, so it can differ
                // from what Connect returned.
                return commClient.IsConnected();
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public ClusterTcpClient(string ip, int port, X509Certificate2 certificate, string componentId, RemoteCertificateValidationCallback certval)
        {
            commClient = new CommCommon.ConnectClient(certificate, ip, port, componentId, certval);
            MessageFactory.Register(typeof(CommCommon.OrchestrationWrapped));
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns false only when Start throws. Otherwise it blocks the calling thread for five
        /// seconds and returns true whether or not a connection exists by then; the serverConnected
        /// callback is what signals an actual connection.
        /// </summary>
        public bool Connect(EventHandler serverConnected, EventHandler<OrchestrationMessage> messageReceived, EventHandler serverDisconnected)
        {
            // The callbacks are stored before the events are hooked and the client is started, so
            // an event raised during Start already finds them set.
            this.serverConnected = serverConnected;
            this.serverDisconnected = serverDisconnected;
            this.messageReceived = messageReceived;

            commClient.OnConnectedToServer += CommClient_OnConnectedToServer;
            commClient.OnDisconnectedFromServer += CommClient_OnDisconnectedFromServer;

            MessageProcessorFactory.GlobalInstance.Register<CommCommon.OrchestrationWrapped>(OnMessageReceived, true);

            try
            {
                commClient.Start();
                System.Threading.Thread.Sleep(5000);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error starting Comm client");
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            commClient.OnConnectedToServer -= CommClient_OnConnectedToServer;
            commClient.OnDisconnectedFromServer -= CommClient_OnDisconnectedFromServer;

            try
            {
                commClient.Stop();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error stopping Comm client");
            }
        }

        public void Send(Message message)
        {
            commClient.Send(message);
        }

        #endregion Public Methods

        #region Private Methods

        private void CommClient_OnConnectedToServer(string hostport, ICommConnection connection)
        {
            // Both arguments are null, so the callback learns that a connection happened but not
            // which host or connection it was.
            serverConnected?.Invoke(null, null);            
        }

        private void CommClient_OnDisconnectedFromServer(string hostport, string endpoint)
        {
            serverDisconnected?.Invoke(null, null);                      
        }

        /// <summary>
        /// Always reports the message as handled once it has been forwarded; an exception from
        /// Deserialize propagates out of this processor.
        /// </summary>
        private bool OnMessageReceived(CommCommon.OrchestrationWrapped message)
        {
            var omsg = OrchestrationMessage.Deserialize(message.wrapped);

            messageReceived?.Invoke(null, omsg);

            return true;
        }

        #endregion Private Methods
    }
}
