using System.Collections.Generic;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// Request Handler interface
    /// </summary>
    internal interface IRequestHandler
    {
        /// <summary>
        ///     Handles batch requests such as Subscriptions, GetSchema and Request data
        /// </summary>
        /// <param name="requests">List of requests</param>
        /// <returns>The responses</returns>
        Dictionary<string, XTSResponse> ProcessRequests(List<Request> requests);
    }
}
