/*
 * Feeds an unbounded single-reader channel into one background loop that the constructor starts.
 * Items passed to Append run through Executor strictly in order, and exceptions are discarded.
 * Dispose completes the writer, so the loop ends once the remaining items have run.
 */
using System.Threading.Channels;

namespace Dratavo.IoT.Common.ActionQueue;

public abstract class ActionQueueBase<T> : IDisposable
{
	private readonly Channel<T> channel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });

	protected ActionQueueBase() => ProcessAsync();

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
				// swallow exceptions
			}
		}
	}
	protected abstract Task Executor(T item);

	public void Append(T item)
	{
		// TryWrite on an unbounded channel fails only after Dispose has completed the writer, and
		// the item is then dropped without notice.
		channel.Writer.TryWrite(item);
	}

	public void Dispose()
	{
		channel.Writer.TryComplete();
		GC.SuppressFinalize(this);
	}
}
