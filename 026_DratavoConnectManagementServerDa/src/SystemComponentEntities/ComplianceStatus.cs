/*
 * Compliance state; Pending is the default 0, then Compliant is 1 and NonCompliant 2.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ComplianceStatus
    {
        Pending = 0,
        Compliant,
        NonCompliant
    }
}
