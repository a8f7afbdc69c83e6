/*
 * Copies the audit logging flag from the stored AuditLogConfig into a form both JSON serializers
 * read and write under the key enabled.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    /// <summary>
    /// Turns audit logging on or off.
    /// </summary>
    public class AuditLogConfigView
    {
        public AuditLogConfigView()
        {
        }

        /// <summary>
        /// config must not be null.
        /// </summary>
        public AuditLogConfigView(AuditLogConfig config)
        {
            Enabled = config.Enabled;
        }

        [JsonProperty("enabled")]
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }
    }
}
