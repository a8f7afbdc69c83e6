/*
 * Builds the view of one action input. Values and Type are wrapped in their own view classes, the
 * plain fields are copied, and the argument semantic type is translated to the view enum through
 * ArgSemanticTypeHelper. ActionView creates one of these for each entry of an action's Inputs.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Represents the action input view.
    /// </summary>
    public class ActionInputView
    {
        #region Constructor

        /// <summary>
        /// Initializes Instance of <see cref="ActionInputView"/>
        /// </summary>
        /// <param name="actionInput"></param>
        public ActionInputView(ActionInput actionInput)
        {
            Id = actionInput.Id;
            Values = new ListOfValuesView(actionInput.Values);
            // ActionInputTypeView reads members of the passed type at once, so an input whose Type
            // is null throws here.
            Type = new ActionInputTypeView(actionInput.Type);
            Name = actionInput.Name;
            Hint = actionInput.Hint;
            ResourceReference = actionInput.ResourceReference;
            Optional = actionInput.Optional;
            Secret = actionInput.Secret;
            // A null value, or one equal to the parser enum's default, is treated as not set. In
            // that case ArgSemanticType keeps its null instead of getting a converted value.
            if (actionInput.ArgSemanticType != null && actionInput.ArgSemanticType.Value != default(SemanticEngine.Parser.ArgSemanticType))
            {
                ArgSemanticType = ArgSemanticTypeHelper.ConvertToArgSemanticTypeView(actionInput.ArgSemanticType);
            }
        }

        #endregion

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonProperty("values")]
        [JsonPropertyName("values")]
        public ListOfValuesView Values { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActionInputTypeView Type { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }


        [JsonProperty("hint")]
        [JsonPropertyName("hint")]
        public string Hint { get; set; }

        [JsonProperty("resourceReference")]
        [JsonPropertyName("resourceReference")]
        public string ResourceReference { get; set; }

        [JsonProperty("optional")]
        [JsonPropertyName("optional")]
        public bool Optional { get; set; }

        [JsonProperty("secret")]
        [JsonPropertyName("secret")]
        public bool Secret { get; set; }

        [JsonProperty("argSemanticType")]
        [JsonPropertyName("argSemanticType")]
        public ArgSemanticType? ArgSemanticType { get; set; }
    }
}
