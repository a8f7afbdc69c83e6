using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Status of Health Check report generation
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum HealthCheckRunStatus
    {
        /// <summary>
        /// Report not started yet
        /// </summary>
        NotStarted,
        /// <summary>
        /// Report was initiated and is in progress
        /// </summary>
        InProgress,
        /// <summary>
        /// Report is completed successfully
        /// </summary>
        Complete,
        /// <summary>
        /// Report failed to be generated due to some error
        /// </summary>
        FailedToComplete
    }
}
