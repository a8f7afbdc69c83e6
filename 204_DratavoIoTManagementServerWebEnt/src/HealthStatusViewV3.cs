/*
 * Adds the HealthStatusInternalView run, timing, cluster and failover members to
 * HealthCheckStateViewV3. That constructor copies the shared health fields and maps sub-components
 * through HealthCheckStateMapper. The JSON names of the added members match those of
 * HealthStatusViewV2.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthStatusViewV3 : HealthCheckStateViewV3
{
    public HealthStatusViewV3()
    {
    }

    /// <summary>
    /// hsv must not be null, because the base constructor reads its fields first and would throw
    /// NullReferenceException before this body runs.
    /// </summary>
    public HealthStatusViewV3(HealthStatusInternalView hsv) : base(hsv)
    {
        RunningStatus = hsv.RunningStatus;
        LastStartTime = hsv.LastStartTime;
        LastCompletionTime = hsv.LastCompletionTime;
        ClusterMsHealthStatus = hsv.ClusterMsHealthStatus;
        ClusterMsHealthFailoverType = hsv.ClusterMsHealthFailoverType;
        // Both objects refer to one sequence here, whereas Clone copies it into a new list.
        NotReadyForFailoverReasonsCodes = hsv.NotReadyForFailoverReasonsCodes;
    }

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
}
