/*
 * Hand-off for one query result: one side calls SetXtsResult while another awaits
 * WaitForResultAsync, which can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Transport.Models;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces
{
    internal interface IQueryCompletion
    {
        void SetXtsResult(XtsResult result);
        Task<XtsResult> WaitForResultAsync(CancellationToken cancellationToken);
    }
}
