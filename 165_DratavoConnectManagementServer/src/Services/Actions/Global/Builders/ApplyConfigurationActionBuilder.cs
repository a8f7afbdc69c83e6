using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// Contains necessary information to build the Apply Configuration Action
/// </summary>
public static class ApplyConfigurationActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_ApplyConfiguration";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Apply Configuration";

    /// <summary>
    /// The input id
    /// </summary>
    public const string InputId = "Configuration";

    /// <summary>
    /// Tries to extract the configuration id from a valid apply configuration action.
    /// </summary>
    public static bool TryToExtractConfigurationId(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, out int configurationId)
    {
        // The out value is 0 on every failed path, so callers must rely on the return value and
        // never on the number alone.
        configurationId = 0;
            
        // The pattern match compares the id by value with the constant and also rejects a null
        // action.
        if (action?.Id is not ID)
        {
            return false;
        }

        // The Count check guards a null or empty input dictionary before the key lookup is tried.
        if (action.Inputs is not { Count: >= 1 } || !action.Inputs.TryGetValue(InputId, out var configurationInput))
        {
            return false;
        }

        // A null input, null values or an empty list all fail here, so that indexing at 0 below
        // cannot throw.
        if (configurationInput?.Values?.Value is not { Count: > 0 })
        {
            return false;
        }
            
        return int.TryParse(configurationInput.Values.Value[0], out configurationId);
    }

    /// <summary>
    /// Tries to extract the configuration id from a valid apply configuration action represented as action id + inputs.
    /// </summary>
    public static bool TryToExtractConfigurationId(
        string actionId,
        IEnumerable<(string Name, IReadOnlyList<string> Values)> inputs,
        out int configurationId)
    {
        configurationId = 0;

        // This overload checks the id with string equality and treats null inputs as a failure.
        if (actionId != ID || inputs is null)
        {
            return false;
        }

        // Only the first tuple is examined, so the configuration input must come first; a matching
        // input later in the sequence is not found.
        var configurationInput = inputs.FirstOrDefault();
        // For an empty sequence FirstOrDefault returns a default tuple whose Name is null, which
        // fails this check.
        if (configurationInput.Name != InputId)
        {
            return false;
        }

        // A null Values list passes null to int.TryParse, which returns false.
        return int.TryParse(configurationInput.Values?.FirstOrDefault(), out configurationId);
    }

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    InputId, new ActionInput
                    {
                        Id = InputId,
                        Name = InputId,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.integer
                        }
                    }
                }
            },
            Name = Name,
            ActionSemanticType = ActionSemanticType.ApplyConfiguration
        };
    }
}
