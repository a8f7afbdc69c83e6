/*
 * Builds per-partition fixed-window limiters. Each request is keyed by client address, or by one
 * shared key, and can be reported as detected. Each key gets a FixedWindowRateLimiter allowing
 * RequestsProcessingThreshold requests per window of WindowDurationMs.
 */
using System;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.Common.ApiRateLimit.RateLimiters
{
	public class FixedWindowRateLimiterHelper : RateLimiterHelperBase
	{
		public override RateLimiterTypes TypeId => RateLimiterTypes.FixedWindowRateLimiter;

		protected override void ValidateConfig(RateLimiterConfig config)
		{
			if (!config.RequestsProcessingThreshold.HasValue)
				throw new Exception($"PermitLimit is not specified for {this.TypeId}");

			// Both the permit count and the window are required because the options below read
			// them with the null-forgiving operator.
			if (!config.WindowDurationMs.HasValue)
				throw new Exception($"WindowDurationMs is not specified for {this.TypeId}");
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

				return RateLimitPartition.GetFixedWindowLimiter(partitionKey, _ =>
				{
					// Example: threshold 100 and WindowDurationMs 1000 give each key 100 requests
					// per second. The 101st request in that second is queued if a queue is
					// configured, otherwise it is rejected with 429.
					var options = new FixedWindowRateLimiterOptions()
					{
						PermitLimit = config.RequestsProcessingThreshold!.Value,
						Window = TimeSpan.FromMilliseconds(config.WindowDurationMs!.Value),
					};

					if (config.QueueProcessingOrder.HasValue)
						options.QueueProcessingOrder = config.QueueProcessingOrder.Value;

					// Without a value the library's default QueueLimit of 0 applies, so requests
					// over the limit are rejected rather than queued.
					if (config.MaxQueuedPendingRequests.HasValue)
						options.QueueLimit = config.MaxQueuedPendingRequests.Value;

					return options;
				});
			};
		}
	}
}
