/*
 * Feeds each appended item in order to one async action; a null action turns every item into a
 * no-op.
 */
using System.Threading.Channels;

namespace Dratavo.IoT.Common.ActionQueue;

public class ActionQueueSingleActionAsync<T>(Func<T, Task> action) : ActionQueueBase<T>
{
	protected override async Task Executor(T item)
	{
		if (action is not null)
		{
			await action(item);
		}
	}
}
