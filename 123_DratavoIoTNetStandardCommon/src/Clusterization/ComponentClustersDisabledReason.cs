using System;

namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// This enum contains the different reasons a cluster can be disabled
    /// </summary>
    [Flags]
    public enum ComponentClustersDisabledReason : long
    {
        /// <summary>
        /// Values are bit flags, so several reasons can be combined and checked with HasFlag; AllOk
        /// is the absence of every flag.
        /// </summary>
        AllOk = 0,
        ProductVersionMismatch = 1,
        DatabaseNotAccessible = 2,
        CertificatesMismatch = 4,
        ComponentsMismatch = 8
    }
}
