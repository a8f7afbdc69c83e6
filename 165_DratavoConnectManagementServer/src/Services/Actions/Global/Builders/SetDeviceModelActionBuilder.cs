/*
 * Defines the abstract global Set Device Model action, with one required single-value string input
 * whose key, Id and name are all Model.
 */
using System.Collections.Generic;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Enum = Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class SetDeviceModelActionBuilder
{
    /// <summary>Global Action ID.</summary>
    public const string ID = "Global_SetDeviceModel";

    /// <summary>Action Name.</summary>
    public const string Name = "Set Device Model";

    /// <summary>
    /// The Model input gets an empty Enum, so this builder lists no allowed models.
    /// </summary>
    public static Action CreateAction()
    {
        // A new Action is built on every call, so changing the returned one does not affect later
        // calls.
        return new Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    InputConstants.Model,
                    new ActionInput
                    {
                        Id = InputConstants.Model,
                        Name = InputConstants.Model,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            EnumValues = new Enum(),
                            IsList = false,
                            Type = PropertyType.@string,
                        },
                    }
                },
            },
            Name = Name,
        };
    }

    /// <summary>
    /// Holds the input key, so callers can read the Model input without repeating the string.
    /// </summary>
    public class InputConstants
    {
        public const string Model = "Model";
    }
}
