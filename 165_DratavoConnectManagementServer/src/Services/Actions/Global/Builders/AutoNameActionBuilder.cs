/*
 * Builds the abstract global action that names a device automatically, described by one required
 * string input. Callers use the public constants for the action id and input key, and call
 * CreateAction to get a freshly built action.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public class AutoNameActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_AutoName";
        
    /// <summary>
    /// The input name
    /// </summary>
    public const string NameKey = "Name";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Auto Name Device";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // Each call builds a new action, so a caller that edits its inputs or default value does
        // not affect later calls. NameKey serves as the dictionary key, the Id and the display
        // name of the only input. The default is one empty string and values are capped at 150
        // characters.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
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
            },
            Name = Name,
        };
    }
}
