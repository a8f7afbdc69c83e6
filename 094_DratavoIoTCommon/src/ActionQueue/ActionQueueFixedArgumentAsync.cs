/*
 * Reruns one fixed async action with one fixed argument each time it is triggered, one run at a
 * time, from a loop the constructor starts. Exceptions are discarded, and Dispose ends the loop.
 */
using System.Threading.Channels;

namespace Dratavo.IoT.Common.ActionQueue;

public class ActionQueueFixedArgumentAsync<T>
{
	private readonly Func<T, Task> action;
	private readonly T argument;
	
	/// <summary>
	/// Capacity one with DropOldest means five Append calls during a run leave a single token, so
	/// exactly one more run follows.
	/// </summary>
	protected readonly Channel<bool> channel
		= Channel.CreateBounded<bool>(new BoundedChannelOptions(1) { SingleReader = true, FullMode = BoundedChannelFullMode.DropOldest });

	public ActionQueueFixedArgumentAsync(Func<T, Task> action, T argument)
	{
		this.action = action;
		this.argument = argument;
		ProcessAsync();
	}

	protected async Task Executor()
	{
		if (action is not null)
		{
			await action(argument);
		}
	}

	private async Task ProcessAsync()
	{
		await foreach (var _ in channel.Reader.ReadAllAsync().ConfigureAwait(false))
		{
			try
			{
				await Executor();
			}
			catch
			{
				// swallow exceptions
			}
		}
	}

	public void Append() => channel.Writer.TryWrite(true);

	public void Dispose()
	{
		channel.Writer.TryComplete();
		GC.SuppressFinalize(this);
	}
}
