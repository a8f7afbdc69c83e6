/*
 * Builds the long-running abstract action that deploys a certificate chosen by category. The
 * action takes one required integer input whose key and display name come from GlobalConstants.
 * CreateAction both returns the action and updates the shared static Name.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class DeployCertificateActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_DeployCertificate";
    
    /// <summary>
    /// The action name
    /// </summary>
    public static string Name = "Deploy Certificate";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction(string actionName)
    {
        // Name is a mutable static shared by all callers. A non-null actionName overwrites it for
        // later readers, and null leaves the previous value in place. The returned action takes
        // its Name from actionName directly, not from this static.
        Name = actionName ?? Name;
        // IsLongRunning is set, and the action carries the DeployCertificateDeviceAction semantic
        // type.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    GlobalConstants.CertificateCategoryId, new ActionInput
                    {
                        Id = GlobalConstants.CertificateCategoryId,
                        Name = GlobalConstants.CertificateCategoryIdName,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.integer
                        }
                    }
                }
            },
            Name = actionName,
            ActionSemanticType = ActionSemanticType.DeployCertificateDeviceAction,
            IsLongRunning = true
        };
    }
}
