/*
 * Compliance state, with Pending as the zero default.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ComplianceStatus
    {
        Pending,
        Compliant,
        NonCompliant
    }
}
