/*
 * Builds per-partition sliding-window limiters. Each request is keyed by client address, or by one
 * shared key, and can be reported as detected. Each key gets a SlidingWindowRateLimiter with
 * RequestsProcessingThreshold permits over WindowDurationMs, split into SegmentsPerWindow
 * segments.
 */
using System;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.Common.ApiRateLimit.RateLimiters
{
	public class SlidingWindowRateLimiterHelper : RateLimiterHelperBase
	{
		public override RateLimiterTypes TypeId => RateLimiterTypes.SlidingWindowRateLimiter;

		protected override void ValidateConfig(RateLimiterConfig config)
		{
			if (!config.RequestsProcessingThreshold.HasValue)
				throw new Exception($"PermitLimit is not specified for {this.TypeId}");

			// All three values are required because the options below read them with the
			// null-forgiving operator.
			if (!config.SegmentsPerWindow.HasValue)
				throw new Exception($"SegmentsPerWindow is not specified for {this.TypeId}");

			if (!config.WindowDurationMs.HasValue)
				throw new Exception($"WindowDurationMs is not specified for {this.TypeId}");
		}

		protected override Func<HttpContext, RateLimitPartition<string>> BuildLimiterPartitionerInternal(RateLimiterConfig config, ExistingRatePolicyInfo policyInfo)
		{
			return context =>
			{
				var partitionKey = BuildPartitionKey(context, config, policyInfo);

				if (reportDetectedIps)
					Reporter.ReportPartitionDetected(partitionKey);

				return RateLimitPartition.GetSlidingWindowLimiter(partitionKey, _ =>
				{
					// Example: threshold 60, window 60000 ms and 6 segments split the window into
					// 10-second segments. Permits used in one segment become available again once
					// the window has moved past that segment.
					var options = new SlidingWindowRateLimiterOptions()
					{
						PermitLimit = config.RequestsProcessingThreshold!.Value,
						SegmentsPerWindow = config.SegmentsPerWindow!.Value,
						Window = TimeSpan.FromMilliseconds(config.WindowDurationMs!.Value)
					};

					if (config.QueueProcessingOrder.HasValue)
						options.QueueProcessingOrder = config.QueueProcessingOrder.Value;

					// Without a value the library's default QueueLimit of 0 applies, so requests
					// over the limit are rejected at once.
					if (config.MaxQueuedPendingRequests.HasValue)
						options.QueueLimit = config.MaxQueuedPendingRequests.Value;

					return options;
				});
			};
		}
	}
}
