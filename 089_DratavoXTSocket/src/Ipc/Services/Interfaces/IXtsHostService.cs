using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Services.Interfaces
{
    /// <summary>
    /// Interface for XTS host-side services that accept consumer connections.
    /// </summary>
    public interface IXtsHostService : IDisposable
    {
        /// <summary>
        /// Starts the host service listening for consumer connections
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to stop the loop</param>
        Task RunAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Signals the RunAsync loop to stop.
        /// </summary>
        void Stop();
    }
}
