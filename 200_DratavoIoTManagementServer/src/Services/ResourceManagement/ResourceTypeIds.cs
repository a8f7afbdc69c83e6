/*
 * Resource types stored as ushort and numbered 0 to 4 in declaration order, so reordering changes
 * their values. Each carries a metric info attribute whose string matches its member name.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

public enum ResourceTypeIds : ushort
{
    [CommonMetricInfo("GeneralWorkload")]
    GeneralWorkload,

    [CommonMetricInfo("FsRelatedActiveTransactions")]
    FsRelatedActiveTransactions,

    [CommonMetricInfo("LimitedConnectivityDevicesActiveTransactions")]
    LimitedConnectivityDevicesActiveTransactions,

    [CommonMetricInfo("DbRelatedOperations")]
    DbRelatedOperations,

    [CommonMetricInfo("DbRelatedWorkers")]
    DbRelatedWorkers
}
