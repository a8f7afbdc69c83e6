/*
 * Adds the HealthStatusInternalView run, timing, cluster and failover members to
 * HealthCheckStateViewV2, so the base constructor's rules still apply. Disabled components get a
 * null status, and Instance and ClusterPlugin sub-components are nested as dependents.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthStatusViewV2 : HealthCheckStateViewV2
{
    public HealthStatusViewV2()
    {
    }

    /// <summary>
    /// There is no null check here, unlike HealthStatusView. A null hsv throws
    /// NullReferenceException inside the base constructor, before this body runs.
    /// </summary>
    public HealthStatusViewV2(HealthStatusInternalView hsv) : base(hsv)
    {
        RunningStatus = hsv.RunningStatus;
        LastStartTime = hsv.LastStartTime;
        LastCompletionTime = hsv.LastCompletionTime;
        ClusterMsHealthStatus = hsv.ClusterMsHealthStatus;
        ClusterMsHealthFailoverType = hsv.ClusterMsHealthFailoverType;
        // The reason codes are shared with hsv by reference rather than copied into a new list as
        // Clone does.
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
