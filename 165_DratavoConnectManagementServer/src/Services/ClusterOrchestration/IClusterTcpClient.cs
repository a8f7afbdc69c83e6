/*
 * Declares the client side of the cluster TCP link, which connects with callbacks for connect,
 * message and disconnect, and then sends messages.
 */
using CommCommon;
using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	public interface IClusterTcpClient
	{
		bool Connected { get; }

		/// <summary>
		/// The three handlers are supplied at connect time and the result reports success. Send is
		/// meaningful only while Connected is true.
		/// </summary>
		bool Connect(EventHandler serverConnected, EventHandler<OrchestrationMessage> messageReceived, EventHandler serverDisconnected);
		void Dispose();
		void Send(Message message);
	}
}
