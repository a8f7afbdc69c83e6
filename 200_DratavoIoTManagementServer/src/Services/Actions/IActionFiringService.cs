/*
 * Entry points for firing actions on devices from several sources: sequential rules, compliance
 * updates from the rule engine, and the UI for device ids, device objects or a group. UI calls
 * carry a database context, a user id and that user's permissions. ConvertAction turns an action
 * for a device type and a set of devices into a firing structure, or gives a reason for skipping
 * it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions
{
    public interface IActionFiringService : System.IDisposable
    {
        /// <summary>
        /// Receives the workflow scheduler service through this call instead of the constructor.
        /// </summary>
        void Init(IWorkflowSchedulerService workflowService);

        Task FireActionFromSequentialRuleAsync(
            IReadOnlyList<IDevice> devices,
            Action action,
            RuleRunCtxOptional ruleCtx,
            bool collectData,
            ActionResultCallback actionResultCallback
        );

        /// <summary>
        /// Takes sets of device ids and rule ids, one compliance status and an optional chain id.
        /// </summary>
        Task FireSetComplianceActionsFromRe2Async(
            HashSet<int> deviceIds,
            HashSet<int> ruleIds,
            ComplianceStatus compStatus,
            uint? chainId
        );

        /// <summary>
        /// Returns a bool with two out values, the converted structure and a skip reason, so the
        /// bool has to be checked before either value is used.
        /// </summary>
        bool ConvertAction(
            Action actions,
            DeviceType deviceType,
            IList<IDevice> devices,
            out ActionFiringStructure convertedActionStruture,
            out string skipReason
        );

        /// <summary>
        /// Fires action for device(s), uses <see cref="BrowserInputActionView"/>
        /// to apply overrides as necessary
        /// </summary>
        /// <param name="context">ApplicationDbContext</param>
        /// <param name="deviceIds">Array of device IDs to run on</param>
        /// <param name="inputAction">Refers to Action model received in called API</param>
        /// <param name="userId">Faceplate UserID</param>
        /// <param name="userPermissions">Dictionary of user permissions</param>
        Task FireDeviceActionFromUIAsync(
              ApplicationDbContext context,
              int[] deviceIds,
              BrowserInputActionView inputAction,
              int userId,
              IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions,
              int? groupId = null);

        /// <summary>
        /// Same as the overload above, but takes device objects instead of ids; groupId stays
        /// optional.
        /// </summary>
        Task FireDeviceActionFromUIAsync(
            ApplicationDbContext context,
            IList<IDevice> devices,
            BrowserInputActionView inputAction,
            int userId,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions,
            int? groupId = null);

        /// <summary>
        /// Group form: the group id is required here and no devices are passed.
        /// </summary>
        Task FireGroupActionAsync(
            ApplicationDbContext context,
            int groupId,
            BrowserInputActionView inputAction,
            int userId,
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions
            );
    }
}
