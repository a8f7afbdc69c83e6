/*
 * Rollback operation kinds; only Unknown exists, which is also the zero default.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon.Rollback
{
    public enum RollbackOperation
    {
        Unknown
    }
}
