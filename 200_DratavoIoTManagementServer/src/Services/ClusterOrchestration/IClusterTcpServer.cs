/*
 * Declares the listening cluster endpoint: Start takes handlers for incoming messages and client
 * disconnects, and Send and Disconnect address one client by its IP-and-port string.
 */
using CommCommon;
using Dratavo.Comm.Protocol;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    public interface IClusterTcpServer
    {
        bool IsListening { get; }

        void Start(EventHandler<OrchestrationMessage> messageReceived, EventHandler<ClientDisconnectedEventArgs> clientDisconnected);

        void Stop();

        void Send(string clientIpPort, Message message);
        void Disconnect(string clientIpPort);
    }
}
