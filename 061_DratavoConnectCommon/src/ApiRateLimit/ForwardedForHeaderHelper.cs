/*
 * Extension methods that set up the ASP.NET Core forwarded-headers middleware so the client
 * address is taken from X-Forwarded-For or from a configured replacement header. Each step has two
 * overloads: one reads RateLimitConfig from configuration, the other takes the object directly.
 * The configure pair registers ForwardedHeadersOptions in dependency injection, and the use pair
 * adds the middleware that applies those options to each request.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System.Reflection;
using System;

namespace Dratavo.Connect.Common.ApiRateLimit 
{
	public static class ForwardedForHeaderHelper
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		/// <summary>
		/// <see cref="RateLimitConfig.DefaultConfigPath"/>
		/// </summary>
		/// <param name="configPath"><see cref="RateLimitConfig.DefaultConfigPath"/></param>
		public static void ConfigureConnectForwardedHeader(
			this IServiceCollection services,
			IConfigurationRoot appRootConfiguration,
			string? configPath = null)
		{
			var rateLimitConfig = RateLimitConfig.GetConfig(appRootConfiguration, configPath);

			ConfigureConnectForwardedHeader(services, rateLimitConfig);
		}

		public static void ConfigureConnectForwardedHeader(
			this IServiceCollection services,
			RateLimitConfig config)
		{
			// A null config fails at registration with a plain Exception, not later when the
			// options are built.
			if(config == null)
				throw new Exception("'forwarded for' configuration is not provided");

			// The options delegate runs when the options are first resolved, not during this call,
			// so both debug entries appear at that point.
			services.Configure<ForwardedHeadersOptions>(options =>
			{
				Log.Debug("Usage of the 'ForwardedFor' header is configured");
				// Only the forwarded-for header is processed; the protocol and host headers are
				// left as they arrive.
				options.ForwardedHeaders = Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.XForwardedFor;

				// A null or empty name keeps the standard X-Forwarded-For header.
				if (!string.IsNullOrEmpty(config.CustomForwardedForHeaderName))
				{
					Log.Debug("Custom 'ForwardedFor' header name set as {customForwardedForHeaderName}", config.CustomForwardedForHeaderName);
					options.ForwardedForHeaderName = config.CustomForwardedForHeaderName;
				}
			});
		}

		public static void UseConnectForwardedHeader(
			this IApplicationBuilder app,
			IConfigurationRoot appRootConfiguration,
			string? configPath = null)
		{
			var rateLimitConfig = RateLimitConfig.GetConfig(appRootConfiguration, configPath);

			UseConnectForwardedHeader(app, rateLimitConfig);
		}

		public static void UseConnectForwardedHeader(
			this IApplicationBuilder app,
			RateLimitConfig config)
		{
			if (config == null)
				throw new Exception("'forwarded for' configuration is not provided");

			Log.Debug("Usage of the 'ForwardedFor' header is activated");
			// Beyond the null check, nothing from config is read here. This must run before
			// UseConnectRateLimiters so that Connection.RemoteIpAddress, which partitioning reads,
			// already holds the forwarded address.
			app.UseForwardedHeaders();
		}
	}
}
