/*
 * Turns a flags value of cluster-disabled reasons into a list of API error codes, one code per set
 * flag.
 */
using Dratavo.IoT.Common.Clusterization;

namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public static class ComponentClustersDisabledReasonHelper
{
    /// <summary>
    /// Every enum member, read once when the class is first used, so each call loops over a cached
    /// array; Enum.GetValues returns members sorted by value, which sets the output order.
    /// </summary>
    static private readonly ComponentClustersDisabledReason[] AllReasons = Enum.GetValues(typeof(ComponentClustersDisabledReason)).Cast<ComponentClustersDisabledReason>().ToArray();

    public static IEnumerable<ErrorCode> DisabledReasonsCodes(this ComponentClustersDisabledReason reasons)
    {
        var disabledReasons = new List<ErrorCode>();
        foreach (var reason in AllReasons)
        {
            // None is skipped because, if it is zero, HasFlag(None) is true for every input and
            // would add an Unknown code on each call.
            if (reason != ComponentClustersDisabledReason.None && reasons.HasFlag(reason))
            {
                ErrorCode errorCode;
                switch (reason)
                {
                    case ComponentClustersDisabledReason.ProductVersionMismatch:
                        errorCode = ErrorCode.MsClusterDisabledReasonProductVersionMismatch;
                        break;

                    case ComponentClustersDisabledReason.DatabaseNotAccessible:
                        errorCode = ErrorCode.MsClusterDisabledReasonDatabaseNotAccessible;
                        break;

                    case ComponentClustersDisabledReason.CertificateMismatch:
                        errorCode = ErrorCode.MsClusterDisabledReasonCertificateMismatch;
                        break;

                    case ComponentClustersDisabledReason.ComponentsMismatch:
                        errorCode = ErrorCode.MsClusterDisabledReasonComponentsMismatch;
                        break;

                    // Any set flag without its own case maps to MsClusterDisabledReasonUnknown,
                    // once per such flag.
                    default:
                        errorCode = ErrorCode.MsClusterDisabledReasonUnknown;
                        break;
                }
                disabledReasons.Add(errorCode);
            }
        }
        // For ProductVersionMismatch | CertificateMismatch, the list holds those two codes in enum
        // value order; with no flags set, it is empty.
        return disabledReasons;
    }
}
