/*
 * Result of a check that reports only whether audit logging handling is required.
 */
namespace Dratavo.Connect.ManagementServer.Services.AuditLogging;

public interface IAuditLoggingHandlingRequiredCheckResult
{
    bool HandlingRequired { get; }
}
