namespace Dratavo.IoT.Common.Databases;

/// <summary>
/// Represents a database operation scheduler.
/// This abstraction ensures proper coordination between real-time lambda pipelines
/// and scheduled batch operations (eg. maintenance).
/// </summary>
public interface IDatabaseOperationScheduler
{
	/// <summary>
	/// Schedules an asynchronous job to run and ensures no conflicts or overlap
	/// with other database operations managed by the same scheduler.
	/// </summary>
	/// <param name="handler">Asynchronous action delegate to execute.</param>
	Task ScheduleAsync(Func<Task> handler);
}
