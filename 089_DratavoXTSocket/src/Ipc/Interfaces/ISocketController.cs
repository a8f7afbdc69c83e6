using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Socket Discovery Interface
    /// </summary>
    internal interface ISocketController
    {
        /// <summary>
        ///     Returns a List of XT Socket Data Providers connected to the Data Consumer.
        /// </summary>
        /// <param name="host">String value of device. So far only support other case and null for localhost case.</param>
        /// <param name="type">Search running services by type, xts-mobile or xts-desktop</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>A List of the discovered XT Socket Data Providers</returns>
        Task<List<Socket>> GetAllSocketsAsync(string host = null, string type = null, CancellationToken cancellationToken = default);
    }
}
