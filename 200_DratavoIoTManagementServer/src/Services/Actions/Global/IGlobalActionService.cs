using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global;

public interface IGlobalActionService
{
    /// <summary>
    /// Must be called before the lookups below are used.
    /// </summary>
    void Initialize();

    List<Action> GetAllGlobalActions(int[] deviceTypeIds);

    /// <summary>
    /// Tells global actions apart from device actions.
    /// </summary>
    bool IsGlobalAction(Action action);

    /// <summary>
    /// Rule types that must not use this action.
    /// </summary>
    List<RuleType> GetExclusionRuleTypes(string actionId);

    /// <summary>
    /// Returns true if the action is allowed to be run by the console user.
    /// </summary>
    bool AllowedAsUserAction(string actionId);

    /// <summary>
    /// Returns a list of global actions, which are able to use either their own default (configured in commands.json) or current device value.
    /// </summary>
    List<Action> GetGlobalActionsWithDefaultOrCurrentDeviceValues(StateLite state, IDevice device);
}
