/*
 * Bundles the validation status, the parameters used, any fetched configuration and a failure
 * message. FailDetails stays null when the status is Valid.
 */
namespace Dratavo.IoT.Installer.Common.Services.Failover
{
    public class FailoverConfigValidationResult
    {
        public ConfigValidationStatuses ResutStatus { get; set; }
        public FailoverConfigValidationParams ValidationParams { get; set; }
        public FailoverConfigInformation ConfigInformation { get; set; }
        public string FailDetails { get; set; }
    }
}
