/*
 * Identifies the tracked resources and declares how their levels are reported. Each
 * ResourceTypeIds member carries a CommonMetricInfo attribute whose text repeats the member name.
 * A tracker either shifts a resource by a signed delta or overwrites it with an absolute value.
 */
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.Common.ResourceManagement;

/// <summary>
/// The values are implicit, starting at 0 for GeneralWorkload and counting up in declaration order,
/// so inserting or reordering a member renumbers every member after it. The ushort backing allows
/// up to 65536 ids.
/// </summary>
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
    DbRelatedWorkers,
    [CommonMetricInfo("ActionSchedulerQueueLength")]
    ActionSchedulerQueueLength,
    [CommonMetricInfo("SentEmailOperations")]
    SentEmailOperations,
    [CommonMetricInfo("EmailWorkers")]
    EmailWorkers,
    [CommonMetricInfo("SentSlackMessageOperations")]
    SentSlackMessageOperations,
    [CommonMetricInfo("SlackWorkers")]
    SlackWorkers,
    [CommonMetricInfo("SentSmsMessageOperations")]
    SentSmsMessageOperations,
    [CommonMetricInfo("SmsWorkers")]
    SmsWorkers,
    [CommonMetricInfo("WorkflowsWorkers")]
    WorkflowsWorkers,
    [CommonMetricInfo("CertificateGenerations")]
    CertificateGenerations,
    [CommonMetricInfo("CertificateGenerationWorkers")]
    CertificateGenerationWorkers,
    [CommonMetricInfo("GeneralWorkloadWorkers")]
    GeneralWorkloadWorkers,
    [CommonMetricInfo("LimitedConnectivityDevicesWorkers")]
    LimitedConnectivityDevicesWorkers,
    [CommonMetricInfo("FsRelatedActiveTransactionsWorkers")]
    FsRelatedActiveTransactionsWorkers,
}

public interface IResourceTracker
{
    void ChangeResource(ResourceTypeIds id, long delta);
    void SetResource(ResourceTypeIds id, long value);
}
