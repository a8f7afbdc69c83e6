/*
 * Builds ASP.NET Core token bucket rate limiting from a config. ValidateConfig throws if the
 * replenishment period, tokens per period or token limit is missing. The partitioner maps each
 * HttpContext to a key from BuildPartitionKey, optionally reports it, and gets a token bucket
 * limiter for that key. The direct casts in BuildOptions throw on null for exactly those three
 * values.
 */
using System;
using Microsoft.AspNetCore.Http;
using System.Threading.RateLimiting;

namespace Dratavo.Connect.Common.ApiRateLimit.RateLimiters;

public class TokenBucketRateLimiterHelper : RateLimiterHelperBase
{
	public override RateLimiterTypes TypeId => RateLimiterTypes.TokenBucketRateLimiter;

	protected override void ValidateConfig(RateLimiterConfig config)
	{
		if (config.ReplenishmentPeriodMs == null)
		{
			throw new Exception($"{nameof(config.ReplenishmentPeriodMs)} is not specified for {TypeId}");
        }
			
		if (config.TokensPerPeriod == null)
		{
			throw new Exception($"{nameof(config.TokensPerPeriod)} is not specified for {TypeId}");
        }

		if (config.TokenLimit == null)
		{
			throw new Exception($"{nameof(config.TokenLimit)} is not specified for {TypeId}");
		}
	}


	protected override Func<HttpContext, RateLimitPartition<string>> BuildLimiterPartitionerInternal
	(RateLimiterConfig config, ExistingRatePolicyInfo policyInfo)
	{
		return context =>
		{
			var partitionId = BuildPartitionKey(context, config, policyInfo);

            if (reportDetectedIps)
			{
				// This runs on every request, not once per partition, so the reporter sees the
				// same id repeatedly.
				Reporter.ReportPartitionDetected(partitionId);
			}

			// The options factory runs when the partitioned limiter creates the bucket for a new
			// key, not on every request.
			return RateLimitPartition.GetTokenBucketLimiter(partitionId, _ => BuildOptions(config));
		};
	}

	private TokenBucketRateLimiterOptions BuildOptions(RateLimiterConfig config)
    {
        // For example, ReplenishmentPeriodMs 1000, TokensPerPeriod 5 and TokenLimit 10 give a
        // bucket holding up to 10 tokens that is refilled by 5 each second.
        var options = new TokenBucketRateLimiterOptions
        {
            ReplenishmentPeriod = System.TimeSpan.FromMilliseconds((long)config.ReplenishmentPeriodMs!),
            TokensPerPeriod = (int)config.TokensPerPeriod!,
            TokenLimit = (int)config.TokenLimit!
        };

        if (config.QueueProcessingOrder != null)
        {
            options.QueueProcessingOrder = (QueueProcessingOrder)config.QueueProcessingOrder;
        }

        // When no value is set, QueueLimit keeps the default from the options type.
        if (config.MaxQueuedPendingRequests != null)
        {
            options.QueueLimit = (int)config.MaxQueuedPendingRequests;
        }
        return options;
    }
}
