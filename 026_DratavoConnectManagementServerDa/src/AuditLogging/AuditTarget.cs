namespace Dratavo.Connect.ManagementServer.DataStructures.AuditLogging
{
    /// <summary>
    /// One entity an audit log entry refers to (a row of the AuditTargets table).
    /// </summary>
    public record AuditTarget(int TargetId, AuditTargetType TargetType);
}
