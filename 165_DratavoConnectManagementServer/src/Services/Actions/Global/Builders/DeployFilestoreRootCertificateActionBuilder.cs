/*
 * Builds the long-running abstract action that deploys the file store root certificate. The action
 * has an empty input dictionary, so nothing needs to be supplied. CreateAction also updates the
 * shared static Name as a side effect.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class DeployFilestoreRootCertificateActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_DeployFilestoreRootCertificate";
    
    /// <summary>
    /// The action name
    /// </summary>
    public static string Name = "Deploy DRATAVO Connect File Store Root Certificate";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction(string actionName)
    {
        // A non-null actionName replaces the static Name for every later reader, and null keeps
        // the previous value. The built action uses actionName itself as its Name.
        Name = actionName ?? Name;
        // The action carries the same semantic type as the other certificate deployment builders
        // and is marked IsLongRunning.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>(),
            Name = actionName,
            ActionSemanticType = ActionSemanticType.DeployCertificateDeviceAction,
            IsLongRunning = true
        };
    }
}
