/*
 * Defines one action of a device profile as a JSON-mapped record, covering its identity, flags,
 * priority and named inputs. Clone gives an action whose input dictionary can be changed or edited
 * without touching the source, which is what ProfileRepresentation's copy constructor relies on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Actions
{
    public sealed class Action : IAction
    {
        [JsonPropertyName("id")]
        public string Id {get;set;}
        [JsonPropertyName("name")]
        public string Name {get;set;}
        [JsonPropertyName("hint")]
        public string Hint { get; set; }
        [JsonPropertyName("severity")]
        public Severity Severity {get;set;}
        [JsonPropertyName("isEvent")]
        public bool IsEvent { get; set; }
        [JsonPropertyName("isAbstract")]
        public bool IsAbstract {get;set;}
        [JsonPropertyName("isInherited")]
        public bool IsInherited {get;set;}
        [JsonPropertyName("hasConversion")]
        public bool HasConversion { get; set; }
        [JsonPropertyName("hidden")]
        public bool Hidden {get;set;}
        [JsonPropertyName("instanceIdRequired")]
        public bool InstanceIdRequired {get;set;}
        [JsonPropertyName("isActionAbstract")]
        public bool IsActionAbstract {get;set;}
        [JsonPropertyName("isLongRunning")]
        public bool IsLongRunning {get;set;}
        [JsonPropertyName("isPingAction")]
        public bool IsPingAction {get;set;}
        [JsonPropertyName("overrides")]
        public List<string> Overrides {get;set;}
        [JsonPropertyName("actionSemanticType")]
        public ActionSemanticType ActionSemanticType { get; set; }
        [JsonPropertyName("inputs")]
        public Dictionary<string, Actions.ActionInput> Inputs { get; set; } = new Dictionary<string, ActionInput>();
        [JsonPropertyName("priority")]
        public Priorities? Priority { get; set; }

        /// <summary>
        /// Has no JsonPropertyName attribute, so its JSON name follows the serializer's naming
        /// policy rather than a fixed key.
        /// </summary>
        public bool IsDataCollection { get; set; }

        public Action Clone()
        {
            // MemberwiseClone is shallow: Overrides, Severity, ActionSemanticType and every other
            // reference are still shared with the source.
            Action clone = (Action)MemberwiseClone();
            // Only Inputs is rebuilt, with each value cloned through ActionInput.Clone, so every
            // value in the dictionary must be non-null.
            clone.Inputs = Inputs.ToDictionary(x => x.Key, x => x.Value.Clone());
            return clone;
        }

        public override string ToString()
        {
            // A null Priority prints as "-", e.g. Id "a1" with no priority gives "Action Id:a1
            // prty:-".
            return $"{nameof(Action)} Id:{Id} prty:{Priority?.ToString() ?? "-"}";
        }
    }
}
