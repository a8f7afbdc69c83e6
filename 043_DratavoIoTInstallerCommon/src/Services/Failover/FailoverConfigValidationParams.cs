/*
 * Holds the expected product version, which is compared case-insensitively with the version the
 * remote instance reports.
 */
namespace Dratavo.IoT.Installer.Common.Services.Failover
{
    public class FailoverConfigValidationParams
    {
        public string ExpectedVersion { get; set; }
    }
}
