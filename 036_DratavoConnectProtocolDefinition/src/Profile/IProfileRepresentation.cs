using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    /// <summary>
    /// Defines a profile: the properties and actions a protocol or a device type offers.
    /// </summary>
    public interface IProfileRepresentation
    {
        /// <summary>
        /// Id of the protocol definition the profile belongs to
        /// </summary>
        [JsonPropertyName("protocolId")]
        string ProtocolId { get; set; }

        /// <summary>
        /// Profile identifier, the semantic entity id for a device profile
        /// </summary>
        [JsonPropertyName("id")]
        string Id { get; set; }

        /// <summary>
        /// User friendly name of the profile
        /// </summary>
        [JsonPropertyName("name")]
        string Name { get; set; }

        /// <summary>
        /// Device type ids the API reports for this profile
        /// </summary>
        [JsonPropertyName("apiTypeIds")]
        IReadOnlyList<string> ApiTypeIds { get; set; }

        /// <summary>
        /// Profile properties by id
        /// </summary>
        [JsonPropertyName("properties")]
        Dictionary<string, ProfileProperty> Properties { get; }

        /// <summary>
        /// Profile actions by id
        /// </summary>
        [JsonPropertyName("actions")]
        Dictionary<string, Actions.Action> Actions { get; }
    }
}
