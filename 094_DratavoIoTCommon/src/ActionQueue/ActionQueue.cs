/*
 * Runs queued async delegates one at a time, skipping null entries.
 */
using System.Threading.Channels;

namespace Dratavo.IoT.Common.ActionQueue;

public class ActionQueue : ActionQueueBase<Func<Task>>
{
	protected override async Task Executor(Func<Task> item)
	{
		if (item is not null)
		{
			await item();
		}
	}
}
