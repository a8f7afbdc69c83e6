/*
 * Extends HealthCheckStateViewV1 with the run, timing, cluster and failover data of a
 * HealthStatusInternalView, under the same JSON names the internal type uses.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthStatusView : HealthCheckStateViewV1
{
    public HealthStatusView()
    {
    }

    /// <summary>
    /// The base constructor receives hsv before the null check below runs, so that check guards
    /// only the copies made in this body.
    /// </summary>
    public HealthStatusView(HealthStatusInternalView hsv) : base(hsv)
    {
        // With a null argument, the added properties keep their default values and only the base
        // constructor's handling applies.
        if (hsv == null)
        {
            return;
        }

        RunningStatus = hsv.RunningStatus;
        LastStartTime = hsv.LastStartTime;
        LastCompletionTime = hsv.LastCompletionTime;
        ClusterMsHealthStatus = hsv.ClusterMsHealthStatus;
        ClusterMsHealthFailoverType = hsv.ClusterMsHealthFailoverType;
        // The same sequence object is assigned rather than copied, so the view and its source
        // share it, unlike the list made by Clone.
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
