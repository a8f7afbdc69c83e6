/*
 * Builds per-partition concurrency limiters. Each request is keyed by client address, or by one
 * shared key, and can be reported as detected. Each key gets a ConcurrencyLimiter that allows
 * RequestsProcessingThreshold requests in progress at once.
 */
using System;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.Common.ApiRateLimit.RateLimiters
{
	public class ConcurrencyLimiterHelper : RateLimiterHelperBase
	{
		public override RateLimiterTypes TypeId => RateLimiterTypes.ConcurrencyLimiter;

		protected override void ValidateConfig(RateLimiterConfig config)
		{
			// This is the only required value; the queue settings below are applied only when
			// present.
			if (!config.RequestsProcessingThreshold.HasValue)
				throw new Exception($"PermitLimit is not specified for {this.TypeId}");
		}

		protected override Func<HttpContext, RateLimitPartition<string>> BuildLimiterPartitionerInternal(RateLimiterConfig config, ExistingRatePolicyInfo policyInfo)
		{
			return context =>
			{
				var partitionKey = BuildPartitionKey(context, config, policyInfo);

				if (reportDetectedIps)
				{
					Reporter.ReportPartitionDetected(partitionKey);
				}

				// The options factory runs only when a key's partition is first created; later
				// requests with the same key reuse that limiter.
				return RateLimitPartition.GetConcurrencyLimiter(partitionKey, _ =>
				{
					var options = new ConcurrencyLimiterOptions()
					{
						PermitLimit = config.RequestsProcessingThreshold!.Value
					};

					if (config.QueueProcessingOrder.HasValue)
						options.QueueProcessingOrder = config.QueueProcessingOrder.Value;

					// Without a value the library's default QueueLimit of 0 applies, so requests
					// beyond the permit limit are rejected at once instead of waiting.
					if (config.MaxQueuedPendingRequests.HasValue)
						options.QueueLimit = config.MaxQueuedPendingRequests.Value;

					return options;
				});
			};
		}
	}
}
