/*
 * Converts a protocol Action into its view. Each input becomes an ActionInputView under the same
 * key, the plain fields are copied, and the flag-style semantic type is reduced to one view value
 * by ActionSemanticTypeHelper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Parser;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// View model class for Actions
    /// </summary>
    public class ActionView
    {
        [JsonProperty("inputs")]
        [JsonPropertyName("inputs")]
        public Dictionary<string, ActionInputView> Inputs { get; set; } = new Dictionary<string, ActionInputView>();

        #region Constructor

        /// <summary>
        /// Initializes Instance of <see cref="ActionView"/>
        /// </summary>
        /// <param name="action"></param>
        public ActionView(Action action)
        {
            Id = action.Id;
            // ToDictionary builds a new dictionary, so the view does not share the action's
            // collection. A null Inputs throws ArgumentNullException here, and a null input value
            // fails inside the ActionInputView constructor.
            Inputs = action.Inputs.ToDictionary(input => input.Key, input => new ActionInputView(input.Value));
            Name = action.Name;
            Hint = action.Hint;
            Severity = action.Severity;
            IsEvent = action.IsEvent;
            ActionSemanticType = ActionSemanticTypeHelper.ConvertToActionSemanticTypeView(action.ActionSemanticType);
        }

        #endregion

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }


        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }


        [JsonProperty("hint")]
        [JsonPropertyName("hint")]
        public string Hint { get; set; }

        [JsonProperty("severity")]
        [JsonPropertyName("severity")]
        public Severity Severity { get; set; }

        [JsonProperty("isEvent")]
        [JsonPropertyName("isEvent")]
        public bool IsEvent { get; set; }

        /// <summary>
        /// Declared nullable, yet the constructor always assigns it, because the helper returns a
        /// value for every input and falls back to Unknown.
        /// </summary>
        [JsonProperty("actionSemanticType")]
        [JsonPropertyName("actionSemanticType")]
        public ActionSemanticType? ActionSemanticType { get; set; }
    }
}
