/*
 * The kinds of rate limiter a helper declares as its TypeId; Unknown is the zero default.
 */
namespace Dratavo.Connect.Common.ApiRateLimit;
public enum RateLimiterTypes
{
	Unknown = 0,
	NoRestrictions = 1,
	ConcurrencyLimiter = 2,
	FixedWindowRateLimiter = 3,
	SlidingWindowRateLimiter = 4,
	TokenBucketRateLimiter = 5
}
