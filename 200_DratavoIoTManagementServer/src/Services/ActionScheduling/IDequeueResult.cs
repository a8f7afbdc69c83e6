/*
 * A dequeued item whose processing is one awaitable ProcessAsync call.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IDequeueResult
    {
        Task ProcessAsync();
    }
}
