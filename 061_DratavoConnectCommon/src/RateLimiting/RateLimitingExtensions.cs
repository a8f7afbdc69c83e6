using System.Threading.RateLimiting;

namespace Dratavo.Connect.Common.RateLimiting
{
    /// <summary>
    /// Rate limiter extensions.
    /// </summary>
    public static class RateLimitingExtensions
    {
        /// <summary>
        /// Returns a number of acquired tokens in a range of 0..<paramref name="limit"/> inclusive.
        /// </summary>
        /// <param name="rateLimiter">A rate limiter attempting to acquire permits.</param>
        /// <param name="limit">A number of permits to acquire.</param>
        public static int AcquireUpTo(this RateLimiter rateLimiter, int limit)
        {
            // A non-positive limit acquires nothing.
            if (limit <= 0) return 0;

            // Acquiring zero permits only checks that the limiter still has permits available,
            // without consuming any.
            if (!rateLimiter.AttemptAcquire(0).IsAcquired) return 0;

            // Permits are taken one at a time, so a partial grant returns the number actually
            // obtained.
            for (var i = 0; i < limit; i++)
            {
                if (!rateLimiter.AttemptAcquire().IsAcquired) return i;
            }

            return limit;
        }
    }
}
