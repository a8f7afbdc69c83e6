/*
 * Extension methods that enqueue a database job on an IActionScheduler and let the caller await
 * the job's completion, not just its enqueuing. Each public method fixes a request type and
 * priority (DbOperation with Medium, DbSoftMaintenance with High, DbHardMaintenance with Service)
 * and passes them to one private method. That method wraps the handler so that its success or
 * exception settles a TaskCompletionSource.
 */
using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public static class DbOperationsScheduleHelper
{
	#region Public methods

	public static Task ScheduleDbOperationAsync(this IActionScheduler actionScheduler, string title, Func<DbOperationActionRequest, Task> handler)
	{
		return ScheduleDbOperationInternalAsync(actionScheduler, RequestTypeIds.DbOperation, handler, Priorities.Medium, title);
	}

	public static Task ScheduleDbSoftMaintenanceAsync(this IActionScheduler actionScheduler, string title, Func<DbOperationActionRequest, Task> handler)
	{
		return ScheduleDbOperationInternalAsync(actionScheduler, RequestTypeIds.DbSoftMaintenance, handler, Priorities.High, title);
	}

	public static Task ScheduleDbHardMaintenanceAsync(this IActionScheduler actionScheduler, string title, Func<DbOperationActionRequest, Task> handler)
	{
		return ScheduleDbOperationInternalAsync(actionScheduler, RequestTypeIds.DbHardMaintenance, handler, Priorities.Service, title);
	}

	#endregion

	#region Private methods

	private static async Task ScheduleDbOperationInternalAsync(IActionScheduler actionScheduler, RequestTypeIds requestTypeIds, Func<DbOperationActionRequest, Task> handler, Priorities priority, string title)
	{
		// RunContinuationsAsynchronously stops the awaiting caller's code from running inline on
		// the queue worker that calls SetResult or SetException.
		var completionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		var actionRequest = new DbOperationActionRequest(title, requestTypeIds, priority, async actionRequest =>
		{
			try
			{
				await handler(actionRequest);
				completionSource.SetResult();
			}
			catch (Exception e)
			{
				completionSource.SetException(e);
				// Rethrown so the queue's own processing also sees the failure, while the awaiting
				// caller already has it through the completion source.
				throw;
			}
		});

		await actionScheduler.EnqueueAsync(actionRequest);
		// Completes only when the wrapper runs, so if the request is never processed this await
		// never finishes.
		await completionSource.Task;
	}
	#endregion
}
