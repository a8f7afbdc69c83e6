/*
 * Runs a global action on devices, given either as device objects or, in the cached form, as
 * device ids. Results go to a callback, the rule run context is passed along, and the data
 * collection flag defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global;

public interface IGlobalActionFiringService
{
    void Init();

    Task ExecuteGlobalAction(
        IEnumerable<IDevice> devices,
        Action action,
        ActionResultCallback callback,
        RuleRunCtxOptional ruleCtx,
        bool? collectData = null);

    Task ExecuteGlobalActionCached(
        List<int> deviceIds,
        Action action,
        ActionResultCallback callback,
        RuleRunCtxOptional ruleCtx,
        bool? collectData = null);
}
