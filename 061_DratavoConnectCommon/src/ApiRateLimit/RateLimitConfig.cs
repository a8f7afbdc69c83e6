using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Common.ApiRateLimit 
{
	/// <summary>
	/// Settings bound from configuration, by default from "AppSettings:ApiRateLimit".
	/// </summary>
	public class RateLimitConfig
	{
		public const string SectionName = "ApiRateLimit";

		/// <summary>
		/// With config <see cref="GetConfig(IConfigurationRoot, string)"/> and configPath: AppSettings:{<see cref="SectionName"></see>} 
		/// </summary>
		public const string DefaultConfigPath = $"AppSettings:{SectionName}";

		/// <summary>
		/// Add the full list of requests IPs to the logs
		/// </summary>
		public bool LogDetectedIPs { get; set; } = false;

		/// <summary>
		/// By default X-Forwarded-For header is used to identify original IP of the client, but you can replace it with any other header
		/// </summary>
		public string? CustomForwardedForHeaderName { get; set; } = null;

		/// <summary>
		/// key should be equal <see cref="ExistingRatePolicyInfo.Name"></see>
		/// </summary>
		public Dictionary<string, RateLimitersChainConfig> LimitersChains { get; set; }

		/// <param name="configPath"><see cref="DefaultConfigPath"/></param>
		public static RateLimitConfig GetConfig(IConfigurationRoot appRootConfiguration, string? configPath = null)
		{
			var configSectionName = configPath ?? DefaultConfigPath;
			var limitationSection = appRootConfiguration.GetSection(configSectionName);
			// A missing section binds to null and is reported as an error rather than returning
			// defaults.
			var limitationConfig = limitationSection.Get<RateLimitConfig>();
			if(limitationConfig == null)
				throw new Exception("Failed to fined rate limitation configuration with path = " + configSectionName);

			return limitationConfig;
		}
	}
}
