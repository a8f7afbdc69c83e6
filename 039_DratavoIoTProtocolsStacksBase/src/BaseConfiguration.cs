/*
 * Holds the typed settings of a protocol stack, bound from the keys named by each
 * ConfigurationKeyName attribute. BaseConfigurationInitializer checks the properties against their
 * validation attributes and fills CertificatePassword from its secured counterpart. Properties
 * with initializers keep those defaults when their key is absent from the configuration source.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Protocols.Utilities.PACommon.Configuration;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
	public class BaseConfiguration : BaseUpdatablePaConfiguration, IMainEngineParameters
	{
		public override bool UsingXmlAppSettingsConfig => false;

		[ConfigurationKeyName("componentId")]
		[Required]
		public string ComponentId { get; set; }

		[ConfigurationKeyName("encryptionKeySecured")]
		[Required]
		public string EncryptionKeySecured { get; set; }

		[ConfigurationKeyName("encryptionCertificateFileName")]
		[Required]
		public string EncryptionCertificateFileName { get; set; }

		/// <summary>
		/// Addrs and Ports are base-class members, overridden here to attach their configuration
		/// keys and the Required check.
		/// </summary>
		[ConfigurationKeyName("pa_connectTo_ms_ip")]
		[Required]
		public override string Addrs { get; set; }

		[ConfigurationKeyName("pa_connectTo_ms_port")]
		[Required]
		public override string Ports { get; set; }

		[ConfigurationKeyName("pa_type")]
		[Required]
		public string PaType { get; set; }

		[ConfigurationKeyName("cert")]
		[Required]
		public string CertificatePath { get; set; }

		[ConfigurationKeyName("cacert")]
		[Required]
		public string CaCertificatePath { get; set; }

		[ConfigurationKeyName("certPasswordSecured")]
		[Required]
		public string CertificatePasswordSecured { get; set; }

		/// <summary>
		/// Filled by BaseConfigurationInitializer with the decrypted form of
		/// CertificatePasswordSecured.
		/// </summary>
		public string CertificatePassword { get; set; } // not secured

		[ConfigurationKeyName("telemetrySettings")]
		public TelemetrySettings TelemetrySettings { get; set; }

		[ConfigurationKeyName("oneTimeInitSettings")]
		public OneTimeInitSettings OneTimeInitSettings { get; set; }

		/// <summary>
		/// Required never fails on a non-nullable int, because RequiredAttribute only rejects null
		/// or empty values. A missing key therefore leaves this default in place, and the same
		/// holds for the next two settings.
		/// </summary>
		[ConfigurationKeyName("inactivity_timeout_duration")]
		[Required]
		public int InactivityTimeoutDuration { get; set; } = 180000;

		[ConfigurationKeyName("pong_timeout_duration")]
		[Required]
		public int PongTimeoutDuration { get; set; } = 60000;

		[ConfigurationKeyName("statisticsPrintingInterval")]
		[Required]
		public int StatisticsPrintingInterval { get; set; } = 300000;

		/// <summary>
		/// Here 1 GB is 1,073,741,824 bytes, or 1024 × 1024 × 1024. The two limits below use the
		/// same binary units: 10 × 1024² and 800 × 1024².
		/// </summary>
		[ConfigurationKeyName("fileCacheSizeLimitInBytes")]
		public long FileCacheSizeLimitInBytes { get; set; } = 1_073_741_824; // 1 GB

		[ConfigurationKeyName("fileCacheMinSizeInBytes")]
		public long FileCacheMinSizeInBytes { get; set; } = 10_485_760; // 10 MB

		[ConfigurationKeyName("fileCacheMinFreeSystemMemoryInBytes")]
		public long FileCacheMinFreeSystemMemoryInBytes { get; set; } = 838_860_800; // 800 MB

		[ConfigurationKeyName("minimumTransportTimeoutInMs")]
		public int MinimumTransportTimeoutInMs { get; set; } = 60000;

		/// <summary>
		/// Five minutes expressed in seconds, which is 300.
		/// </summary>
		[ConfigurationKeyName("messageExpirationCleanupIntervalSeconds")]
		public int MessageExpirationCleanupIntervalSeconds { get; set; } = (int)TimeSpan.FromMinutes(5).TotalSeconds;

		[ConfigurationKeyName("fileStoreHttpClientPoolConnectionLifetimeMinutes")]
		public int FileStoreHttpClientPoolConnectionLifetimeMinutes { get; set; } = 120;

		/// <summary>
		/// Timeout value in seconds while downloading File(Regular File Download) from File store.
		/// Default value of 100 seconds
		/// </summary>
		[ConfigurationKeyName("fileStoreDownloadTimeoutSeconds")]
		public int FileStoreDownloadTimeoutSeconds { get; set; } = 100;

		/// <summary>
		/// Timeout value in seconds while downloading Package(OS/Platform Image Upgrade) from File store
		/// If timeout value is not configured from cloud and neither from config file then default value of 5400 seconds(90 mins) will be 
		/// used.
		/// </summary>
		[ConfigurationKeyName("installerPackageDownloadTimeoutSeconds")]
		public int InstallerPackageDownloadTimeoutSeconds { get; set; } = 5400;
	}
}
