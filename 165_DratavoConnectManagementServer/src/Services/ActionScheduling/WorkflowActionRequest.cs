/*
 * An action request that carries a workflow's scheduler data and a payload keyed by entities whose
 * Ids are the request's associated ids. Detach splits the payload so part of the work can be
 * scheduled as a separate request, which shares the scheduler data, callback and priority. The
 * priority can be replaced after construction, and failures found during scheduling are stored on
 * the request rather than thrown.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

internal class WorkflowActionRequest : ActionRequestBase
{
    #region members
    private Priorities? priority;
    #endregion members

    #region properties
    public override string Title => "WorkflowAction";
    public override RequestTypeIds RequestTypeId => RequestTypeIds.WorkflowAction;
    /// <summary>
    /// This is null unless a priority was given to the constructor or set through OverridePriority.
    /// </summary>
    public override Priorities? Priority => priority;
    public override bool FireAndForget => false;
    /// <summary>
    /// There is one associated id for each payload entry, and it is the Id of the entry's key.
    /// </summary>
    protected override IEnumerable<int> AssociatedIds => Payload.Keys.Select(k => k.Id);

    public IWorkflowSchedulerData WorkflowSchedulerData { get; }
    public PayloadReadOnly Payload { get; private set; }
    public ActionResultCallback DeviceWorkflowCompletion { get; }
    public ActionRequestFailureReasons FailureReason { get; private set; }
    public string FailureDescription { get; private set; }
    #endregion properties

    #region constructors
    public WorkflowActionRequest(
        IWorkflowSchedulerData workflowSchedulerData,
        PayloadReadOnly payload,
        ActionResultCallback callback = null,
        Priorities? priority = null)
        : base(callback)
    {
        WorkflowSchedulerData = workflowSchedulerData;
        Payload = payload;
        this.priority = priority;
    }
    #endregion constructors

    #region methods
    /// <summary>
    /// The payload keys are sorted, the first N go to a new request and the rest stay here; with
    /// keys 1 to 5 and N = 2, the new request holds 1 and 2 and this one keeps 3, 4 and 5.
    /// </summary>
    public override ActionRequestBase Detach(int idsNumberToDetach)
    {
        var newPayload = new PayloadReadOnly(Payload.OrderBy(x => x.Key).Take(idsNumberToDetach).ToDictionary(
            x => x.Key, k => k.Value));
        Payload = new PayloadReadOnly(Payload.OrderBy(x => x.Key).Skip(idsNumberToDetach).ToDictionary(
            x => x.Key, k => k.Value));
        return new WorkflowActionRequest(WorkflowSchedulerData, newPayload, Callback, priority);
    }

    public override void OverridePriority(Priorities priority)
    {
        this.priority = priority;
    }

    public override void SetFailedDuringScheduling(ActionRequestFailureReasons reason, string description)
    {
        // This only records the reason and description; it does not invoke the callback.
        FailureReason = reason;
        FailureDescription = description;
    }
    #endregion methods
}
