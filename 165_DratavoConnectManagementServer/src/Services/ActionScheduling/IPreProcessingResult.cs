/*
 * Pre-processing outcome: a processability flag, the owning queue, and an asynchronous enqueue
 * step.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IPreProcessingResult
{
    bool CanBeProcessed { get; }
    IContainersQueue ParentQueue { get; }
    Task EnqueueAsync();
    string ToString();
}
