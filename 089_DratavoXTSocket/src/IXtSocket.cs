using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket
{
    /// <summary>
    /// Service SDK interfaces
    /// </summary>
    public interface IXtSocket
    {
        /// <summary>
        ///     Retrieves a list of available XST services on the Consumer device.
        ///     Only returns services that the Consumer has permissions to connect to.
        /// </summary>
        /// <param name="host">String value of device. So far only support 'localhost' case and null for localhost case.</param>
        /// <param name="type">Searching returning running services by type, String, can be null, desktop or mobile.</param>
        /// <returns></returns>
        List<Socket> Discover(string host = null, string type = null); 

        /// <summary>
        ///     Retrieves asynchronously a list of available XST services on the Consumer device.
        /// </summary>
        /// <param name="host">String value of device. So far only support 'localhost' case and null for localhost case.</param>
        /// <param name="type">Searching returning running services by type, String, can be null, desktop or mobile.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        Task<List<Socket>> DiscoverAsync(string host = null, string type = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Connect asynchronously to an XTSocket program.
        /// Discovers the program via Consumer and establishes a communication channel.
        /// </summary>
        /// <param name="programId">The unique identifier of the program to connect to</param>
        /// <param name="fingerprint">Optional fingerprint for program verification including publisher, validUntil, and serial. If null, uses the connection path.</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>IPC connection interface if successful, null if connection fails</returns>
        Ipc.Interfaces.Ipc Connect(string programId, string fingerprint = null);
        /// <summary>
        /// Async form of Connect; per the contract above it returns null rather than throwing when
        /// the connection fails.
        /// </summary>
        Task<Ipc.Interfaces.Ipc> ConnectAsync(string programId, string fingerprint = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current installed version of the XTS Client SDK
        /// Version is in X.Y.Z format (e.g. 1.0.0)
        /// </summary>
        string GetSocketVersion();
    }
}
