/*
 * Turns a protocol profile representation into its web form. Each property and action becomes its
 * own view under the original key, and the protocol id, profile id, API type ids and name are
 * copied across. The parameterless constructor leaves both dictionaries empty.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ProfileRepresentationView
    {
        /// <summary>
        /// Properties and Actions are get-only, but a constructor may still assign them, and these
        /// assignments replace the empty initial dictionaries. Nothing is null-checked, so a null
        /// profile or null Properties or Actions throws.
        /// </summary>
        public ProfileRepresentationView(ProfileRepresentation profileRepresentation)
        {
            ProtocolId = profileRepresentation.ProtocolId;
            Id = profileRepresentation.Id;
            // The view keeps the same list instance as the profile, so the two share it.
            ApiTypeIds = profileRepresentation.ApiTypeIds;
            // ToDictionary builds a new dictionary with the default string comparer, whatever
            // comparer the source used.
            Properties = profileRepresentation.Properties.ToDictionary(x => x.Key, x => new ProfilePropertyView(x.Value));
            Actions = profileRepresentation.Actions.ToDictionary(action => action.Key, action => new ActionView(action.Value));
            Name = profileRepresentation.Name;
        }

        public ProfileRepresentationView()
        {
        }

        [JsonProperty("properties")]
        [JsonPropertyName("properties")]
        public Dictionary<string, ProfilePropertyView> Properties { get; } = [];

        [JsonProperty("actions")]
        [JsonPropertyName("actions")]
        public Dictionary<string, ActionView> Actions { get; } = [];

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
    }
}
