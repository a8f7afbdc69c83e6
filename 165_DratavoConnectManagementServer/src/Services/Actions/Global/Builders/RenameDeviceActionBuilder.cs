using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// Defines the rename action, with a required Name of at most 150 characters and an optional
/// Description of at most 4000, plus readers for both values.
/// </summary>
public static class RenameDeviceActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_RenameDevice";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Rename";

    /// <summary>
    /// The input name
    /// </summary>
    public const string NameKey = "Name";
    
    /// <summary>
    /// The description name
    /// </summary>
    public const string DescriptionKey = "Description";

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // Name and Description both default to one empty string. They differ only in that
        // Description is optional and its length limit is larger.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Name = Name,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    NameKey, new ActionInput
                    {
                        Id = NameKey,
                        Name = NameKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty], 
                            IsList = false, 
                            Type = PropertyType.@string,
                            MaxStringLength = 150
                        }
                    }
                },
                {
                    DescriptionKey, new ActionInput
                    {
                        Id = DescriptionKey,
                        Name = DescriptionKey,
                        Optional = true,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty], 
                            IsList = false, 
                            Type = PropertyType.@string,
                            MaxStringLength = 4000
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Retrieves the name from the action inputs
    /// </summary>
    /// <param name="actionInputs">The action inputs</param>
    /// <returns>The value of the Name input</returns>
    public static string RetrieveNameFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        // A missing key gives null, which lets callers tell an absent input apart from an empty
        // string.
        if (!actionInputs.ContainsKey(NameKey))
        {
            return null;
        }

        var actionInput = actionInputs[NameKey];
        // A null or empty value list also yields null; otherwise the first value is returned, and
        // it may be empty.
        return actionInput.Values?.Value?.Count > 0 ? actionInput.Values.Value[0] : null;
    }

    /// <summary>
    /// Retrieves the description from the action inputs
    /// </summary>
    /// <param name="actionInputs">The action inputs</param>
    /// <returns>The value of the description input</returns>
    public static string RetrieveDescriptionFromAction(Dictionary<string, ActionInput> actionInputs)
    {
        // Follows the same null rules as the name reader: a missing key or no values gives null.
        if (!actionInputs.ContainsKey(DescriptionKey))
        {
            return null;
        }

        var actionInput = actionInputs[DescriptionKey];
        return actionInput.Values?.Value?.Count > 0 ? actionInput.Values.Value[0] : null;
    }
}
