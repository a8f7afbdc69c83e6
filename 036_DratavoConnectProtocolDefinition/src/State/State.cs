/*
 * Holds a device's current state as state properties keyed by id, plus optional semantic tags.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;


namespace Dratavo.Connect.ProtocolDefinitions.Models.State
{
    /// <summary>
    /// Mutable state
    /// </summary>
    public class State : IState
    {
        [DataMember(Name = "properties"), JsonPropertyName("properties")]
        public Dictionary<string, StateProperty> Properties { get; set; } = new Dictionary<string, StateProperty>();

        [JsonPropertyName("semanticTags")]
        public List<SemanticTag> SemanticTags { get; set; }

        /// <summary>
        /// Looks only at Properties, so a state with tags but no properties counts as empty; throws
        /// if Properties is null.
        /// </summary>
        public bool IsEmpty()
        {
            return Properties.Count == 0;
        }
    }
}
