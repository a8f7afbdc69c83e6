/*
 * Extends the base engine parameters with the ONVIF alert interval and firmware update timing
 * values; only the alert interval is read-only here.
 */
namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    using Dratavo.IoT.Protocols.Stacks.Base;

    public interface IOnvifMainEngineParameters : IMainEngineParameters
    {
        int AlertIntervalInMs { get; }
        int FirmwareUpdateVersionCheckIntervalInSeconds { get; set; }
        int FirmwareUpdateVersionCheckTimeoutInSeconds { get; set; }
        int FirmwareUpdateTimeWaitBeforeCheckMs { get; set; }
        int FirmwareUploadTransportTimeoutSec { get; set; }
    }
}
