/*
 * Converts a ProfileRepresentation into a serializable view. The scalar fields are copied across,
 * and each property and action entry is wrapped in its own view type under the same dictionary
 * key. Properties and Actions have no setter; they start as empty dictionaries and only the
 * converting constructor replaces them.
 */
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

#nullable enable

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Used here to model a profile response without extra properties, such as: data compliance, cluster information, etc. Only data available on the protocol adapter.
    /// </summary>
    public class ProfileRepresentationView
    {
        [JsonProperty("protocolId")]
        [JsonPropertyName("protocolId")]
        public string ProtocolId { get; set; }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonProperty("apiTypeIds")]
        [JsonPropertyName("apiTypeIds")]
        public IReadOnlyList<string> ApiTypeIds { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Only a constructor can assign this, so a view built with the parameterless constructor
        /// keeps an empty dictionary until it is populated in place.
        /// </summary>
        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public Dictionary<string, ProfilePropertyView> Properties { get; } = new();

        [JsonProperty("actions")]
        [JsonPropertyName("actions")]
        public Dictionary<string, ActionView> Actions { get; } = new();

        /// <summary>
        /// Unlike the inventory views, there is no null check, so a null profileRepresentation
        /// throws on the first member access.
        /// </summary>
        public ProfileRepresentationView(ProfileRepresentation profileRepresentation)
        {
            ProtocolId = profileRepresentation.ProtocolId;
            Id = profileRepresentation.Id;
            // ApiTypeIds is assigned by reference, so the view and the source share the same list
            // instance.
            ApiTypeIds = profileRepresentation.ApiTypeIds;
            // ToDictionary throws ArgumentNullException if the source Properties is null, and it
            // keeps each original key.
            Properties = profileRepresentation.Properties.ToDictionary(x => x.Key, x => new ProfilePropertyView(x.Value));
            Actions = profileRepresentation.Actions.ToDictionary(action => action.Key, action => new ActionView(action.Value));
            Name = profileRepresentation.Name;
        }

        public ProfileRepresentationView()
        {
        }
    }
}
