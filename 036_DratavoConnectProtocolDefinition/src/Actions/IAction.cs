using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Actions;

/// <summary>
///     Defines the structure for an action.
/// </summary>
public interface IAction
{
    /// <summary>
    ///     The unique identifier of the action.
    /// </summary>
    [JsonPropertyName("id")]
    string Id { get; set; }

    /// <summary>
    ///     The input parameters for the action.
    /// </summary>
    [JsonPropertyName("inputs")]
    Dictionary<string, ActionInput> Inputs { get; }

    /// <summary>
    ///     The display name of the action.
    /// </summary>
    [JsonPropertyName("name")]
    string Name { get; set; }

    /// <summary>
    ///     The hint of the action.
    /// </summary>
    [JsonPropertyName("hint")]
    string Hint { get; set; }

    /// <summary>
    ///     Whether or not the action is an event.
    /// </summary>
    [JsonPropertyName("isEvent")]
    bool IsEvent { get; set; }

    /// <summary>
    ///     Whether or not the action is inherited from an interface.
    /// </summary>
    [JsonPropertyName("isInherited")]
    bool IsInherited { get; set; }

    /// <summary>
    ///     Whether or not the action has a conversion attribute.
    /// </summary>
    [JsonPropertyName("hasConversion")]
    bool HasConversion { get; set; }

    /// <summary>
    ///     Whether or not the action is abstract.
    /// </summary>
    [JsonPropertyName("isActionAbstract")]
    bool IsActionAbstract { get; set; }

    /// <summary>
    ///     Whether or not the action is long-running
    /// </summary>
    [JsonPropertyName("isLongRunning")]
    bool IsLongRunning { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether the action is a ping action.
    /// </summary>
    [JsonPropertyName("isPingAction")]
    bool IsPingAction { get; set; }

    /// <summary>
    ///     All the actions that this action overrides.
    /// </summary>
    [JsonPropertyName("overrides")]
    List<string> Overrides { get; set; }

    /// <summary>
    ///     The action's semantic type.
    /// </summary>
    [JsonPropertyName("actionSemanticType")]
    ActionSemanticType ActionSemanticType { get; set; }
}
