/*
 * Declares an event that one side awaits with a millisecond timeout and another completes through
 * NotifyFinished, with an optional typed result.
 */
namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    public interface IAwaitableEvent
    {
        Task WaitAsync(int timeoutMSec);
        bool IsExpired { get; }
        Task TaskToWait { get; }
        void NotifyFinished();
    }

    public interface IAwaitableEvent<T> : IAwaitableEvent
    {
        Task<T> WaitResultAsync(int timeoutMSec);
        Task<T> TaskToWaitWitResult { get; }
        void NotifyFinished(T result);
    }
}
