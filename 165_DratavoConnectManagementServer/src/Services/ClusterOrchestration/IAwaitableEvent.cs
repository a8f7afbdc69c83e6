/*
 * Declares a one-shot awaitable signal, with an optional typed result, that a waiter awaits with a
 * timeout and a producer completes through NotifyFinished.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	public interface IAwaitableEvent
	{
		/// <summary>
		/// The timeout is given in milliseconds.
		/// </summary>
		Task WaitAsync(int timeoutMSec);
		bool IsExpired { get; }
		Task TaskToWait { get; }
		void NotifyFinished();
	}

	public interface IAwaitableEvent<T> : IAwaitableEvent
	{
		Task<T> WaitResultAsync(int timeoutMSec);
		public Task<T> TaskToWaitWitResult { get; }
		void NotifyFinished(T result);
	}
}
