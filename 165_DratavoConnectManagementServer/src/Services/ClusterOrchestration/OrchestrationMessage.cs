/*
 * Defines the JSON message exchanged between cluster nodes and converts it to and from UTF-8
 * bytes. Deserialize reads the current shape. When HealthStatus is missing, it reparses the same
 * bytes with an older class whose health data sits in three flat properties, and copies those into
 * a new HealthStatus. Serialize writes the current shape.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Text.Json;
using System.Xml.Serialization;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class OrchestrationMessage
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(OrchestrationMessage));

        /// <summary>
        /// Id and ResponseForId are nullable, and ToString prints a missing one as 0.
        /// </summary>
        public uint? Id { get; set; }
        public uint? ResponseForId { get; set; }
        public OrchestrationMessageTypeId TypeId { get; set; }
        public string SenderId { get; set; }
        public int? PeriodSec { get; set; }
        public HealthStatusInternalView HealthStatus { get; set; }
        public Dictionary<string, string> AppSettingOverrides { get; set; }
        public bool? AppSettingIgnoreErrors { get; set; }
        public AppSettingOverridesValidationResult AppSettingOverridesResult { get; set; }
        public string ErrorInfo { get; set; }


        public static byte[] Serialize(OrchestrationMessage message)
        {
            return JsonSerializer.SerializeToUtf8Bytes(message);
        }

        public static OrchestrationMessage Deserialize(byte[] data)
        {
            var newMessage = JsonSerializer.Deserialize<OrchestrationMessage>(data);

            // A payload in the flat layout has no HealthStatus object, so the flat fields are
            // mapped over. A payload with neither layout still ends up with an empty HealthStatus
            // rather than null.
            if (newMessage.HealthStatus == null)
            {
                try
                {
                    var oldMessage = OrchestrationMessage202501.Deserialize(data);

                    newMessage.HealthStatus = new HealthStatusInternalView();

                    if (oldMessage.HealthCheckRunStatus.HasValue)
                    {
                        newMessage.HealthStatus.RunningStatus = oldMessage.HealthCheckRunStatus.Value;
                    }

                    if (oldMessage.HealthCheckLastCompletionTime.HasValue)
                    {
                        newMessage.HealthStatus.LastCompletionTime = oldMessage.HealthCheckLastCompletionTime.Value;
                    }

                    if (oldMessage.HealthCheckLastStartTime.HasValue)
                    {
                        newMessage.HealthStatus.LastStartTime = oldMessage.HealthCheckLastStartTime.Value;
                    }
                }
                catch (Exception ex)
                {
                    // If the second parse throws, the error is logged and HealthStatus stays null,
                    // while the rest of the message is still returned.
                    Log.Error(ex, "error trying to parse old message");
                }
            }

            return newMessage;
        }

        public override string ToString()
        {
            return $"Id = {Id.GetValueOrDefault()}, ResponseForId = {ResponseForId.GetValueOrDefault()}, TypeId = {TypeId}, SenderId = {SenderId}";
        }
    }

    /// <summary>
    /// Older message layout read by OrchestrationMessage.Deserialize. It matches the current layout
    /// except that health information is held in three flat nullable properties instead of a
    /// HealthStatus object.
    /// </summary>
    internal class OrchestrationMessage202501
    {
        public uint? Id { get; set; }
        public uint? ResponseForId { get; set; }
        public OrchestrationMessageTypeId TypeId { get; set; }
        public string SenderId { get; set; }
        public int? PeriodSec { get; set; }
        public DateTimeOffset? HealthCheckLastCompletionTime { get; set; }
        public DateTimeOffset? HealthCheckLastStartTime { get; set; }
        public HealthCheckRunStatus? HealthCheckRunStatus { get; set; }
        public Dictionary<string, string> AppSettingOverrides { get; set; }
        public bool? AppSettingIgnoreErrors { get; set; }
        public AppSettingOverridesValidationResult AppSettingOverridesResult { get; set; }
        public string ErrorInfo { get; set; }


        public static byte[] Serialize(OrchestrationMessage202501 message)
        {
            return JsonSerializer.SerializeToUtf8Bytes(message);
        }

        public static OrchestrationMessage202501 Deserialize(byte[] data)
        {
            return JsonSerializer.Deserialize<OrchestrationMessage202501>(data);
        }

        public override string ToString()
        {
            return $"Id = {Id.GetValueOrDefault()}, ResponseForId = {ResponseForId.GetValueOrDefault()}, TypeId = {TypeId}, SenderId = {SenderId}";
        }
    }
}
