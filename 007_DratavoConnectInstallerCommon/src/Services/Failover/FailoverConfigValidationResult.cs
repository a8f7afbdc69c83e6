/*
 * Bundles a failover validation outcome: the status, the parameters used, any fetched
 * configuration, and the message from the last failed check.
 */
namespace Dratavo.Connect.Installer.Common.Services.Failover;

public class FailoverConfigValidationResult
{
    public ConfigValidationStatuses ResultStatus { get; set; }
    public FailoverConfigValidationParams ValidationParams { get; set; }
    public FailoverConfigInformation ConfigInformation { get; set; }
    public string FailDetails { get; set; }
}
