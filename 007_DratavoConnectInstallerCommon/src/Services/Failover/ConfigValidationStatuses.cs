/*
 * Outcomes of a config validation: success or which check failed.
 */
namespace Dratavo.Connect.Installer.Common.Services.Failover;

public enum ConfigValidationStatuses
{
	Valid,
	FailedToRequestConfig,
	VersionMismatch,
	DbConnectionFailed
}
