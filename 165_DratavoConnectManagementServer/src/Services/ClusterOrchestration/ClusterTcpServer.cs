/*
 * Wraps a CommCommon.ConnectServer so the cluster can accept peer connections and exchange
 * OrchestrationMessage payloads with them. The constructor builds the listener from the port,
 * certificate and validation callback, and registers OrchestrationWrapped with MessageFactory.
 * Start stores the caller's callbacks, hooks client disconnects, registers the message processor
 * on the global factory and starts listening. Each received message is deserialized; a Hello
 * message also binds its sender id to its connection before the message is forwarded. Send and
 * Disconnect address a client by its string key, and Stop unhooks, stops and disposes the server.
 */
using Serilog;
using Dratavo.Comm.Protocol;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class ClusterTcpServer : IClusterTcpServer
    {
        #region Private Fields

        private readonly CommCommon.ConnectServer commServer;
        private EventHandler<CommCommon.ClientDisconnectedEventArgs> clientDisconnected;
        private EventHandler<OrchestrationMessage> messageReceived;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Fields

        /// <summary>
        /// Reports false rather than throwing when commServer is null.
        /// </summary>
        public bool IsListening { get { return commServer?.IsListening ?? false; } }

        #region Public Constructors

        public ClusterTcpServer(string ip ,int port, X509Certificate2 certificate, RemoteCertificateValidationCallback certificateHandler)
        {
            commServer = new CommCommon.ConnectServer(port, certificate, certificateHandler);
            MessageFactory.Register(typeof(CommCommon.OrchestrationWrapped));
            Log.Debug($"Created");
        }

        #endregion Public Constructors
        #region Public Methods

        public void Start(EventHandler<OrchestrationMessage> messageReceived, EventHandler<CommCommon.ClientDisconnectedEventArgs> clientDisconnected)
        {
            this.messageReceived = messageReceived;
            this.clientDisconnected = clientDisconnected;

            commServer.OnClientDisconnected += CommServer_OnClientDisconnected;
            MessageProcessorFactory.GlobalInstance.Register<CommCommon.OrchestrationWrapped>(MyServer_OnMessage, true);
            commServer.Start();
            Log.Debug($"Started");
        }

        public void Stop()
        {
            commServer.OnClientDisconnected -= CommServer_OnClientDisconnected;

            try
            {
                // Stop and Dispose share one try block, so if Stop throws, Dispose is skipped and
                // the error is only logged.
                commServer.Stop();
                commServer.Dispose();
                Log.Debug($"Stopped");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error stopping Comm server");
            }
        }

        public void Disconnect(string clientIpPort)
        {
            commServer.DisconnectClient(clientIpPort);
        }

        public void Send(string clientIpPort, Message message)
        {
            commServer.Send(clientIpPort, message);
        }

        #endregion Public Methods

        #region Private Methods

        private bool MyServer_OnMessage(CommCommon.OrchestrationWrapped message)
        {
            var omsg = OrchestrationMessage.Deserialize(message.wrapped);

            // The sender is registered with commServer before messageReceived is invoked, so
            // registration is already done by the time the callback sees the Hello.
            if (omsg.TypeId == OrchestrationMessageTypeId.Hello)
            {
                Log.Information("Registering client {OmSenderId}", omsg.SenderId);
                commServer.RegisterClient(omsg.SenderId, message.Connection);
            }

            messageReceived?.Invoke(null, omsg);

            // Always reports the message as handled, whatever its type.
            return true;
        }

        private void CommServer_OnClientDisconnected(object sender, CommCommon.ClientDisconnectedEventArgs args)
        {
            clientDisconnected?.Invoke(sender, args);
        }

        #endregion Private Methods
    }
}
