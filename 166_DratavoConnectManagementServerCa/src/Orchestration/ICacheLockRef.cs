namespace Dratavo.Connect.ManagementServer.Cache.Orchestration;

/// <summary>
/// A held buffer lock of one cache; disposing it releases the lock.
/// </summary>
public interface ICacheLockRef : IDisposable
{
}
