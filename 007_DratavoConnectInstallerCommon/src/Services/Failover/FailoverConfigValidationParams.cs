/*
 * Carries the product version the active instance must report; it is compared case-insensitively.
 */
namespace Dratavo.Connect.Installer.Common.Services.Failover;

public class FailoverConfigValidationParams
{
    public string ExpectedVersion { get; set; }
}
