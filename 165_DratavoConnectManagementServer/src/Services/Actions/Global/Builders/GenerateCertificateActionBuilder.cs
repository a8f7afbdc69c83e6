/*
 * Builds the abstract action that generates a certificate from a template. The action takes one
 * required integer input keyed by CertificateTemplateId from GlobalConstants. CreateAction also
 * writes the shared static Name.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class GenerateCertificateActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_GenerateCertificate";
    
    /// <summary>
    /// The action name
    /// </summary>
    public static string Name = "Generate Certificate";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction(string actionName)
    {
        // A non-null actionName replaces the static Name for all later readers, while null leaves
        // it unchanged. The built action's Name comes from actionName directly.
        Name = actionName ?? Name;
        // The action uses the DeployCertificateDeviceAction semantic type but leaves IsLongRunning
        // unset, which sets it apart from the generate-and-deploy builder.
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
            ActionSemanticType = ActionSemanticType.DeployCertificateDeviceAction
        };
    }
}
