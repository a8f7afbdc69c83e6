using System.Threading.RateLimiting;

namespace Dratavo.Connect.Common.ApiRateLimit
{
	/// <summary>
	/// Settings for a single limiter; which optional values are required depends on TypeId and is
	/// checked by the matching helper.
	/// </summary>
	public class RateLimiterConfig
	{
		public RateLimiterTypes TypeId { get; set; }

		/// <summary>
		/// for limiters that limit number of processed requests
		/// </summary>
		public int? RequestsProcessingThreshold { get; set; }

		/// <summary>
		/// for <see cref="RateLimiterTypes.FixedWindowRateLimiter"/> and <see cref="RateLimiterTypes.SlidingWindowRateLimiter"/> limiters 
		/// </summary>
		public int? WindowDurationMs { get; set; }

		/// <summary>
		/// for <see cref="RateLimiterTypes.SlidingWindowRateLimiter"/>
		/// </summary>
		public int? SegmentsPerWindow { get; set; }

		/// <summary>
		/// for <see cref="RateLimiterTypes.TokenBucketRateLimiter"/>
		/// </summary>
		public int? ReplenishmentPeriodMs { get; set; }

		/// <summary>
		/// for <see cref="RateLimiterTypes.TokenBucketRateLimiter"/>
		/// </summary>
		public int? TokensPerPeriod { get; set; }

		/// <summary>
		/// for <see cref="RateLimiterTypes.TokenBucketRateLimiter"/>>
		/// </summary>
		public int? TokenLimit { get; set; }

		/// <summary>
		/// For all limiters except <see cref="RateLimiterTypes.TokenBucketRateLimiter"/>
		/// </summary>
		public QueueProcessingOrder? QueueProcessingOrder { get; set; } = System.Threading.RateLimiting.QueueProcessingOrder.OldestFirst;

		/// <summary>
		/// For all limiters except <see cref="RateLimiterTypes.TokenBucketRateLimiter"/>>
		/// </summary>
		public int? MaxQueuedPendingRequests { get; set; }
	}
}
