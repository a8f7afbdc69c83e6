/*
 * Builds the abstract action that pushes the file store root certificate. The action takes no
 * inputs. CreateAction also writes the shared static Name.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class PushFilestoreRootCertificateActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_PushFilestoreRootCertificate";
    
    /// <summary>
    /// The action name
    /// </summary>
    public static string Name = "Push DRATAVO Connect File Store Root Certificate";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction(string actionName)
    {
        // A non-null actionName overwrites the static Name for every later reader, while null
        // leaves it as it was. The built action takes actionName as its Name.
        Name = actionName ?? Name;
        // IsLongRunning is left unset here, whereas DeployFilestoreRootCertificateActionBuilder
        // sets it for the same kind of certificate.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>(),
            Name = actionName,
            ActionSemanticType = ActionSemanticType.DeployCertificateDeviceAction
        };
    }
}
