/*
 * Builds the abstract action that pushes the root certificate to devices. The action has an empty
 * input dictionary. CreateAction also updates the shared static Name.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class PushDratavoConnectRootCertificateBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_PushDratavoConnectRootCertificate";
    
    /// <summary>
    /// The action name
    /// </summary>
    public static string Name = "Push DRATAVO Connect Root Certificate";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction(string actionName)
    {
        // A non-null actionName replaces the static Name for later readers, while null keeps the
        // previous value. The returned action is named from actionName.
        Name = actionName ?? Name;
        // The action uses the DeployCertificateDeviceAction semantic type but, unlike the deploy
        // builders, does not set IsLongRunning.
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
