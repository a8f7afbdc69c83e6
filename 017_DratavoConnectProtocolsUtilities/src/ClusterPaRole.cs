/*
 * Three cluster roles for a PA; the zero default is Worker.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public enum ClusterPaRole
    {
        Worker,
        Boss,
        Standalone,
    }
}
