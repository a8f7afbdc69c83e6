/*
 * Gives a client a summary of a rule: its id, type, name, description, creator, creation date,
 * active state, inheritance source and read-only flag. It can be built directly from a Rule or
 * through the empty constructor.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities
{
    public class RuleView
    {
        /// <summary>
        /// An empty constructor so that serializers, and callers that set the properties
        /// themselves, can create an instance.
        /// </summary>
        public RuleView()
        {
        }

        /// <summary>
        /// Copies the summary fields from a Rule. ReadOnly is not set here, so it stays false until
        /// the caller assigns it. If inherited is omitted, InheritedFrom is null.
        /// </summary>
        public RuleView(Rule rule, string? inherited = null)
        {
            Id = rule.Id;
            Name = rule.Name;
            Description = rule.Description;
            CreatedBy = rule.CreatedBy;
            CreationDate = rule.CreationDate;
            RuleType = rule.RuleType;
            Active = rule.IsActive;
            InheritedFrom = inherited;
        }

        [JsonProperty("id")] // For Newtonsoft.Json
        [JsonPropertyName("id")] // For System.Text.Json
        public int Id { get; set; }

        [JsonProperty("ruleType")] // For Newtonsoft.Json
        [JsonPropertyName("ruleType")] // For System.Text.Json
        public RuleType RuleType { get; set; }

        [JsonProperty("name")] // For Newtonsoft.Json
        [JsonPropertyName("name")] // For System.Text.Json
        public string Name { get; set; }

        [JsonProperty("description")] // For Newtonsoft.Json
        [JsonPropertyName("description")] // For System.Text.Json
        public string Description { get; set; }

        /// <summary>
        /// CreatedBy goes over the wire as "user". A client must use that key, not "createdBy".
        /// </summary>
        [JsonProperty("user")] // For Newtonsoft.Json
        [JsonPropertyName("user")] // For System.Text.Json
        public int CreatedBy { get; set; }

        /// <summary>
        /// CreationDate goes over the wire as "date".
        /// </summary>
        [JsonProperty("date")] // For Newtonsoft.Json
        [JsonPropertyName("date")] // For System.Text.Json
        public DateTimeOffset CreationDate { get; set; }

        [JsonProperty("active")] // For Newtonsoft.Json
        [JsonPropertyName("active")] // For System.Text.Json
        public bool Active { get; set; }

        /// <summary>
        /// This stays null for a rule built without an inherited argument.
        /// </summary>
        [JsonProperty("inheritedFrom")] // For Newtonsoft.Json
        [JsonPropertyName("inheritedFrom")] // For System.Text.Json
        public string InheritedFrom { get; set; }

        [JsonProperty("readOnly")] // For Newtonsoft.Json
        [JsonPropertyName("readOnly")] // For System.Text.Json
        public bool ReadOnly { get; set; }
    }
}
