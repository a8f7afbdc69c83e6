/*
 * A serial background work queue: Append writes items into an unbounded channel, and one loop
 * started by the constructor reads them one at a time and awaits the subclass's Executor on each
 * before taking the next. Exceptions from Executor are swallowed so that one failing item doesn't
 * stop the loop. Dispose completes the writer, so the loop drains what is already queued and then
 * ends. ActionQueueFixedArgumentAsync instead uses a one-slot channel that drops the oldest
 * signal, so several Append calls made while the action runs collapse into at most one further run
 * with the same argument.
 */
using System;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.ActionQueue;

public abstract class ActionQueueBase<T> : IDisposable
{
    protected abstract Task Executor(T item);

    private readonly Channel<T> channel = Channel.CreateUnbounded<T>(
        new UnboundedChannelOptions { SingleReader = true });
    
    protected ActionQueueBase() => _ = ProcessAsync();
    
    private async Task ProcessAsync()
    {
        await foreach (var item in channel.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            try
            {
                await Executor(item);
            }
            catch
            {
                // suppressed
            }
        }
    }
    
    /// <summary>
    /// On an unbounded channel TryWrite fails only after the writer is completed, so items appended
    /// after Dispose are silently dropped.
    /// </summary>
    public void Append(T item) => channel.Writer.TryWrite(item);

    public void Dispose()
    {
        channel.Writer.TryComplete();
        GC.SuppressFinalize(this);
    }
}

public class ActionQueueFixedArgumentAsync<T>
{
    private readonly Func<T, Task> action;
    private readonly T argument;
    protected readonly Channel<bool> channel = 
        Channel.CreateBounded<bool>(new BoundedChannelOptions(1) {SingleReader = true, FullMode = BoundedChannelFullMode.DropOldest});
    
    public ActionQueueFixedArgumentAsync(Func<T, Task> action, T argument)
    {
        this.action = action;
        this.argument = argument;
        _ = ProcessAsync();
    }
    
    protected async Task Executor()
    {
        if (this.action != null)
        {
            await this.action.Invoke(this.argument);
        }
    }
    
    private async Task ProcessAsync()
    {
        await foreach (var item in channel.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            try
            {
                await Executor();
            }
            catch
            {
                // suppressed
            }
        }
    }

    /// <summary>
    /// This is only a run request: with capacity 1 and DropOldest the write replaces any pending
    /// signal instead of failing.
    /// </summary>
    public void Append() => channel.Writer.TryWrite(true);

    public void Dispose()
    {
        channel.Writer.TryComplete();
        GC.SuppressFinalize(this);
    }
}
