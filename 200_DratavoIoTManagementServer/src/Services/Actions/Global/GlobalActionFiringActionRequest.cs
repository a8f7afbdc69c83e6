/*
 * Represents a request to fire a global action on a set of devices, given either as device objects
 * or as plain ids. The constructor picks the request type from the action id. The base class reads
 * title, priority and associated ids through the overrides here, all drawn from the wrapped action
 * and device lists. Detach splits the first N targets off into a new request with the same
 * callback and rule data, and shrinks this one in place.
 */
using Dratavo.IoT.ManagementServer.Services.ActionScheduling;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using System.Collections.Generic;
using System.Linq;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global
{
    internal class GlobalActionFiringActionRequest : ActionRequestBase
    {
        public bool Cached { get; private set; }

        public IEnumerable<DataStructures.SystemComponentEntities.IDevice> Devices { get; private set; }

        public List<int> DeviceIds { get; private set; }

        public Action Action { get; private set; }

        public override string Title => Action?.Id;

        private RequestTypeIds requestTypeId;

        public override RequestTypeIds RequestTypeId => requestTypeId;

        public override Common.ProcessingPriorities.Priorities? Priority => Action?.Priority;

        public int? RuleId { get; private set; }

        public uint? ChainId { get; private set; }

        public int? UserId { get; private set; }

        public bool? CollectData { get; private set; }

        public override bool FireAndForget => false;

        /// <summary>
        /// Uses DeviceIds when set, otherwise projects ids from Devices, and yields null when both
        /// are null.
        /// </summary>
        protected override IEnumerable<int> AssociatedIds => DeviceIds ?? Devices?.Select(x => x.Id);

        public GlobalActionFiringActionRequest(
            bool cached,
            IEnumerable<DataStructures.SystemComponentEntities.IDevice> devices,
            List<int> deviceIds, Action action,
            ActionResultCallback callback,
            int? ruleId,
            uint? chainId,
            int? userId = null,
            bool? collectData = default)
            : base(callback)
        {
            Cached = cached;

            Devices = devices;
            DeviceIds = deviceIds;

            Action = action;

            RuleId = ruleId;
            ChainId = chainId;

            UserId = userId;
            CollectData = collectData;

            // Certificate generation, with or without deploy, gets its own request type.
            // Deploy-only is classed as file-system related. Any other id, or a null action,
            // becomes a plain GlobalAction.
            if (action?.Id == "Global_GenerateAndDeployCertificate" || action?.Id == "Global_GenerateCertificate")
            {
                requestTypeId = RequestTypeIds.CertificateGeneration;
            }
            else if (action?.Id == "Global_DeployCertificate")
            {
                requestTypeId = RequestTypeIds.GlobalActionFsRelated;
            }
            else
            {
                requestTypeId = RequestTypeIds.GlobalAction;
            }
        }

        /// <summary>
        /// Copies the rule id, chain id and user id out of the rule context into the main
        /// constructor.
        /// </summary>
        public GlobalActionFiringActionRequest(
            bool cached,
            IEnumerable<DataStructures.SystemComponentEntities.IDevice> devices,
            List<int> deviceIds,
            Action action,
            ActionResultCallback callback,
            RuleRunCtxOptional ruleCtx,
            bool? collectData = default)
            : this(cached, devices, deviceIds, action, callback, ruleCtx.RuleId, ruleCtx.ChainId, ruleCtx.UserId, collectData)
        { }

        public override void OverridePriority(Common.ProcessingPriorities.Priorities priority)
        {
            // With no action there is nowhere to store the priority, so the call does nothing and
            // Priority stays null.
            if (Action != null)
            {
                Action.Priority = priority;
            }
        }

        public override ActionRequestBase Detach(int idsNumberToDetach)
        {
            // With 5 devices and N = 2, the new request gets devices 0–1 and this one keeps 2–4.
            // ToArray makes the split happen now, not on a later enumeration.
            var detachedDevices = Devices?.Take(idsNumberToDetach).ToArray();
            Devices = Devices?.Skip(idsNumberToDetach).ToArray();

            var detachedDeviceIds = DeviceIds?.Take(idsNumberToDetach).ToList();
            DeviceIds = DeviceIds?.Skip(idsNumberToDetach).ToList();

            // The detached request gets the result of Action.Clone() rather than this request's
            // Action.
            Action clonedAction = Action.Clone();

            return new GlobalActionFiringActionRequest(Cached, detachedDevices, detachedDeviceIds, clonedAction,
                Callback, RuleId, ChainId, UserId, CollectData);
        }
    }
}
