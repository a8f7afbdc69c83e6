/*
 * Declares the listening side of the cluster TCP link: start with message and disconnect
 * callbacks, send to or drop a client, and stop.
 */
using CommCommon;
using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	public interface IClusterTcpServer
	{
		bool IsListening { get; }

		void Start(EventHandler<OrchestrationMessage> messageReceived, EventHandler<ClientDisconnectedEventArgs> clientDisconnected);

		void Stop();

		/// <summary>
		/// Clients are addressed by a single ip-and-port string, the same key used by Disconnect.
		/// </summary>
		void Send(string clientIpPort, Message message);

		void Disconnect(string clientIpPort);
	}
}
