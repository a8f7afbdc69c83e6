using Timer = System.Timers.Timer;
using JetBrains.Annotations;

namespace Dratavo.Connect.Common.Concurrency;

/// <summary>
/// A lock owned by one user id that frees itself after the interval unless the owner acquires it
/// again.
/// </summary>
[PublicAPI]
public sealed class TemporaryUserLock : IDisposable
{
    /// <summary>
    /// The id -1 means unowned, so -1 must never be used as a real user id.
    /// </summary>
    private const int NoUserId = -1;

    public TemporaryUserLock(int expirySeconds = 30) : this(TimeSpan.FromSeconds(expirySeconds))
    { }

    public TemporaryUserLock(TimeSpan interval)
    {
        // AutoReset is false, so the timer fires once per Start and a fresh Acquire is needed to
        // extend the hold.
        expiry = new Timer(interval) { AutoReset = false, Enabled = false };
        expiry.Elapsed += (_, _) => AutoRelease();
    }

    public int OwnerId => InterlockedHelper.GetValue(ref ownerId);

    /// <summary>
    ///     Checks if a lock is available
    /// </summary>
    /// <param name="userId">user to check the lock availability for</param>
    /// <returns>True if a lock is available, false otherwise</returns>
    public bool IsAvailableFor(int? userId = default) => OwnerId is NoUserId || OwnerId == userId;

    /// <summary>
    ///     Acquires the lock for the specified user
    /// </summary>
    /// <param name="userId">if of the user acuiting the lock</param>
    /// <returns>True id the lock was aquired, false otherwise</returns>
    public bool Acquire(int userId)
    {
        // Takes the lock only if free; the returned previous value tells whether someone else
        // holds it.
        var previousValue = Interlocked.CompareExchange(ref ownerId, userId, NoUserId);
        if (previousValue != NoUserId && previousValue != userId)
        {
            // locked by some one else
            return false;
        }

        // Re-acquisition by the current owner restarts the timer, so the expiry countdown begins
        // again from the full interval.
        expiry.Stop();
        InterlockedHelper.SetValue(ref ownerId, userId);
        expiry.Start();
        return true;
    }

    /// <summary>
    ///     Releases the lock
    /// </summary>
    /// <param name="userId">id of the user releasing the lock</param>
    public void Release(int userId)
    {
        // Only the current owner can release; a call with any other id does nothing.
        if (Interlocked.CompareExchange(ref ownerId, NoUserId, userId) == userId)
        {
            expiry.Stop();
        }
    }

    private void AutoRelease()
    {
        // The timer can fire after a Release or re-Acquire, in which case this clears whatever
        // owner is then set.
        expiry?.Stop();
        InterlockedHelper.SetValue(ref ownerId, NoUserId);
    }

    public void Dispose()
    {
        expiry?.Dispose();
    }

    #region Private Fields

    private int         ownerId = NoUserId;
    private readonly Timer? expiry;

    #endregion
}
