/*
 * Contracts that run an async body under a key, with one variant handing the body a cancellation
 * token.
 */
namespace Dratavo.IoT.Common;

public interface IConcurrentAsyncSchedulerWithCancel<in TKey, TRes>
{
	Task<TRes> Execute(TKey key, Func<CancellationToken, Task<TRes>> body);
}

public interface IConcurrentAsyncScheduler<in TKey, TRes>
{
	Task<TRes> Execute(TKey key, Func<Task<TRes>> body);
}
