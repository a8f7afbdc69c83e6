/*
 * Health check run progress, written by name in both JSON libraries.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public enum HealthCheckRunStatus
    {
        /// <summary>
        /// NotStarted is 0, the default for an unset field.
        /// </summary>
        NotStarted,
        InProgress,
        Complete,
        FailedToComplete
    }
}
