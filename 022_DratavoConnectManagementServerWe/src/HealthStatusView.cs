/*
 * Extends the HealthCheckState record with run status, start and completion times, and cluster
 * failover details, and clones both layers of the extended record. Three views turn that record
 * into the V1, V2 and V3 API shapes. Each view first passes the record to its base view
 * constructor, which copies the shared health fields and sub-components. It then copies the six
 * extra fields itself. The extra properties are declared again in each view class under the same
 * JSON names as the internal record.
 */
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Internal health record with six extra fields that each view class below copies on top of the
    /// shared health fields.
    /// </summary>
    public class HealthStatusInternalView : HealthCheckState
    {
        [Newtonsoft.Json.JsonProperty("runningStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("runningStatus")]
        public HealthCheckRunStatus RunningStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("lastStartTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastStartTime")]
        public DateTimeOffset? LastStartTime { get; set; }

        [Newtonsoft.Json.JsonProperty("lastCompletionTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastCompletionTime")]
        public DateTimeOffset? LastCompletionTime { get; set; }

        /// <summary>
        /// Nullable, so a record may carry no cluster status; without a null-ignore setting, it is
        /// written as null under default serializer settings.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("clusterMsStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsStatus")]
        public ClusterMsHealthStatus? ClusterMsHealthStatus { get; set; }

        /// <summary>
        /// These enums carry no string-converter attribute, unlike the enum properties of the V2
        /// and V3 base views. Whether they appear as numbers or names depends on the serializer
        /// settings in use.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("clusterMsFailoverType")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsFailoverType")]
        public ClusterMsHealthFailoverType ClusterMsHealthFailoverType { get; set; }

        [Newtonsoft.Json.JsonProperty("notReadyForFailoverReasonsCodes")]
        [System.Text.Json.Serialization.JsonPropertyName("notReadyForFailoverReasonsCodes")]
        public IEnumerable<ErrorCode> NotReadyForFailoverReasonsCodes { get; set; }

        /// <summary>
        /// Declared with new, so it hides rather than overrides any inherited Clone. Only calls
        /// made through a HealthStatusInternalView-typed reference reach this method.
        /// </summary>
        public new HealthStatusInternalView Clone()
        {
            // ToList copies the reason codes into a new list, so later changes to this record's
            // sequence do not reach the clone; a null sequence stays null.
            HealthStatusInternalView clonedHealthStatusInternalView = new HealthStatusInternalView
            {
                RunningStatus = RunningStatus,
                LastStartTime = LastStartTime,
                LastCompletionTime = LastCompletionTime,
                ClusterMsHealthStatus = this.ClusterMsHealthStatus,
                ClusterMsHealthFailoverType = this.ClusterMsHealthFailoverType,
                NotReadyForFailoverReasonsCodes = NotReadyForFailoverReasonsCodes?.ToList()
            };

            // The inherited health fields are filled in on the same new instance by the base
            // overload that takes a target. That instance is what gets returned.
            base.Clone(clonedHealthStatusInternalView);

            return clonedHealthStatusInternalView;
        }
    }

    /// <summary>
    /// V1 API form of the internal record.
    /// </summary>
    public class HealthStatusView : HealthCheckStateViewV1
    {
        public HealthStatusView()
        {

        }

        /// <summary>
        /// The base constructor runs before the null check, so a null argument reaches
        /// HealthCheckStateViewV1 first. If it gets past that, the early return leaves the six
        /// extra fields at their defaults.
        /// </summary>
        public HealthStatusView(HealthStatusInternalView hsv)
        : base(hsv)
        {
            if (hsv == null)
            {
                return;
            }

            RunningStatus = hsv.RunningStatus;
            LastStartTime = hsv.LastStartTime;
            LastCompletionTime = hsv.LastCompletionTime;
            ClusterMsHealthStatus = hsv.ClusterMsHealthStatus;
            ClusterMsHealthFailoverType = hsv.ClusterMsHealthFailoverType;
            // Assigned by reference, so the view and the internal record share one enumerable
            // object. Clone, by contrast, copies it with ToList.
            NotReadyForFailoverReasonsCodes = hsv.NotReadyForFailoverReasonsCodes;
        }

        [Newtonsoft.Json.JsonProperty("runningStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("runningStatus")]
        public HealthCheckRunStatus RunningStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("lastStartTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastStartTime")]
        public DateTimeOffset? LastStartTime { get; set; }

        [Newtonsoft.Json.JsonProperty("lastCompletionTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastCompletionTime")]
        public DateTimeOffset? LastCompletionTime { get; set; }

        [Newtonsoft.Json.JsonProperty("clusterMsStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsStatus")]
        public ClusterMsHealthStatus? ClusterMsHealthStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("clusterMsFailoverType")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsFailoverType")]
        public ClusterMsHealthFailoverType ClusterMsHealthFailoverType { get; set; }

        [Newtonsoft.Json.JsonProperty("notReadyForFailoverReasonsCodes")]
        [System.Text.Json.Serialization.JsonPropertyName("notReadyForFailoverReasonsCodes")]
        public IEnumerable<ErrorCode> NotReadyForFailoverReasonsCodes { get; set; }
    }

    /// <summary>
    /// V2 API form of the internal record.
    /// </summary>
    public class HealthStatusViewV2 : HealthCheckStateViewV2
    {
        public HealthStatusViewV2()
        {
        }

        /// <summary>
        /// There is no null check here. The V2 base constructor reads hsv's fields at once, so hsv
        /// must not be null.
        /// </summary>
        public HealthStatusViewV2(HealthStatusInternalView hsv)
            : base(hsv)
        {
            // These assignments run after the base constructor has already built the
            // sub-components. Those children are plain HealthCheckStateViewV2 objects, so they
            // never carry these six extra fields.
            RunningStatus = hsv.RunningStatus;
            LastStartTime = hsv.LastStartTime;
            LastCompletionTime = hsv.LastCompletionTime;
            ClusterMsHealthStatus = hsv.ClusterMsHealthStatus;
            ClusterMsHealthFailoverType = hsv.ClusterMsHealthFailoverType;
            NotReadyForFailoverReasonsCodes = hsv.NotReadyForFailoverReasonsCodes;
        }

        [Newtonsoft.Json.JsonProperty("runningStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("runningStatus")]
        public HealthCheckRunStatus RunningStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("lastStartTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastStartTime")]
        public DateTimeOffset? LastStartTime { get; set; }

        [Newtonsoft.Json.JsonProperty("lastCompletionTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastCompletionTime")]
        public DateTimeOffset? LastCompletionTime { get; set; }

        [Newtonsoft.Json.JsonProperty("clusterMsStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsStatus")]
        public ClusterMsHealthStatus? ClusterMsHealthStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("clusterMsFailoverType")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsFailoverType")]
        public ClusterMsHealthFailoverType ClusterMsHealthFailoverType { get; set; }

        [Newtonsoft.Json.JsonProperty("notReadyForFailoverReasonsCodes")]
        [System.Text.Json.Serialization.JsonPropertyName("notReadyForFailoverReasonsCodes")]
        public IEnumerable<ErrorCode> NotReadyForFailoverReasonsCodes { get; set; }
    }

    /// <summary>
    /// V3 API form of the internal record.
    /// </summary>
    public class HealthStatusViewV3 : HealthCheckStateViewV3
    {
        public HealthStatusViewV3()
        {
        }

        /// <summary>
        /// hsv must not be null, because the V3 base constructor reads its fields before this body
        /// runs. Its children come from HealthCheckStateMapper and are not HealthStatusViewV3
        /// objects.
        /// </summary>
        public HealthStatusViewV3(HealthStatusInternalView hsv)
            : base(hsv)
        {
            RunningStatus = hsv.RunningStatus;
            LastStartTime = hsv.LastStartTime;
            LastCompletionTime = hsv.LastCompletionTime;
            ClusterMsHealthStatus = hsv.ClusterMsHealthStatus;
            ClusterMsHealthFailoverType = hsv.ClusterMsHealthFailoverType;
            // Shares the same enumerable object as the internal record, as in the other views.
            NotReadyForFailoverReasonsCodes = hsv.NotReadyForFailoverReasonsCodes;
        }

        [Newtonsoft.Json.JsonProperty("runningStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("runningStatus")]
        public HealthCheckRunStatus RunningStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("lastStartTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastStartTime")]
        public DateTimeOffset? LastStartTime { get; set; }

        [Newtonsoft.Json.JsonProperty("lastCompletionTime")]
        [System.Text.Json.Serialization.JsonPropertyName("lastCompletionTime")]
        public DateTimeOffset? LastCompletionTime { get; set; }

        [Newtonsoft.Json.JsonProperty("clusterMsStatus")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsStatus")]
        public ClusterMsHealthStatus? ClusterMsHealthStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("clusterMsFailoverType")]
        [System.Text.Json.Serialization.JsonPropertyName("clusterMsFailoverType")]
        public ClusterMsHealthFailoverType ClusterMsHealthFailoverType { get; set; }

        [Newtonsoft.Json.JsonProperty("notReadyForFailoverReasonsCodes")]
        [System.Text.Json.Serialization.JsonPropertyName("notReadyForFailoverReasonsCodes")]
        public IEnumerable<ErrorCode> NotReadyForFailoverReasonsCodes { get; set; }
    }
}
