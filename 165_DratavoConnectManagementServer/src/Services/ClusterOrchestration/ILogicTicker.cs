using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	/// <summary>
	/// Defines a time-based event trigger that periodically invokes a logic executor.
	/// If the cycle delay is set to zero, the next cycle can be scheduled immediately
	/// after the current cycle completes by calling ScheduleNextTickAsap().
	/// </summary>
	/// <remarks>
	/// The ticker may round the delay to a millisecond or another unit of measure.
	/// Avoid invoking Stop(...) or ScheduleNextTickAsap(...) inside the OnTick callback,
	/// as a timer-reset mechanism is used internally. Instead, control the cycle’s
	/// results via the executor’s return value.
	/// </remarks>
	public interface ILogicTicker
	{
		/// <summary>
		/// The nullable int returned by each tick is the executor's result for that cycle.
		/// </summary>
		event Func<Task<int?>> OnTick;

		/// <summary>
		/// The period is in milliseconds and may be rounded by the ticker.
		/// </summary>
		void SetDefaultTickPeriod(int defaultTickPeriodMs);
		/// <summary>
		/// The delay is in milliseconds before the first tick.
		/// </summary>
		void Start(int delayMs);
		void ScheduleNextTickAsap();
		void Stop();
	}
}
