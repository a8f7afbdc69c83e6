/*
 * Fires a global action with a result callback and an optional rule context, for devices given
 * either as device objects or as a list of device ids; Init prepares the service.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Rules.Engine2;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global
{
    public interface IGlobalActionFiringService
    {
        void Init();
        /// <summary>
        /// collectData is a nullable bool defaulting to null, so omitting it is not the same as
        /// passing false.
        /// </summary>
        Task ExecuteGlobalAction(IEnumerable<IDevice> devices, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx, bool? collectData = null);
        Task ExecuteGlobalActionCached(List<int> deviceIds, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx, bool? collectData = null);

    }
}
