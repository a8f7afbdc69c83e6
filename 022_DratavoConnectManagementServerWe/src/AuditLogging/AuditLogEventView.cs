/*
 * Carries one audit log entry to clients as a settable object whose properties have matching
 * Newtonsoft.Json and System.Text.Json camelCase names.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;

public class AuditLogEventView
{
    /// <summary>
    /// Timestamp and UserId keep their defaults, DateTimeOffset.MinValue and 0, if they are never
    /// set, because the class has no constructor that fills them.
    /// </summary>
    [JsonProperty("timestamp")]
    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonProperty("userId")]
    [JsonPropertyName("userId")]
    public int UserId { get; set; }

    [JsonProperty("userName")]
    [JsonPropertyName("userName")]
    public string UserName { get; set; }

    [JsonProperty("source")]
    [JsonPropertyName("source")]
    public AuditSource Source { get; set; }

    [JsonProperty("action")]
    [JsonPropertyName("action")]
    public AuditAction Action { get; set; }

    [JsonProperty("description")]
    [JsonPropertyName("description")]
    public string Description { get; set; }
}
