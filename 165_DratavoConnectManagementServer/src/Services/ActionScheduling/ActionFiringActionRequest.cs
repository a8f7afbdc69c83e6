/*
 * Represents a schedulable request that fires one protocol action at a set of devices. It carries
 * optional rule, chain and user context and a data-collection flag, and reports through the
 * callback held by the base class. Its title and priority come from the action, and its associated
 * ids are the device ids. Detach splits the request by moving the first devices into a new
 * request.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

using IProtocolAction = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

internal class ActionFiringActionRequest(IEnumerable<IDevice>? devices, IProtocolAction? action, ActionResultCallback callback, int? ruleId, uint? chainId, bool collectData, int? userId) : ActionRequestBase(callback)
{
    public override string? Title => Action?.Id;

    public override RequestTypeIds RequestTypeId => RequestTypeIds.ActionFiringRequest;

    public override Priorities? Priority => Action?.Priority;

    public override bool FireAndForget => false;

    protected override IEnumerable<int>? AssociatedIds => Devices?.Select(x => x.Id);

    public IEnumerable<IDevice>? Devices { get; private set; } = devices;

    public IProtocolAction? Action { get; private set; } = action;

    public int? RuleId { get; private set; } = ruleId;

    public uint? ChainId { get; private set; } = chainId;

    public int? UserId { get; private set; } = userId;

    public bool CollectData { get; private set; } = collectData;

    public ActionFiringActionRequest(IEnumerable<IDevice>? devices, IProtocolAction? action, ActionResultCallback callback, RuleRunCtxOptional ruleCtx, bool collectData): this(devices, action, callback, ruleCtx.RuleId, ruleCtx.ChainId, collectData, ruleCtx.UserId)
    {
    }

    public override void OverridePriority(Priorities priority)
    {
        // With no action there is nothing to hold the priority, so the override has no effect.
        if (Action != null)
        {
            Action.Priority = priority;
        }
    }

    public override ActionRequestBase Detach(int idsNumberToDetach)
    {
        var devices = Devices?.Take(idsNumberToDetach).ToArray();
        // Both parts are materialized with ToArray, so the split is fixed at this point. For
        // example, 5 devices with idsNumberToDetach = 2 gives the new request 2 and leaves 3 here.
        Devices = Devices?.Skip(idsNumberToDetach).ToArray();

        // Action! assumes an action is present. The detached request gets Action.Clone() instead
        // of this request's instance, and keeps the same callback and context.
        var action = Action!.Clone();
        return new ActionFiringActionRequest(devices, action, Callback, RuleId, ChainId, CollectData, UserId);
    }
}
