using System.Collections.Generic;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// Defines the enroll action, which has no inputs and uses a fixed name.
/// </summary>
public static class EnrollActionBuilder
{
    /// <summary>
    /// The action id
    /// </summary>
    public const string ID = "Global_Enroll";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Enroll";

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // Inputs is an empty dictionary rather than null, so code that enumerates inputs needs no
        // null check.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>(),
            Name = Name,
        };
    }
}
