using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Ipc.Interfaces
{
    /// <summary>
    /// ProcessUtil Interface
    /// process pid and socket connection identifier
    /// </summary>
    internal interface IProcessUtil
    {
        /// <summary>
        /// Returns the pid and the socket connection identifier of the current process.
        /// </summary>
        ProcessData GetProcessData();
    }
}
