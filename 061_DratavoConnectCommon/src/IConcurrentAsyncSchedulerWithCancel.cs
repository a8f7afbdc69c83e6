/*
 * Like the keyed scheduler, but hands a cancellation token to the body.
 */
namespace Dratavo.Connect.Common;

public interface IConcurrentAsyncSchedulerWithCancel<in TKey, TRes>
{
    Task<TRes> Execute(TKey key, Func<CancellationToken, Task<TRes>> body);
}
