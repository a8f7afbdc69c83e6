/*
 * Wraps a one-shot TaskCompletionSource, so awaiters of WaitTask resume when PulseThreadNotSafe
 * completes it.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  public class WaitEvent : IWaitEvent
  {
    private TaskCompletionSource tcs = 
      new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task WaitTask => tcs.Task;

    public void PulseThreadNotSafe()
    {
      // A second call throws InvalidOperationException, because the task is already completed.
      tcs.SetResult();
    }
  }
}
