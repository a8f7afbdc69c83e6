/*
 * Base for the limiter helpers. BuildLimiterPartitioner stores the reporter and the detected-IP
 * flag on the instance, checks the subclass's required settings, asks the subclass for the
 * per-request partition function and logs the config. Keys are the client's remote address string,
 * or "unknown" when there is none or when the policy ignores IP partitioning.
 */
using System;
using System.Reflection;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Http;
using Serilog;

namespace Dratavo.Connect.Common.ApiRateLimit.RateLimiters
{
	public abstract class RateLimiterHelperBase
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		private const string DefaultPartitionId = "unknown";

		public abstract RateLimiterTypes TypeId { get; }

		protected abstract void ValidateConfig(RateLimiterConfig config);

		protected IDelayedPartitionInfoReporter Reporter { get; private set; }

		/// <summary>
		/// The partition functions read this, and Reporter, at request time rather than capturing
		/// them, so a later BuildLimiterPartitioner call on the same instance changes them for
		/// earlier policies too.
		/// </summary>
		protected bool reportDetectedIps { get; private set; } = false;

		protected abstract Func<HttpContext, RateLimitPartition<string>> BuildLimiterPartitionerInternal(
			RateLimiterConfig config,
			ExistingRatePolicyInfo policyInfo
			);

		public Func<HttpContext, RateLimitPartition<string>> BuildLimiterPartitioner(
			bool reportDetectedIps,
			RateLimiterConfig config,
			IDelayedPartitionInfoReporter reporter,
			ExistingRatePolicyInfo policyInfo)
		{
			this.reportDetectedIps = reportDetectedIps;
			this.Reporter = reporter;

			// Validation runs before the build so a missing required value fails at startup rather
			// than on the first request.
			ValidateConfig(config);

			var limiter = BuildLimiterPartitionerInternal(config, policyInfo);

			Log.Debug("Limiter of type '{TypeId}' is build with config: {@config}", TypeId, config);

			return limiter;
		}

		public static string GetPartitionId(HttpContext httpContext)
		{
			return httpContext.Connection.RemoteIpAddress?.ToString() ?? DefaultPartitionId;
		}

		protected string BuildPartitionKey(HttpContext httpContext, RateLimiterConfig config, ExistingRatePolicyInfo policyInfo)
		{
			// All clients of such a policy share the "unknown" key, and so share a single limiter,
			// together with any connection that has no address.
			if (policyInfo.IgnoreIpPartitioning)
			{
				return DefaultPartitionId;
			}

			return GetPartitionId(httpContext);
		}
	}
}
