using Dratavo.Comm.Protocol;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    /// <summary>
    /// Client side of the cluster channel that a component uses to talk to the boss.
    /// </summary>
    public interface IClusterTcpClient
    {
        /// <summary>
        /// Reflects the current transport state. It can turn false at any time after a successful
        /// Connect.
        /// </summary>
        bool Connected { get; }
        /// <summary>
        /// The callbacks are supplied at connect time. The return value reports whether the
        /// connection was established.
        /// </summary>
        public bool Connect(EventHandler serverConnected, EventHandler<OrchestrationMessage> messageReceived, EventHandler serverDisconnected);
        /// <summary>
        /// Closes the connection. Do not call Send after this.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Sends message to cluster boss synchronously.
        /// Throws an exception if any of underlying communication layers throw one.
        /// 
        /// It is essential to have this method synchronous, so it serializes
        /// message and sends it according to messages order in the queue.
        /// Technically, it is possible to run async calls if one acquires async lock in the method.
        /// But this would unnecessary enlarge async operations on client side.
        /// </summary>
        void Send(Message message);
    }
}
