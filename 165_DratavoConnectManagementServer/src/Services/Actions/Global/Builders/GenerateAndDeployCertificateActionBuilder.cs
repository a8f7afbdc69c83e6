/*
 * Builds the long-running abstract action that generates a certificate from a template and deploys
 * it. The action takes one required integer input whose key and display name are
 * CertificateTemplateId and CertificateTemplateIdName from GlobalConstants. CreateAction also
 * writes the shared static Name.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class GenerateAndDeployCertificateActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_GenerateAndDeployCertificate";
    
    /// <summary>
    /// The action name
    /// </summary>
    public static string Name = "Generate And Deploy Certificate";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction(string actionName)
    {
        // Name is a mutable static: a non-null actionName overwrites it for all later readers,
        // while null keeps its current value. The returned action is named from actionName, not
        // from Name.
        Name = actionName ?? Name;
        // The template input matches the one in GenerateCertificateActionBuilder. Unlike that
        // builder, this action sets IsLongRunning to true.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    GlobalConstants.CertificateTemplateId, new ActionInput
                    {
                        Id = GlobalConstants.CertificateTemplateId,
                        Name = GlobalConstants.CertificateTemplateIdName,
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
