/*
 * Declares running an asynchronous body under a key, returning its result.
 */
namespace Dratavo.Connect.Common;

public interface IConcurrentAsyncScheduler<in TKey, TRes>
{
    Task<TRes> Execute(TKey key, Func<Task<TRes>> body);
}
