using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Messaging Interface for communication between applications and tenants within the same Secured Domain
    /// </summary>
    public interface IMessenger
    {
        /// <summary>
        /// Send a message for all connections
        /// </summary>
        /// <param name="content">Message to be sent - Can be arbitrary string per application</param>
        /// <param name="to">List of protocol:id, xts services will send message only to those connections (starting with 'xts:processId'):</param>
        void Send(string content, List<string> to = null);

        /// <summary>
        /// Send a message for all connections
        /// </summary>
        /// <param name="content">Message to be sent - Can be arbitrary string per application</param>
        /// <param name="to">List of protocol:id, xts services will send message only to those connections (starting with 'xts:processId'):</param>
        /// <param name="cancellationToken">CancellationToken</param>
        Task SendAsync(string content, List<string> to = null, CancellationToken cancellationToken = default);
    }
}
