/*
 * Exposes a task that callers await for an event.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IWaitEvent
    {
        Task WaitTask { get; }
    }
}
