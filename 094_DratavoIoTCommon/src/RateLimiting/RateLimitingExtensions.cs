using System.Threading.RateLimiting;

namespace Dratavo.IoT.Common.RateLimiting;

public static class RateLimitingExtensions
{
    /// <summary>
    /// Attempts to acquire up to <paramref name="limit"/> tokens immediately,
    /// without blocking. Returns the number actually granted (may be 0).
    /// </summary>
    public static int AcquireUpTo(this RateLimiter rateLimiter, int limit) {
        // Zero or negative limits return without touching the limiter.
        if (limit <= 0) { return 0; }
        // A zero-permit attempt is a probe: it fails when the limiter has no permits left.
        var firstLease = rateLimiter.AttemptAcquire(0);
        if (firstLease.IsAcquired is false) { return 0; }
        var permitsGranted = 0;
        for (var i = 0; i < limit; i++) {
            var lease = rateLimiter.AttemptAcquire(1);
            if (lease.IsAcquired is false) { return permitsGranted; }
            
            permitsGranted++;
        }
        // Reached only when every one-permit attempt succeeded, so this equals permitsGranted.
        return limit;
    }
}
