/*
 * Queues items of type T and passes each, in order, to one action.
 */
using System.Threading.Channels;

namespace Dratavo.IoT.Common.ActionQueue;

public class ActionQueueSingleAction<T>(Func<T, Task> action) : ActionQueueBase<T>
{
	protected override async Task Executor(T item)
	{
		if (action is not null)
		{
			await action(item);
		}
	}
}
