/*
 * Registers named ASP.NET Core rate-limiting policies whose limiter is chosen from configuration.
 * ConfigureConnectRateLimiters matches each given policy to a limiters chain by case-insensitive
 * name. It then picks the helper for the chain's first limiter type and adds the policy with a 429
 * rejection code and a hook that reports the rejected client to a shared
 * DelayedPartitionInfoReporter. UseConnectRateLimiters adds the middleware. Static fields hold the
 * reporter and the detected-IP flag, which are shared by all calls and all policies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Threading.RateLimiting;
using Dratavo.Connect.Common.ApiRateLimit.RateLimiters;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Dratavo.Connect.Common.ApiRateLimit
{
	public static class RateLimitService
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		/// <summary>
		/// Each limiter type has one shared helper instance. BuildLimiterPartitioner stores the
		/// reporter and flag on that instance, and partition functions read them at request time,
		/// so every policy using a type sees the values passed in last.
		/// </summary>
		private static Dictionary<RateLimiterTypes, RateLimiterHelperBase> knownLimiters = new Dictionary<RateLimiterTypes, RateLimiterHelperBase>()
		{
			{ RateLimiterTypes.NoRestrictions, new NoRestrictionsLimiterHelper() },
			{ RateLimiterTypes.ConcurrencyLimiter, new ConcurrencyLimiterHelper() },
			{ RateLimiterTypes.FixedWindowRateLimiter, new FixedWindowRateLimiterHelper() },
			{ RateLimiterTypes.SlidingWindowRateLimiter, new SlidingWindowRateLimiterHelper() },
			{ RateLimiterTypes.TokenBucketRateLimiter, new TokenBucketRateLimiterHelper() },
		};

		/// <summary>
		/// Set by the overload that reads configuration; the overload taking a config object
		/// directly creates it when it is not set yet.
		/// </summary>
		private static DelayedPartitionInfoReporter? reporter;

		/// <summary>
		/// Set only by the configuration-reading overload; the overload taking a config object does
		/// not read config.LogDetectedIPs, so the flag stays false if only that overload is used.
		/// </summary>
		private static bool logDetectedIPs;

		public static void ConfigureConnectRateLimiters(
			this IServiceCollection services,
			IConfigurationRoot appRootConfiguration,
			IEnumerable<ExistingRatePolicyInfo> existingPolicies,
			string? configPath = null)
		{
			var rateLimitConfig = RateLimitConfig.GetConfig(appRootConfiguration, configPath);
			logDetectedIPs = rateLimitConfig.LogDetectedIPs;
			// Replaces any reporter from an earlier call; limiters built earlier keep the reporter
			// that was passed to them.
			reporter = new DelayedPartitionInfoReporter(logDetectedIPs);

			ConfigureConnectRateLimiters(services, rateLimitConfig, existingPolicies);
		}

		public static void ConfigureConnectRateLimiters(
			this IServiceCollection services,
			RateLimitConfig config,
			IEnumerable<ExistingRatePolicyInfo> existingPolicies)
		{
			if(config == null)
				throw new Exception("Rate limitation configuration is not provided");

			// Guarantees a non-null reporter before any helper or rejection hook receives it.
			reporter ??= new DelayedPartitionInfoReporter(logDetectedIPs);

			foreach (var policyInfo in existingPolicies)
			{
				// FirstOrDefault on a dictionary returns a pair with a null Value when nothing
				// matches, which the next check turns into an error. The comparison ignores case,
				// so a chain key "Api" matches a policy named "api".
				var policyChainConfig = config.LimitersChains.FirstOrDefault(x => string.Compare(x.Key, policyInfo.Name, ignoreCase: true) == 0).Value;
				if(policyChainConfig == null)
					throw new Exception("Failed to find a limiters chain configuration for policy id = " + policyInfo.Name + " inside the configuration");

				// This only logs a warning; BuildPartitionKey still puts every client of the
				// policy in the single shared partition.
				if (policyInfo.IgnoreIpPartitioning)
				{
					Log.Warning("Policy {policyInfoName} can not apply limiters per IP, this configuration will be ignored", policyInfo.Name);
				}

				// Each policy makes its own AddRateLimiter call. The policies accumulate, and the
				// rejection code and OnRejected hook are set again to the same values each time.
				ConfigureChainedRateLimitingPolicy(services, policyInfo, policyChainConfig);
			}
		}


		/// <summary>
		/// <see cref="RateLimitConfig.DefaultConfigPath"/>
		/// </summary>
		/// <param name="configPath"><see cref="RateLimitConfig.DefaultConfigPath"/></param>
		public static void UseConnectRateLimiters(
			this IApplicationBuilder app,
			IConfigurationRoot appRootConfiguration,
			string? configPath = null)
		{
			var rateLimitConfig = RateLimitConfig.GetConfig(appRootConfiguration, configPath);

			UseConnectRateLimiters(app, rateLimitConfig);
		}

		public static void UseConnectRateLimiters(
			this IApplicationBuilder app,
			RateLimitConfig config)
		{
			if(config == null)
				throw new Exception("Rate limitation configuration is not provided");

			// config is checked for null only; the middleware applies the policies registered by
			// ConfigureConnectRateLimiters.
			app.UseRateLimiter();
		}

		private static void ConfigureChainedRateLimitingPolicy(
			IServiceCollection services,
			ExistingRatePolicyInfo policyInfo,
			RateLimitersChainConfig limitersChainConfig
			)
		{
			// Stays null if the chain has no limiters, which the check after the loop turns into
			// an error.
			Func<HttpContext, RateLimitPartition<string>>? chainedLimitersInfo = null;
			try
			{
				// Further limiters in the chain are ignored; an empty list stops startup.
				foreach (var config in limitersChainConfig.Limiters.Take(1)) //take the first now as we support only one limiter inside now
				{
					var limiterHelper = GetLimiterHelper(config.TypeId);
					// reporter is non-null here because ConfigureConnectRateLimiters assigns it
					// before any policy is built.
					chainedLimitersInfo = limiterHelper.BuildLimiterPartitioner(logDetectedIPs, config, reporter!, policyInfo);
				}
				if (chainedLimitersInfo == null)
					throw new Exception("No limiters are configured in the limiters chain for policy id = " + policyInfo.Name);

				services.AddRateLimiter(options =>
				{
					options.AddPolicy(policyInfo.Name, httpContext =>
					{
						// Runs on every request for this policy and returns the partition whose
						// limiter decides the request.
						return chainedLimitersInfo!.Invoke(httpContext);
					});

					options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

					options.OnRejected = (context, cancellationToken) =>
					{
						// Reports the raw client address (or "unknown") through GetPartitionId
						// rather than BuildPartitionKey, so policies that ignore IP partitioning
						// still record the real client.
						reporter!.ReportConnectionDropped(RateLimiterHelperBase.GetPartitionId(context.HttpContext));

						return ValueTask.CompletedTask;
					};
				});
				Log.Information("Limiters is assigned ot the '{policyInfoName}' policy", policyInfo.Name);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to configure a limiters chain for policy {policyInfoName}", policyInfo.Name);
				// The error is logged with the policy name and then rethrown, so a bad chain stops
				// startup.
				throw;
			}
		}

		private static RateLimiterHelperBase GetLimiterHelper(RateLimiterTypes type)
		{
			// A type missing from knownLimiters, such as an unmapped enum value from
			// configuration, fails startup with the value in the message.
			if (!knownLimiters.TryGetValue(type, out var helper))
			{
				throw new Exception($"Unknown limiter type id: {type}");
			}

			return helper;
		}
	}
}
