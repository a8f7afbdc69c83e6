/*
 * Disposable service that fires actions from several sources. These are sequential rules for a
 * device list, compliance status settings for a set of device ids, UI requests for device ids or
 * device objects, and group requests. The UI and group paths also take a database context, the
 * user id and that user's permissions. It converts an action for a device type and its devices.
 * Init receives the workflow scheduler service.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public interface IActionFiringService : IDisposable
{
    void Init(IWorkflowSchedulerService workflowService);

    Task FireActionFromSequentialRuleAsync(IReadOnlyList<IDevice> devices, Action action,
                                           RuleRunCtxOptional ruleCtx, bool collectData, ActionResultCallback actionResultCallback);

    /// <summary>
    /// ruleId and chainId are nullable, so both may be absent.
    /// </summary>
    Task FireSetComplianceActionsFromRe2Async(HashSet<int> deviceIds, int? ruleId, ComplianceStatus compStatus, uint? chainId);

    /// <summary>
    /// groupId is optional and defaults to null.
    /// </summary>
    Task FireDeviceActionFromUIAsync(
        ApplicationDbContext context,
        int[] deviceIds,
        BrowserInputActionView inputAction,
        int userId,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions,
        int? groupId = null);

    Task FireDeviceActionFromUIAsync(
        ApplicationDbContext context,
        IList<IDevice> devices,
        BrowserInputActionView inputAction,
        int userId,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions,
        int? groupId = null);

    Task FireGroupActionAsync(
        ApplicationDbContext context,
        int groupId,
        BrowserInputActionView inputAction,
        int userId,
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions);

    /// <summary>
    /// Returns a bool and passes out both a converted structure and a skip reason.
    /// </summary>
    bool ConvertAction(Action actions, DeviceType deviceType, IList<IDevice> devices, out ActionFiringStructure convertedActionStruture, out string skipReason);
}
