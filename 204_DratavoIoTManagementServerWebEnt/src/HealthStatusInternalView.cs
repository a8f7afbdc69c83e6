/*
 * Extends HealthCheckState with the run status, start and completion times, cluster state,
 * failover type and the error codes listed as reasons against failover. Both JSON libraries
 * serialize these under the same names. The HealthStatusView classes take this type in their
 * constructors and copy these extra members. Clone builds a separate instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthStatusInternalView : HealthCheckState
{
    [JsonProperty("runningStatus")]
    [JsonPropertyName("runningStatus")]
    public HealthCheckRunStatus RunningStatus { get; set; }

    [JsonProperty("lastStartTime")]
    [JsonPropertyName("lastStartTime")]
    public DateTimeOffset? LastStartTime { get; set; }

    [JsonProperty("lastCompletionTime")]
    [JsonPropertyName("lastCompletionTime")]
    public DateTimeOffset? LastCompletionTime { get; set; }

    [JsonProperty("clusterMsStatus")]
    [JsonPropertyName("clusterMsStatus")]
    public ClusterMsHealthStatus? ClusterMsHealthStatus
    {
        get;
        set;
    }

    [JsonProperty("clusterMsFailoverType")]
    [JsonPropertyName("clusterMsFailoverType")]
    public ClusterMsHealthFailoverType ClusterMsHealthFailoverType
    {
        get;
        set;
    }

    [JsonProperty("notReadyForFailoverReasonsCodes")]
    [JsonPropertyName("notReadyForFailoverReasonsCodes")]
    public IEnumerable<ErrorCode> NotReadyForFailoverReasonsCodes
    {
        get;
        set;
    }

    public HealthStatusInternalView Clone()
    {
        // ToList copies the reason codes into a new list, so the clone does not share the original
        // sequence, and a lazily evaluated sequence is enumerated once here.
        var clone = new HealthStatusInternalView
        {
            RunningStatus = RunningStatus,
            LastStartTime = LastStartTime,
            LastCompletionTime = LastCompletionTime,
            ClusterMsHealthStatus = ClusterMsHealthStatus,
            ClusterMsHealthFailoverType = ClusterMsHealthFailoverType,
            NotReadyForFailoverReasonsCodes = NotReadyForFailoverReasonsCodes?.ToList()
        };
        // The inherited HealthCheckState members are left to the base Clone overload, which
        // receives the new instance after the members above are set.
        base.Clone(clone);
        return clone;
    }
}
