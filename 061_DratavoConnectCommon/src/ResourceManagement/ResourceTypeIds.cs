/*
 * Resource identifiers tracked by telemetry and stored as ushort. The first twenty-one members
 * carry a CommonMetricInfo name built with nameof from their own member name. The last four have
 * explicit numbers and no such attribute.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.Common.ResourceManagement
{
    /// <summary>
    /// This enum is being collected by Telemetry. Do not delete or suspend legacy fields even if not relevant anymore.
    /// Otherwise telemetry system breaks
    /// </summary>
    public enum ResourceTypeIds : ushort
    {
        /// <summary>
        /// Values after zero are implicit, so each member is its position in the list. For example,
        /// Cache is 20 because it is the twenty-first member, and inserting a member above it
        /// shifts every later implicit number by one.
        /// </summary>
        [CommonMetricInfo(nameof(GeneralWorkload))]
        GeneralWorkload = 0,
        [CommonMetricInfo(nameof(FsRelatedActiveTransactions))]
        FsRelatedActiveTransactions,
        [CommonMetricInfo(nameof(LimitedConnectivityDevicesActiveTransactions))]
        LimitedConnectivityDevicesActiveTransactions,
        [CommonMetricInfo(nameof(DbRelatedOperations))]
        DbRelatedOperations,
        [CommonMetricInfo(nameof(DbRelatedWorkers))]
        DbRelatedWorkers,
        [CommonMetricInfo(nameof(ActionSchedulerQueueLength))]
        ActionSchedulerQueueLength,
        [CommonMetricInfo(nameof(SentEmailOperations))]
        SentEmailOperations,
        [CommonMetricInfo(nameof(EmailWorkers))]
        EmailWorkers,
        [CommonMetricInfo(nameof(SentSlackMessageOperations))]
        SentSlackMessageOperations,
        [CommonMetricInfo(nameof(SlackWorkers))]
        SlackWorkers,
        [CommonMetricInfo(nameof(SentSmsMessageOperations))]
        SentSmsMessageOperations,
        [CommonMetricInfo(nameof(SmsWorkers))]
        SmsWorkers,
        [CommonMetricInfo(nameof(WorkflowsWorkers))]
        WorkflowsWorkers,
        [CommonMetricInfo(nameof(CertificateGenerations))]
        CertificateGenerations ,
        [CommonMetricInfo(nameof(CertificateGenerationWorkers))]
        CertificateGenerationWorkers,
        [CommonMetricInfo(nameof(GeneralWorkloadWorkers))]
        GeneralWorkloadWorkers,
        [CommonMetricInfo(nameof(LimitedConnectivityDevicesWorkers))]
        LimitedConnectivityDevicesWorkers,
        [CommonMetricInfo(nameof(FsRelatedActiveTransactionsWorkers))]
        FsRelatedActiveTransactionsWorkers,
        [CommonMetricInfo(nameof(GoogleCloudPubSubWorkload))]
        GoogleCloudPubSubWorkload,
        [CommonMetricInfo(nameof(GoogleCloudPubSubWorkers))]
        GoogleCloudPubSubWorkers,
        [CommonMetricInfo(nameof(Cache))]
        Cache,
        /// <summary>
        /// Explicit numbering resumes at 21, right after Cache. If an implicit member were inserted
        /// earlier, Cache would become 21 and share that value with this member.
        /// </summary>
        DbConnectionsPerDevice = 21,
        DeviceLock = 22,
        MsIncomingQueueMessages = 23,
        QueuedHistoricalData = 24,
    }
}
