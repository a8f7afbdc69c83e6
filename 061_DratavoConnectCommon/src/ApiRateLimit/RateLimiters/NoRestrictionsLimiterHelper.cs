/*
 * Lets every request through. When detected-IP reporting is on, it still computes each request's
 * key and reports it, so traffic can be observed without limiting it.
 */
using System;
using Microsoft.AspNetCore.Http;
using System.Threading.RateLimiting;

namespace Dratavo.Connect.Common.ApiRateLimit.RateLimiters 
{
	public class NoRestrictionsLimiterHelper : RateLimiterHelperBase
	{
		public override RateLimiterTypes TypeId => RateLimiterTypes.NoRestrictions;

		/// <summary>
		/// No settings are read, so any config passes.
		/// </summary>
		protected override void ValidateConfig(RateLimiterConfig config)
		{
		}

		protected override Func<HttpContext, RateLimitPartition<string>> BuildLimiterPartitionerInternal(RateLimiterConfig config, ExistingRatePolicyInfo policyInfo)
		{
			return context =>
			{
				if (reportDetectedIps)
				{
					var partitionKey = BuildPartitionKey(context, config, policyInfo);
					Reporter.ReportPartitionDetected(partitionKey);
				}

				// The partition key ignores the client, so all requests share one no-limit
				// partition.
				return RateLimitPartition.GetNoLimiter(string.Empty);
			};
		}
	}
}
