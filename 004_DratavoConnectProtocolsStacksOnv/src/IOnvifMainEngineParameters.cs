/*
 * Declares the ONVIF engine's configuration: the base engine parameters plus the alert interval
 * and the timing limits for firmware update checks and uploads.
 */
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	public interface IOnvifMainEngineParameters: IMainEngineParameters
	{
		/// <summary>
		/// Read-only here, unlike the four firmware values below, which also have setters.
		/// </summary>
		int AlertIntervalInMs { get; }
		int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; }
		int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; }
		int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; }
		int FirmwareUploadTransportTimeoutSec { get; set; }
	}
}
