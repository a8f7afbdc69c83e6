/*
 * Holds the ONVIF engine's timing settings, bound from the configuration keys named in each
 * ConfigurationKeyName attribute; the engine runner reads them through IOnvifMainEngineParameters.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	public class OnvifConfiguration : BaseConfiguration, IOnvifMainEngineParameters
	{
		/// <summary>
		/// Units differ from setting to setting and follow the name suffix: 300 * 1000 here is
		/// 300,000 ms, while the upload timeout below is a plain 300 in seconds.
		/// </summary>
		[ConfigurationKeyName("alertIntervalInMs")]
		[Required]
		public int AlertIntervalInMs { get; set; } = 300 * 1000; // 5 minutes

		[ConfigurationKeyName("firmwareUpdateVersionCheckIntervalInSeconds")]
		[Required]
		public int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; } = 60; // 1 minute

		[ConfigurationKeyName("firmwareUpdateVersionCheckTimeoutInSeconds")]
		[Required]
		public int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; } = 1 * 3600; // 1 hour

		[ConfigurationKeyName("firmwareUpdateTimeWaitBeforeCheckMs")]
		[Required]
		public int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; } = 1 * 60 * 1000; // 1 minutes

		[ConfigurationKeyName("firmwareUploadTransportTimeoutSec")]
		[Required]
		public int FirmwareUploadTransportTimeoutSec { get; set; } = 300; // 5 minutes
	}
}
