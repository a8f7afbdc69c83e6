/*
 * Three-outcome truncation result, with Success fixed at zero.
 */
namespace Dratavo.IoT.NetStandardCommon.Archival
{
    public enum TruncationStatusCode
    {
        Success = 0,
        TruncationNotRequired,
        Failure
    }
}
