/*
 * Carries a global action and its target devices into the action workflow as a request, and picks
 * its request type from the action id at construction. Targets can come as device objects, plain
 * ids or both. AssociatedIds prefers DeviceIds and otherwise uses the ids of Devices. Rule, chain,
 * user and data-collection values are stored unchanged and copied into any request split off by
 * Detach.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global;

internal class GlobalActionFiringActionRequest : ActionRequestBase
{
    public override string Title => Action?.Id;
    public override RequestTypeIds RequestTypeId => _requestTypeId;
    public override Priorities? Priority => Action?.Priority;
    public override bool FireAndForget => false;
    protected override IEnumerable<int>? AssociatedIds => DeviceIds ?? Devices?.Select(x => x.Id);

    private RequestTypeIds _requestTypeId;

    public bool Cached { get; private set; }

    public IEnumerable<IDevice>? Devices { get; private set; }
    public IEnumerable<int>? DeviceIds { get; private set; }

    public Action Action { get; private set; }

    public int? RuleId { get; private set; }
    public uint? ChainId { get; private set; }

    public int? UserId { get; private set; }

    public bool? CollectData { get; private set; }

    public GlobalActionFiringActionRequest(bool cached, IEnumerable<IDevice>? devices, IEnumerable<int>? deviceIds,
        Action action, ActionResultCallback? callback, int? ruleId,
        uint? chainId, int? userId = null, bool? collectData = null) : base(callback)
    {
        Cached = cached;
        Devices = devices;
        DeviceIds = deviceIds;
        Action = action;
        RuleId = ruleId;
        ChainId = chainId;
        UserId = userId;
        CollectData = collectData;

        // We prioritize Certificate distribution because the certificate should be available in the device before user takes any action with the device. To prevent issues during authentications and packaging applications.
        if (action?.Id == "Global_GenerateAndDeployCertificate" ||
            action?.Id == "Global_GenerateCertificate")
        {
            _requestTypeId = RequestTypeIds.CertificateGeneration;
        }
        else if (action?.Id == "Global_DeployCertificate")
        {
            _requestTypeId = RequestTypeIds.GlobalActionFsRelated;
        }
        else if (action?.Id == "Global_SendEventInfoToGoogleCloudPubSub")
        {
            _requestTypeId = RequestTypeIds.GoogleCloudPubSub;
        }
        else
        {
            // A null action, or any id not matched above, falls back to the general GlobalAction
            // type.
            _requestTypeId = RequestTypeIds.GlobalAction;
        }
    }

    /// <summary>
    /// Unpacks RuleId, ChainId and UserId from the rule context and passes them to the main
    /// constructor.
    /// </summary>
    public GlobalActionFiringActionRequest(bool cached, IEnumerable<IDevice>? devices, IEnumerable<int>? deviceIds,
        Action action, ActionResultCallback? callback, RuleRunCtxOptional ruleCtx, bool? collectData = null)
        : this(cached, devices, deviceIds, action, callback, ruleCtx.RuleId, ruleCtx.ChainId, ruleCtx.UserId, collectData) { }

    public override void OverridePriority(Priorities priority)
    {
        if (Action != null)
        {
            // Priority reads from Action, so it reflects this value at once. With no Action, the
            // call does nothing.
            Action.Priority = priority;
        }
    }

    /// <summary>
    /// Moves the first idsNumberToDetach targets into a new request and keeps the rest here. For
    /// example, with five devices and a value of 2, the new request gets devices 1–2 and this one
    /// keeps 3–5. Devices and DeviceIds are each cut by the same count, and the callback is shared.
    /// </summary>
    public override ActionRequestBase Detach(int idsNumberToDetach)
    {
        var devices = Devices?.Take(idsNumberToDetach).ToArray();
        Devices = Devices?.Skip(idsNumberToDetach).ToArray();

        var deviceIds = DeviceIds?.Take(idsNumberToDetach).ToList();
        DeviceIds = DeviceIds?.Skip(idsNumberToDetach).ToList();

        // The new request gets its own cloned Action, so OverridePriority on it does not touch
        // this request's Action object.
        var action = Action.Clone();
        return new GlobalActionFiringActionRequest(Cached, devices, deviceIds, action,
            Callback, RuleId, ChainId, UserId, CollectData);
    }

}
