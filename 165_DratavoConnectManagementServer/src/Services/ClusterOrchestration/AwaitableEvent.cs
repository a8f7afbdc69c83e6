/*
 * Lets one side await a result that another side supplies later, with a timeout. A
 * TaskCompletionSource holds the result, NotifyFinished completes it, and WaitResultAsync races it
 * against a delay and records in IsExpired whether the wait ran out first.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Async/await wrapper over an event so that user can wait for certain response.
/// </summary>
[ExcludeFromCodeCoverage]
public class AwaitableEvent<T> : IAwaitableEvent<T>
{
    /// <summary>
    /// Can be completed only once: a second NotifyFinished call makes SetResult throw
    /// InvalidOperationException.
    /// </summary>
    private readonly TaskCompletionSource<T> taskCompletionSource = new ();

    /// <inheritdoc />
    public Task<T> TaskToWaitWitResult => this.taskCompletionSource.Task;

    /// <inheritdoc />
    public Task TaskToWait => this.taskCompletionSource.Task;

    /// <inheritdoc />
    public bool IsExpired { get; private set; }

    /// <inheritdoc />
    public Task WaitAsync(int timeoutMSec)
    {
        return this.WaitResultAsync(timeoutMSec);
    }

    /// <inheritdoc />
    public async Task<T> WaitResultAsync(int timeoutMSec)
    {
        var task = this.taskCompletionSource.Task;
        // WhenAny does not throw here; it returns as soon as either the result arrives or
        // timeoutMSec passes, and the delay task is left running.
        await Task.WhenAny(task, Task.Delay(timeoutMSec));
        this.IsExpired = !task.IsCompleted;
        // On expiry this returns default(T), e.g. false for bool, so callers must check IsExpired
        // to tell a timeout from a real default result.
        var result = this.IsExpired ? default : task.Result;
        return result;
    }

    /// <inheritdoc />
    public void NotifyFinished()
    {
        this.taskCompletionSource.SetResult(default(T)!);
    }

    /// <inheritdoc />
    public void NotifyFinished(T result)
    {
        this.taskCompletionSource.SetResult(result);
    }
}
