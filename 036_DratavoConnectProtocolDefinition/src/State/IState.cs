using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ProtocolDefinitions.Models.State
{
    /// <summary>
    /// Defines a state property schema
    /// </summary>
    public interface IStateProperty : IProperty
    {
        /// <summary>
        /// Property identifier which contains the definition
        /// </summary>
        [JsonPropertyName("profilePropertyId")]
        string ProfilePropertyId { get; set; }

        /// <summary>
        /// Optional Value of the property
        /// </summary>
        [JsonPropertyName("value")]
        string Value { get; set; }
    }

    /// <summary>
    /// Defines the state of a resource
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// List of semantic tags that this resource supports
        /// </summary>
        List<SemanticTag> SemanticTags { get; set; }

        /// <summary>
        /// List of state properties
        /// </summary>
        Dictionary<string, StateProperty> Properties { get; }

        /// <summary>
        /// Returns true if this state has 0 state properties defined
        /// </summary>
        /// <returns></returns>
        bool IsEmpty();
    }
}
