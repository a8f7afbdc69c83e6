/*
 * Holds the limiter settings for one policy; RateLimitService applies only the first entry and
 * rejects an empty list.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Common.ApiRateLimit 
{
	public class RateLimitersChainConfig
	{
		public List<RateLimiterConfig> Limiters { get; set; }
	}
}
