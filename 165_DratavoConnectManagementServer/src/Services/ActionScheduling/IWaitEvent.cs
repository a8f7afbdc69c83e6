/*
 * Exposes a single task for callers to await.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public interface IWaitEvent
    {
        Task WaitTask { get; }
    }
}
